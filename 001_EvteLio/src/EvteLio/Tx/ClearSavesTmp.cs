/*
 * Deletes four campaign save files in the persistent data folder when the corner button is
 * clicked, then shows a restart notice in its place.
 */
using UnityEngine;
using System.IO;

namespace EvteLio.Tx
{
	public class ClearSavesTmp : MonoBehaviour {
		bool deleted = false;
		void Awake ()
		{
		}

		private void Delete()
		{
			string folderPath = Application.persistentDataPath + "/";
			// delete campaign save
			File.Delete(FileManager.GetPlatformPath(folderPath + "Memory.json"));
			File.Delete(FileManager.GetPlatformPath(folderPath + "Quests.json"));
			File.Delete(FileManager.GetPlatformPath(folderPath + "World.json"));
			File.Delete(FileManager.GetPlatformPath(folderPath + "GameLogic.json"));
			// Once this is set, OnGUI draws only the notice, so the button cannot be clicked
			// again.
			deleted = true;
		}

		void OnGUI()
		{
			if (deleted)
			{
				GUI.Label(new Rect(Screen.width - 250, 25, 245, 20),"Please restart the game to take effect!");
				return;
			}
			if (GUI.Button(new Rect(Screen.width - 150, 5, 145, 20), "Clear save data"))
			{
				Delete();
			}
		}
	}
}
