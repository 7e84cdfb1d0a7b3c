// Stand-in for ManagedSteam (Steamworks wrapper): Steam, Cloud, User and Friends. A small working
// replacement with no sign-in: the remote storage and the workshop are folders under
// Application.persistentDataPath/Steam, the user is one fixed local player, and results are raised
// as events on the next Update, as Steam's callbacks are.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;
using Newtonsoft.Json;

namespace ManagedSteam
{
	/// <summary>
	/// The interface to the services; Update raises the results of the calls made since the last one.
	/// </summary>
	public class Steam
	{
		private readonly List<Action> pending = new List<Action>();

		public Cloud Cloud { get; private set; }
		public User User { get; private set; }
		public Friends Friends { get; private set; }
		public AppID AppID { get; private set; }

		/// <summary>Folder holding the local cloud and workshop.</summary>
		public string StoragePath { get; private set; }

		private Steam(string storagePath)
		{
			StoragePath = storagePath;
			Cloud = new Cloud(this);
			User = new User();
			Friends = new Friends();
			AppID = new AppID(0);
		}

		public static Steam Initialize()
		{
			return new Steam(UnityEngine.Application.persistentDataPath + "/Steam");
		}

		/// <summary>Raises the results queued by earlier calls.</summary>
		public void Update()
		{
			var calls = pending.ToArray();
			pending.Clear();
			foreach (var call in calls)
				call();
		}

		public void Shutdown()
		{
			pending.Clear();
		}

		internal void Post(Action call)
		{
			pending.Add(call);
		}
	}

	/// <summary>The local player, the only user.</summary>
	public class User
	{
		public const ulong LocalPlayerId = 76561197960265729UL;

		public SteamID GetSteamID()
		{
			return new SteamID(LocalPlayerId);
		}
	}

	/// <summary>Names of users; only the local player is known.</summary>
	public class Friends
	{
		public const string LocalPlayerName = "Player";

		public string GetPlayerNickname(SteamID id)
		{
			return id.AsUInt64 == User.LocalPlayerId ? LocalPlayerName : string.Empty;
		}
	}

	/// <summary>
	/// Remote storage and workshop kept in a local folder: cloud/ holds the files written,
	/// workshop/ holds each published file as &lt;id&gt;.json (details), &lt;id&gt;.file and &lt;id&gt;.preview.
	/// Every published file counts as subscribed.
	/// </summary>
	public class Cloud
	{
		/// <summary>Details of a published file as stored in the workshop folder.</summary>
		private class WorkshopItem
		{
			public ulong Id;
			public ulong Owner;
			public uint ConsumerAppId;
			public string FileName;
			public string PreviewFileName;
			public string Title;
			public string Description;
			public string ChangeDescription;
			public RemoteStoragePublishedFileVisibility Visibility;
			public WorkshopFileType FileType;
			public List<string> Tags;
			public uint TimeCreated;
			public uint TimeUpdated;
		}

		private readonly Steam steam;
		private readonly Dictionary<ulong, string> ugcFiles = new Dictionary<ulong, string>();
		private readonly Dictionary<ulong, WorkshopItem> updates = new Dictionary<ulong, WorkshopItem>();
		private ulong lastHandle;

		public event Action<CloudFileShareResult, bool> CloudFileShareResult;
		public event Action<CloudPublishFileResult, bool> CloudPublishFileResult;
		public event Action<CloudUpdatePublishedFileResult, bool> CloudUpdatePublishedFileResult;
		public event Action<CloudEnumerateUserSubscribedFilesResult, bool> CloudEnumerateUserSubscribedFilesResult;
		public event Action<CloudGetPublishedFileDetailsResult, bool> CloudGetPublishedFileDetailsResult;
		public event Action<CloudDownloadUGCResult, bool> CloudDownloadUGCResult;

		internal Cloud(Steam steam)
		{
			this.steam = steam;
		}

		private string CloudPath(string name)
		{
			return Path.Combine(Path.Combine(steam.StoragePath, "cloud"), name);
		}

		private string WorkshopPath(ulong id, string extension)
		{
			return Path.Combine(Path.Combine(steam.StoragePath, "workshop"), id + extension);
		}

