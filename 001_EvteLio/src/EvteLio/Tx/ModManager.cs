/*
 * Lets the player browse mods in the streaming assets Mods folder, switch them on or off, and
 * publish or update them on the Steam Workshop from an IMGUI window. ModModel holds one mod: Load
 * reads its info.json and thumbnail, PackFile zips its folder into tmp.zip, UploadToSteam sends
 * that zip and the thumbnail to Steam cloud storage, and Publish chains these steps with Steam
 * share and publish callbacks. ModManager is a state machine: OnGUI draws by state, and its
 * coroutines and the publish callback move the state on. Both classes write statusText and
 * statusErrorText, which the progress dialog shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ManagedSteam;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;
using UnityEngine;
using Ionic.Zip;

namespace EvteLio.Tx
{
	/// <summary>
	/// One mod folder. Its public members without JsonIgnore are what SaveData writes to info.json
	/// and Load reads back, while the active flag lives in modData.
	/// </summary>
	public class ModModel
	{
		public string publisherName;
		public ulong publishFileId = 0;
		public uint publishedUpdateTime = 0;
		public bool localMod = false;
		public string description;
		
		JObjectSerialization.JObject modData;
		public DateTime publishDate;

		public string displayName = "f";
		[Newtonsoft.Json.JsonIgnore]
		public string path = string.Empty;
		[Newtonsoft.Json.JsonIgnore]
		public string previewFilename = string.Empty;

		/// <summary>
		/// Raised by OnPublishFileResult, or by Publish with false when packing or uploading fails.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public System.Action<ModModel, bool> OnFinishPublishing;

		/// <summary>
		/// Coroutine that fills the model from Mods/&lt;path&gt;/info.json and loads Thumb.jpg. A
		/// missing info.json is first written by SaveData, with the folder name as display name and
		/// localMod true, so the read below always finds a file.
		/// </summary>
		public IEnumerator Load(string path)
		{
			this.path = path;
			modData = FileManager.GetPathData(path);
			var infoPath = Application.streamingAssetsPath + "/Mods/"+path +"/info.json";
			
			if (!System.IO.File.Exists(infoPath))
			{
				displayName = path;
				localMod = true;
				SaveData();
			}
			using (System.IO.StreamReader file = System.IO.File.OpenText(infoPath))
			{
				
				var reader = new Newtonsoft.Json.JsonTextReader(file);
				reader.Read();
				var infoData = JObjectSerialization.JObject.Deserialize(reader);
				displayName = infoData.GetValue("displayName").AsString();
				description = infoData.GetValue("description").AsString();
				localMod = infoData.GetValue("localMod").As<bool>();
				// Without a publishDate key the publish fields are reset and localMod is forced to
				// true, overriding the value just read.
				if (infoData.values.ContainsKey("publishDate"))
				{
					publisherName = infoData.GetValue("publisherName").AsString();
					publishDate = infoData.GetValue("publishDate").As<DateTime>();
					publishFileId = infoData.GetValue("publishFileId").As<ulong>();
					publishedUpdateTime = infoData.GetValue("publishedUpdateTime").As<uint>();
				}
				else
				{
					publisherName = string.Empty;
					publishDate = DateTime.MinValue;
					publishFileId = 0;
					publishedUpdateTime = 0;
					localMod = true;
				}
			} //texture
			// A folder without a thumbnail gets a copy of Core/DefaultThumb.jpg, so the panel and
			// the Steam upload have a preview.
			if (!System.IO.File.Exists(Application.streamingAssetsPath + "/Mods/"+path +"/Thumb.jpg"))
			{
				System.IO.File.Copy(Application.streamingAssetsPath + "/Core/DefaultThumb.jpg", Application.streamingAssetsPath + "/Mods/"+path +"/Thumb.jpg");
			}
			WWW www = new WWW("file://" + Application.streamingAssetsPath + "/Mods/"+path +"/Thumb.jpg");
			
			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				Thumb = www.texture;
			}
		}
		[Newtonsoft.Json.JsonIgnore]
		public Texture2D Thumb
		{
			get;
			set; 
		}

		[Newtonsoft.Json.JsonIgnore]
		public bool Active
		{
			get { return modData.GetValue("active").As<bool>(); }
			set { modData.GetValue("active").value = value; }
		}

		/// <summary>
		/// Stamps the publish date and the player's Steam nickname, and saves info.json so the
		/// archive carries them, then zips the mod folder to tmp.zip. It returns an empty string on
		/// success and an error message otherwise. The size is floored to whole megabytes:
		/// 104,857,599 bytes gives 99 and passes, while 104,857,600 gives 100 and fails.
		/// </summary>
		public string PackFile()
		{
			publishDate = DateTime.Now;
			publisherName = Steamworks.SteamInterface.Friends.GetPlayerNickname(Steamworks.SteamInterface.User.GetSteamID());
			SaveData();
			ZipFile zip = new ZipFile();
			zip.AddDirectory(Application.streamingAssetsPath + "/Mods/" + path);
			zip.Save(Application.streamingAssetsPath+"/tmp.zip");

			System.IO.FileInfo file = new System.IO.FileInfo(Application.streamingAssetsPath + "/tmp.zip");

			var mb = file.Length / 1024 / 1024;
			if (mb >= 100)
			{
				return "The file exceeds the 100mb limit (" + mb + "mb)!";
			}
			return string.Empty;
		}

		/// <summary>
		/// Needs tmp.zip from PackFile. Uploads the zip under filename, then Thumb.jpg (if present)
		/// under filename plus "_Thumb.jpg", and records that name in previewFilename. Returns
		/// false at the first failed upload.
		/// </summary>
		public bool UploadToSteam()
		{
			if (!SteamCoroutine.UploadFileToSteam(Application.streamingAssetsPath + "/tmp.zip", filename))
			{
				return false;
			}

			var thumbPath = FileManager.GetPlatformPath(Application.streamingAssetsPath + "/Mods/" + path + "/Thumb.jpg");
				if (System.IO.File.Exists(thumbPath))
				{
					if (!SteamCoroutine.UploadFileToSteam(thumbPath, filename + "_Thumb.jpg"))
					{
						return false;
					}
					previewFilename = filename + "_Thumb.jpg";
				}
				else
				{
					previewFilename = string.Empty;
				}

			return true;
		}
		/// <summary>
		/// Each yield return 0 lets a frame draw the new status text. The two failures end here
		/// with OnFinishPublishing(false). Success is reported later through the Steam callbacks.
		/// </summary>
		public IEnumerator Publish(ModManager manager)
		{
			manager.statusText = "Packing mod data";
			yield return 0;
			manager.statusErrorText = PackFile();

			if (manager.statusErrorText != string.Empty)
			{
				if (OnFinishPublishing != null)
					OnFinishPublishing(this, false);
				yield break;
			}

			manager.statusText = "Uploading mod data";
			yield return 0;

			if (!UploadToSteam())
			{
				manager.statusErrorText = "Upload to Steam failed!";
				if (OnFinishPublishing != null)
					OnFinishPublishing(this, false);
				yield break;
			}

			manager.statusText = "Publishing to SteamWorkshop";
			yield return 0;

			// Both handlers are attached before Share so neither result is missed. Each handler
			// detaches itself, and the share result starts the publish request.
			Steamworks.SteamInterface.Cloud.CloudPublishFileResult += OnPublishFileResult;
			Steamworks.SteamInterface.Cloud.CloudFileShareResult += OnShareFileResult;
			Steamworks.SteamInterface.Cloud.Share(filename);
			yield return 0;

		}

		/// <summary>
		/// Overwrites Mods/&lt;path&gt;/info.json with this model as indented JSON; JsonIgnore
		/// members and the private modData are left out.
		/// </summary>
		public void SaveData()
		{
			using (System.IO.StreamWriter file = System.IO.File.CreateText(Application.streamingAssetsPath + "/Mods/" + path + "/info.json"))
			{
				var serializer = new Newtonsoft.Json.JsonSerializer();
				serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
				serializer.Serialize(file, this);
			}
		}

		/// <summary>
		/// Once the share completes, publishes the zip and its preview as a public community
		/// Workshop item with no tags.
		/// </summary>
		void OnShareFileResult(CloudFileShareResult value, bool ioFailure)
		{
			Steamworks.SteamInterface.Cloud.CloudFileShareResult -= OnShareFileResult;
			// And publish it!
			Debug.Log(4, "OnShareFileResult : " + ioFailure + "\n" + value.Handle);
			Steamworks.SteamInterface.Cloud.PublishWorkshopFile(this.filename, previewFilename, Steamworks.SteamInterface.AppID, displayName, description, RemoteStoragePublishedFileVisibility.Public, new List<string>(), WorkshopFileType.Community);
        }

		/// <summary>
		/// Stores the Workshop id, so the info panel later offers Update instead of Publish, then
		/// saves info.json and passes Steam's ioFailure flag to OnFinishPublishing.
		/// </summary>
		void OnPublishFileResult(CloudPublishFileResult value, bool ioFailure)
		{
			Debug.Log(4, "OnPublishFileResult : " + ioFailure + "\n" + value.ToString());
			Steamworks.SteamInterface.Cloud.CloudPublishFileResult -= OnPublishFileResult;

			publishFileId = value.PublishedFileId.AsUInt64;
			SaveData();

			if (OnFinishPublishing != null)
				OnFinishPublishing(this, ioFailure);
        }

		/// <summary>
		/// Cloud file name: the Steam ID, an underscore, then path with both kinds of slash turned
		/// into underscores. For example, ID 123 and path "a/b" give "123_a_b".
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public string filename
		{
			get
			{
                string file = Steamworks.SteamInterface.User.GetSteamID().AsUInt64+"_"+path;
				file = file.Replace('/', '_');
				file = file.Replace('\\', '_');
				return file;
			}
		}
	}

	public partial class ModManager : MonoBehaviour {
		[SerializeField]
		private MenuController menuController;
		[SerializeField]
		private GameObject disclaimer;
		[SerializeField]
		private GameObject menu;
		/// <summary>
		/// Disabled shows only the Mods button, ModList shows the list, and the other four states
		/// show the progress dialog, with Close enabled only in InitializingDone or
		/// PublishingFinished.
		/// </summary>
		private enum ModManagerState
		{
			Disabled,
			Initializing,
			InitializingDone,
			ModList,
			Publishing,
			PublishingFinished
		}

		ModManagerState state;

		Rect modListRect;
		Rect infoPanelRect;
		Rect publishPanelRect;
		Vector2 modListScrollPos = Vector2.zero;
		Vector2 infoPanelScrollPos = Vector2.zero;

		List<ModModel> modList;
		private ModModel currentMod;
		
		/// <summary>
		/// An empty statusErrorText means no error. During initializing it decides whether Close
		/// leads to the list or back to Disabled.
		/// </summary>
		public string statusText = string.Empty;
		public string statusErrorText = string.Empty;
		static GUIStyle _title;
		static GUIStyle _unselectedItemStyle;
		static GUIStyle _selectedItemStyle;

		/// <summary>
		/// Panels are centred on the screen size at wake time. On 1920x1080 the list starts at
		/// (705, 390), the info panel at (965, 390) and the dialog at (810, 490).
		/// </summary>
		void Awake()
		{
			modListRect = new Rect(Screen.width/2-255, Screen.height/2-150, 250, 300);
			infoPanelRect = new Rect(Screen.width/2+5, Screen.height/2-150,350, 300);
			publishPanelRect = new Rect(Screen.width/2-150, Screen.height/2-50,300, 120);
		}

		/// <summary>
		/// Suppresses OnGUI for half a second and one more frame, then enables the component only
		/// if a Steam interface exists, so without Steam no Mods button appears.
		/// </summary>
		IEnumerator Start()
		{
			enabled = false;
			yield return new WaitForSeconds(0.5f);

			yield return 1;
			enabled = (Steamworks.SteamInterface != null);
        }

		static bool initted = false;

		/// <summary>
		/// Styles are built on first access, which here happens during OnGUI, and they are static,
		/// so every ModManager shares them.
		/// </summary>
		public static GUIStyle titleStyle
		{
			get
			{
				if (_title == null)
				{
					_title = new GUIStyle("Label");
					_title.fontStyle = FontStyle.Bold;
					_title.fontSize = 20;
					_title.normal.background = GUI.skin.box.normal.background;
					_title.border = new RectOffset(3, 3, 2, 2); // <-- Left, right, top, bottom
					_title.padding = new RectOffset(5, 5, 2, 2);
				}
				
				return _title;
			}
		}

		public static GUIStyle unselectedItemStyle
		{
			get
			{
				if (_unselectedItemStyle == null)
				{
					_unselectedItemStyle = new GUIStyle(GUI.skin.button);
					_unselectedItemStyle.alignment = TextAnchor.UpperLeft;
				}

				return _unselectedItemStyle;
			}
		}

		public static GUIStyle selectedItemStyle
		{
			get
			{
				if (_selectedItemStyle == null)
				{
					_selectedItemStyle = new GUIStyle(unselectedItemStyle);
					_selectedItemStyle.normal.background = GUI.skin.box.normal.background;
					_selectedItemStyle.border = new RectOffset(3, 3, 2, 2); // <-- Left, right, top, bottom
				}

				return _selectedItemStyle;
			}
		}

		void ZipFolder(string path)
		{
			ZipFile zip = new ZipFile();
			zip.AddDirectory(Application.streamingAssetsPath + "/Mods");
			zip.Save(Application.streamingAssetsPath + "/Mods.zip");
		}

		void Parameter(string label, string content)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label(label, GUILayout.Width(70));
			GUILayout.Label(content);
			GUILayout.EndHorizontal();
		}

		/// <summary>
		/// Update path for a mod already on the Workshop: packs, uploads, then updates the item
		/// with id publishFileId and the note "updated from game". Each failure sets
		/// PublishingFinished so that Close becomes usable.
		/// </summary>
		IEnumerator UpdateRemoteMod(ModModel currentMod)
		{
			state = ModManagerState.Publishing;
			statusText = "Packing files...";
			statusErrorText = string.Empty;
			yield return 0;
			statusErrorText = currentMod.PackFile();
			yield return 0;

			if (statusErrorText != string.Empty)
			{
				state = ModManagerState.PublishingFinished;
				yield break;
			}

			statusText = "Uploading mod to steam";
			yield return 0;

			if (!currentMod.UploadToSteam())
			{
				statusErrorText = "Uploading unsuccesfull";
				state = ModManagerState.PublishingFinished;
				yield break;
			}

			if (!SteamCoroutine.UploadFileToSteam(Application.streamingAssetsPath + "/tmp.zip", currentMod.filename))
			{
				statusErrorText = "Uploading unsuccesfull";
				state = ModManagerState.PublishingFinished;
				yield break;
			}

			statusText = "Publishing mod...";
			yield return 0;

			yield return StartCoroutine(SteamCoroutine.UpdatePublishedFileOnSteam(currentMod.filename, currentMod.previewFilename, currentMod.displayName, "updated from game", currentMod.publishFileId));

			statusText = "Publishing finished";
			yield return 0;
			state = ModManagerState.PublishingFinished;
		}

		/// <summary>
		/// Downloads the Workshop item behind the mod, adds the mod to the list if it is absent,
		/// reloads it, then marks it as a subscribed, non-local copy and saves it.
		/// </summary>
		IEnumerator UpdateFromSteam(ModModel mod)
		{
			state = ModManagerState.Publishing;
			statusText = "Downloading files...";
			statusErrorText = string.Empty;
			var handler = new SteamCoroutine();
			// Load can reset publishFileId to 0 when info.json lacks publishDate, so the id is
			// kept here and restored below.
			ulong pid = mod.publishFileId;
			yield return StartCoroutine(handler.DownloadUGC(new PublishedFileId(mod.publishFileId)));
			mod.Thumb = null;
			if (!modList.Contains(mod))
			{
				modList.Add(mod);
			}
			// StartCoroutine runs Load at once up to its thumbnail yield, so the values it reads
			// are set before the lines below overwrite them. SaveData then writes to
			// subscribed_<id>/info.json.
			StartCoroutine(mod.Load(mod.path));

			mod.publishFileId = pid;
			mod.path = "subscribed_" + mod.publishFileId;
			mod.localMod = false;

            mod.publishedUpdateTime = handler.cloudGetPublishedFileDetailsResults[0].TimeUpdated;
			mod.SaveData();
		}

		void OnGUI()
		{
			if (state == ModManagerState.Disabled)
			{
				if (GUI.Button(new Rect(0, 0, 50, 20), "Mods"))
				{
					// Init starts only while initted is false. Either way the click hides the main
					// menu pieces and is consumed, so nothing underneath reacts to it.
					if (!initted)
					{
						StartCoroutine(Init());
					}
						menuController.enabled = false;
						disclaimer.SetActive(false);
						menu.SetActive(false);
						Event.current.Use();
					}
				}
			else if (state == ModManagerState.Initializing || state == ModManagerState.InitializingDone)
			{
				// Close stays greyed out until InitializingDone, then leads to the list, or to
				// Disabled if an error was reported.
				if (statusErrorText == string.Empty)
				{
					DrawModalProgress("Initializing...", ModManagerState.ModList, state == ModManagerState.InitializingDone);
				}
				else
				{
					DrawModalProgress("Initializing...", ModManagerState.Disabled, state == ModManagerState.InitializingDone);
				}
			}
			else if (state == ModManagerState.ModList)
			{
				DrawListOfMods();
			}
			else if (state == ModManagerState.Publishing || state == ModManagerState.PublishingFinished)
			{
				DrawModalProgress("Publishing...", ModManagerState.ModList, state == ModManagerState.PublishingFinished);
			}
		}

		private void DrawListOfMods()
		{
			GUILayout.BeginArea(modListRect, GUI.skin.box);
			GUILayout.Label("MODS", titleStyle);
			modListScrollPos = GUILayout.BeginScrollView(modListScrollPos);
			foreach (var mod in modList)
			{
				GUIStyle styleState = ModManager.unselectedItemStyle;
				if (mod == currentMod)
				{
					styleState = ModManager.selectedItemStyle;
				}

				var modName = mod.displayName;
				if (mod.localMod)
					modName += " (local)";
				
				if (GUILayout.Button(modName, styleState))
				{
					currentMod = mod;
				}

				if (mod.Active)
				{
					// Overlays "active" on the right 50 pixels of the button just drawn.
					Rect r = GUILayoutUtility.GetLastRect();
					r.xMin = r.xMax - 50;
					GUI.Label(r, "active");
				}
			}
			GUILayout.EndScrollView();
			GUILayout.EndArea();
            
			if (currentMod != null)
			{
				DrawInfoPanel();
			}

			// Saves mod data through FileManager, restores the main menu and disables this
			// component, which stops its OnGUI calls.
			if (GUI.Button(new Rect(0, 0, 150, 20), "Save and close"))
			{
				state = ModManagerState.Disabled;
				FileManager.SaveModData();
				Event.current.Use();
				menuController.enabled = true;
				disclaimer.SetActive(true);
				menu.SetActive(true);
				enabled = false;
			}
		}

		private void DrawInfoPanel()
		{
			GUILayout.BeginArea(infoPanelRect, GUI.skin.box);
			GUILayout.Label("MOD: " + currentMod.displayName, titleStyle);
			infoPanelScrollPos = GUILayout.BeginScrollView(infoPanelScrollPos);
			GUILayout.BeginHorizontal();
			GUILayout.Box(currentMod.Thumb, GUILayout.Width(128), GUILayout.Height(128));
			GUILayout.BeginVertical();

			Parameter("Publisher:", currentMod.publisherName);
			Parameter("Published:", currentMod.publishDate.ToShortDateString());
			if (currentMod.Active)
				Parameter("Status:", "Active");
			else
				Parameter("Status:", "Inactive");
			Parameter("Local:", currentMod.localMod.ToString());

			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
			GUILayout.Label("'" + currentMod.description);
            
			GUILayout.EndScrollView();

			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();

			// Only local mods offer a Steam action: Update when they have a Workshop id, Publish
			// when they do not.
			if (currentMod.localMod)
			{
				if (currentMod.publishFileId > 0)
				{
					if (GUILayout.Button("Update"))
					{
						StartCoroutine(UpdateRemoteMod(currentMod));
					}
				}
				else
				{
					if (GUILayout.Button("Publish"))
					{
						// The handler is attached and the state is set before the coroutine
						// starts, so the dialog appears at once and the finish callback reaches
						// this manager.
						currentMod.OnFinishPublishing += FinishPublishingHandler;
						state = ModManagerState.Publishing;
						StartCoroutine(currentMod.Publish(this));
					}
				}
			}
			if (currentMod.Active)
			{
				if (GUILayout.Button("Deactivate"))
				{
					currentMod.Active = false;
				}
			}
			else
			if (GUILayout.Button("Activate"))
			{
				currentMod.Active = true;
			}
			GUILayout.EndHorizontal();

			GUILayout.EndArea();
		}

		/// <summary>
		/// Errors are drawn in red and the previous colour is restored afterwards. Close works only
		/// when enableButtons is true and sets state to returnState.
		/// </summary>
		private void DrawModalProgress(string header, ModManagerState returnState, bool enableButtons)
		{
			GUILayout.BeginArea(publishPanelRect, GUI.skin.box);
			GUILayout.Label(header, titleStyle);
			GUILayout.Label(statusText);
			if (!string.IsNullOrEmpty(statusErrorText))
			{
				Color c = GUI.color;
				GUI.color = Color.red;
				GUILayout.Label(statusErrorText);
				GUI.color = c;
			}
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUI.enabled = enableButtons;
			if (GUILayout.Button("Close", GUILayout.Width(70)))
			{
				state = returnState;
			}
			// Resets GUI.enabled so controls drawn after this dialog are not greyed out.
			GUI.enabled = true;
			GUILayout.EndHorizontal();
			GUILayout.EndArea();
		}

		/// <summary>
		/// Removes tmp.zip and detaches itself, so a later publish does not call it twice, then
		/// makes Close usable.
		/// </summary>
		private void FinishPublishingHandler(ModModel mod, bool success)
		{
			System.IO.File.Delete(Application.streamingAssetsPath + "/tmp.zip");
			mod.OnFinishPublishing -= FinishPublishingHandler;
			statusText = "Completed";
			state = ModManagerState.PublishingFinished;
		}
    }
}
