using UnityEngine;

/// <summary>
/// The scenes the game loads by name. Each builder makes the scene's root GameObjects with the
/// game's own components, as the editor would have saved them; the builders live in Scenes/.
/// </summary>
static partial class SceneBook
{
	/// <summary>The scene the Player opens first.</summary>
	public const string First = "Main";

	public static void RegisterAll()
	{
		PlayerLoop.RegisterScene(First, BuildMain);
		PlayerLoop.RegisterScene("MainMenu", BuildMainMenu);
		PlayerLoop.RegisterScene("_GameSector", BuildGameSector);
		PlayerLoop.RegisterScene("GUI", BuildGui);
	}
}
