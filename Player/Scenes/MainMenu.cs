using EvteLio.Tx;
using UnityEngine;

static partial class SceneBook
{
	/// <summary>
	/// The main menu ("MainMenu", loaded when a game is left): the menu and disclaimer the mod
	/// manager hides while its own screens show, the mod manager, and the clear-saves button.
	/// </summary>
	static void BuildMainMenu()
	{
		new GameObject("Steamworks").AddComponent<Steamworks>();
		MenuController menuController = new GameObject("MenuController").AddComponent<MenuController>();
		GameObject menu = new GameObject("Menu");
		GameObject disclaimer = new GameObject("Disclaimer");
		MainAdd<UILabel>(disclaimer, "Label");

		ModManager modManager = new GameObject("ModManager").AddComponent<ModManager>();
		MainSet(modManager, "menuController", menuController);
		MainSet(modManager, "disclaimer", disclaimer);
		MainSet(modManager, "menu", menu);

		new GameObject("ClearSaves").AddComponent<ClearSavesTmp>();
	}
}
