/*
 * Relation of a player: Me, Friend or Enemy, valued 0 to 2.
 */
namespace GarroTix.NetworkedCombatSystem
{
    public enum PlayerRelation
    {
        Me,
        Friend,
        Enemy
    }
}