		private static uint Now()
		{
			return (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		}

		private WorkshopItem LoadItem(ulong id)
		{
			var path = WorkshopPath(id, ".json");
			return File.Exists(path) ? JsonConvert.DeserializeObject<WorkshopItem>(File.ReadAllText(path)) : null;
		}

		/// <summary>Saves the details and copies the named cloud files into the workshop.</summary>
		private void SaveItem(WorkshopItem item)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(WorkshopPath(item.Id, ".json")));
			File.Copy(CloudPath(item.FileName), WorkshopPath(item.Id, ".file"), true);
			if (!string.IsNullOrEmpty(item.PreviewFileName))
				File.Copy(CloudPath(item.PreviewFileName), WorkshopPath(item.Id, ".preview"), true);
			File.WriteAllText(WorkshopPath(item.Id, ".json"), JsonConvert.SerializeObject(item, Formatting.Indented));
		}

		private UGCHandle NewHandle(string path)
		{
			ugcFiles[++lastHandle] = path;
			return new UGCHandle(lastHandle);
		}

		private void Raise<T>(Func<Action<T, bool>> handlers, T result, bool ioFailure)
		{
			steam.Post(() =>
			{
				var handler = handlers();
				if (handler != null)
					handler(result, ioFailure);
			});
		}

		/// <summary>Writes a file of the local player's remote storage.</summary>
		public bool Write(string fileName, IntPtr data, int length)
		{
			var content = new byte[length];
			Marshal.Copy(data, content, 0, length);
			Directory.CreateDirectory(Path.GetDirectoryName(CloudPath(fileName)));
			File.WriteAllBytes(CloudPath(fileName), content);
			return true;
		}

		/// <summary>Makes a stored file downloadable; the handle comes with CloudFileShareResult.</summary>
		public void Share(string fileName)
		{
			var result = new CloudFileShareResult { Result = Result.FileNotFound };
			if (File.Exists(CloudPath(fileName)))
			{
				result.Result = Result.OK;
				result.Handle = NewHandle(CloudPath(fileName));
			}
			Raise(() => CloudFileShareResult, result, false);
		}

		/// <summary>Publishes a stored file to the workshop; the id comes with CloudPublishFileResult.</summary>
		public void PublishWorkshopFile(string file, string previewFile, AppID consumerAppId, string title, string description,
			RemoteStoragePublishedFileVisibility visibility, List<string> tags, WorkshopFileType fileType)
		{
			var result = new CloudPublishFileResult { Result = Result.FileNotFound };
			if (File.Exists(CloudPath(file)) && (string.IsNullOrEmpty(previewFile) || File.Exists(CloudPath(previewFile))))
			{
				ulong id = (ulong)DateTime.UtcNow.Ticks;
				while (File.Exists(WorkshopPath(id, ".json")))
					id++;
				SaveItem(new WorkshopItem
				{
					Id = id, Owner = User.LocalPlayerId, ConsumerAppId = consumerAppId.AsUInt32, FileName = file,
					PreviewFileName = previewFile, Title = title, Description = description, Visibility = visibility,
					FileType = fileType, Tags = tags, TimeCreated = Now(), TimeUpdated = Now()
				});
				result.Result = Result.OK;
				result.PublishedFileId = new PublishedFileId(id);
			}
			Raise(() => CloudPublishFileResult, result, false);
		}

		/// <summary>Starts collecting changes to a published file; CommitPublishedFileUpdate applies them.</summary>
		public PublishedFileUpdateHandle CreatePublishedFileUpdateRequest(PublishedFileId id)
		{
			var item = LoadItem(id.AsUInt64);
			updates[++lastHandle] = item ?? new WorkshopItem { Id = id.AsUInt64 };
			return new PublishedFileUpdateHandle(lastHandle);
		}

		public bool UpdatePublishedFileFile(PublishedFileUpdateHandle handle, string file)
		{
			updates[handle.AsUInt64].FileName = file;
			return true;
		}

		public bool UpdatePublishedFilePreviewFile(PublishedFileUpdateHandle handle, string previewFile)
		{
			updates[handle.AsUInt64].PreviewFileName = previewFile;
			return true;
		}

		public bool UpdatePublishedFileTitle(PublishedFileUpdateHandle handle, string title)
		{
			updates[handle.AsUInt64].Title = title;
			return true;
		}

