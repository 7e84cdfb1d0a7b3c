using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EvteLio.Tx
{
	public partial class ModManager
	{
		/// <summary>
		/// Fills modList with one ModModel per folder under StreamingAssets/Mods (each read from its
		/// info.json and thumbnail), then downloads the subscribed workshop mods that are new or were
		/// updated since their last download. Local mods are never overwritten from the workshop.
		/// </summary>
		IEnumerator Init()
		{
			state = ModManagerState.Initializing;
			statusText = "Reading mods";
			statusErrorText = string.Empty;
			modList = new List<ModModel>();
			yield return 0;

			var modsPath = Application.streamingAssetsPath + "/Mods";
			foreach (var folder in Directory.Exists(modsPath) ? Directory.GetDirectories(modsPath) : new string[0])
			{
				var mod = new ModModel();
				yield return StartCoroutine(mod.Load(Path.GetFileName(folder)));
				modList.Add(mod);
			}

			statusText = "Reading subscribed mods";
			yield return 0;
			var handler = new SteamCoroutine();
			yield return StartCoroutine(handler.GetSubscribedFilesInfo());

			if (handler.cloudGetPublishedFileDetailsResults == null)
			{
				statusErrorText = "Reading subscribed mods failed!";
				state = ModManagerState.InitializingDone;
				yield break;
			}

			foreach (var details in handler.cloudGetPublishedFileDetailsResults)
			{
				ulong id = details.PublishedFileId.AsUInt64;
				var mod = modList.Find(m => m.publishFileId == id);
				if (mod != null && (mod.localMod || mod.publishedUpdateTime == details.TimeUpdated))
					continue;
				if (mod == null)
					mod = new ModModel { publishFileId = id, path = "subscribed_" + id };

				yield return StartCoroutine(UpdateFromSteam(mod));
			}

			initted = true;
			statusText = "Done";
			state = ModManagerState.InitializingDone;
		}
	}
}
