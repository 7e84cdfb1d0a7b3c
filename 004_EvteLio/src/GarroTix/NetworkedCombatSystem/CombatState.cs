/*
 * Combat phases; InProgress, Running, active and UnitsDisplayed all share Game's value, 1.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public enum CombatState
    {
        Challenge = 0,
        Game,
        Draw,
        Finished,
        Intermission,
        InProgress = Game,
        Running = Game,
        active = Game,
        UnitsDisplayed = Game
    }
}