		public bool UpdatePublishedFileSetChangeDescription(PublishedFileUpdateHandle handle, string changeDescription)
		{
			updates[handle.AsUInt64].ChangeDescription = changeDescription;
			return true;
		}

		public void CommitPublishedFileUpdate(PublishedFileUpdateHandle handle)
		{
			var item = updates[handle.AsUInt64];
			updates.Remove(handle.AsUInt64);
			var result = new CloudUpdatePublishedFileResult { Result = Result.FileNotFound, PublishedFileId = new PublishedFileId(item.Id) };
			if (File.Exists(WorkshopPath(item.Id, ".json")) && File.Exists(CloudPath(item.FileName))
				&& (string.IsNullOrEmpty(item.PreviewFileName) || File.Exists(CloudPath(item.PreviewFileName))))
			{
				item.TimeUpdated = Now();
				SaveItem(item);
				result.Result = Result.OK;
			}
			Raise(() => CloudUpdatePublishedFileResult, result, false);
		}

		/// <summary>Lists the published files of the local workshop, from startIndex on.</summary>
		public void EnumerateUserSubscribedFiles(uint startIndex)
		{
			var ids = new List<PublishedFileId>();
			var folder = Path.Combine(steam.StoragePath, "workshop");
			if (Directory.Exists(folder))
			{
				var files = Directory.GetFiles(folder, "*.json");
				Array.Sort(files, StringComparer.Ordinal);
				foreach (var path in files)
					ids.Add(new PublishedFileId(ulong.Parse(Path.GetFileNameWithoutExtension(path))));
			}
			var page = ids.GetRange((int)Math.Min(startIndex, (uint)ids.Count), ids.Count - (int)Math.Min(startIndex, (uint)ids.Count));
			var result = new CloudEnumerateUserSubscribedFilesResult
			{
				Result = Result.OK, ResultsReturned = page.Count, TotalResultCount = page.Count, PublishedFileId = page.ToArray()
			};
			Raise(() => CloudEnumerateUserSubscribedFilesResult, result, false);
		}

		public void GetPublishedFileDetails(PublishedFileId id, uint secondsToCache)
		{
			var item = LoadItem(id.AsUInt64);
			var result = new CloudGetPublishedFileDetailsResult { Result = Result.FileNotFound, PublishedFileId = id };
			if (item != null && File.Exists(WorkshopPath(item.Id, ".file")))
			{
				result.Result = Result.OK;
				result.File = NewHandle(WorkshopPath(item.Id, ".file"));
				if (File.Exists(WorkshopPath(item.Id, ".preview")))
					result.PreviewFile = NewHandle(WorkshopPath(item.Id, ".preview"));
				result.Title = item.Title;
				result.Description = item.Description;
				result.FileName = item.FileName;
				result.FileSize = (int)new FileInfo(WorkshopPath(item.Id, ".file")).Length;
				result.TimeCreated = item.TimeCreated;
				result.TimeUpdated = item.TimeUpdated;
			}
			Raise(() => CloudGetPublishedFileDetailsResult, result, false);
		}

		/// <summary>Fetches a shared file; UGCRead then reads it.</summary>
		public void UGCDownload(UGCHandle handle, uint priority)
		{
			string path;
			var result = new CloudDownloadUGCResult { Result = Result.FileNotFound, Handle = handle };
			bool found = ugcFiles.TryGetValue(handle.AsUInt64, out path) && File.Exists(path);
			if (found)
			{
				result.Result = Result.OK;
				result.Size = (int)new FileInfo(path).Length;
				result.FileName = Path.GetFileName(path);
			}
			Raise(() => CloudDownloadUGCResult, result, !found);
		}

		/// <summary>Copies the downloaded file's bytes from offset into data; returns the count copied.</summary>
		public int UGCRead(UGCHandle handle, byte[] data, uint offset, UGCReadAction action)
		{
			string path;
			if (!ugcFiles.TryGetValue(handle.AsUInt64, out path) || !File.Exists(path))
				return 0;
			var content = File.ReadAllBytes(path);
			int count = Math.Max(0, Math.Min(data.Length, content.Length - (int)offset));
			Array.Copy(content, (int)offset, data, 0, count);
			if (action == UGCReadAction.Close)
				ugcFiles.Remove(handle.AsUInt64);
			return count;
		}
	}
}
