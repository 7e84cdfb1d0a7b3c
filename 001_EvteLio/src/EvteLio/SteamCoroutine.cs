/*
 * Runs Steam cloud and workshop operations as Unity coroutines. Each coroutine subscribes an
 * instance callback to a SteamInterface.Cloud event, starts a Steam request, then yields once per
 * frame until the callback changes the shared progress field, and finally unsubscribes.
 * GetSubscribedFilesInfo lists the subscribed items and collects their details one request at a
 * time. DownloadUGC fetches the details for one item, downloads its content and unpacks it as a
 * zip archive under the streaming assets Mods folder. UpdatePublishedFileOnSteam commits an edit
 * to a published item, and UploadFileToSteam writes a local file into cloud storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;
using static Steamworks;
using UnityEngine;
using EvteLio.Tx;
using ManagedSteam;
using Ionic.Zip;
using System.Runtime.InteropServices;

namespace EvteLio
{
	public class SteamCoroutine
	{
		/// <summary>
		/// Hands completion state from the callbacks to the waiting coroutines: 0 means waiting, 1
		/// means a step is done, 2 means a details reply has arrived, and -1 means an enumeration
		/// or a download failed.
		/// </summary>
		private int progress;

		private CloudEnumerateUserSubscribedFilesResult cloudEnumerateUserSubscribedFilesResult;

		public List<CloudGetPublishedFileDetailsResult> cloudGetPublishedFileDetailsResults;

		private UGCHandle UGCHandle;

		public PublishedFileId publishedFileId;

		public PublishedFileUpdateHandle publishedFileUpdateHandle;

		public SteamCoroutine()
		{ }

		void CloudUpdatePublishedFileResult(CloudUpdatePublishedFileResult value, bool ioFailure)
		{
			// This is set whether or not ioFailure is true, because the loop in
			// UpdatePublishedFileOnSteam only ends on 1.
			progress = 1;
		}

		void OnCloudEnumerateUserSubscribedFilesResult(CloudEnumerateUserSubscribedFilesResult filesResult, bool ioFailure)
		{
			SteamInterface.Cloud.CloudEnumerateUserSubscribedFilesResult -= OnCloudEnumerateUserSubscribedFilesResult;

			if (ioFailure)
			{
				progress = -1;
				return;
			}

			cloudEnumerateUserSubscribedFilesResult = filesResult;

			progress = 1;
		}

		void OnCloudGetPublishedFileDetailsResult(CloudGetPublishedFileDetailsResult fileInfo, bool ioFailure)
		{
			// This is set before the filter, so the waiting coroutine resumes even for replies it
			// rejects. Only replies with a name, a size of at least 1, an OK result and no IO
			// failure are kept.
			progress = 2;

			if (String.IsNullOrEmpty(fileInfo.FileName) || fileInfo.FileSize < 1 || fileInfo.Result.ToString() != "OK" || ioFailure)
			{
				return;
			}

			cloudGetPublishedFileDetailsResults.Add(fileInfo);
		}

		void OnCloudDownloadUGCResult(CloudDownloadUGCResult fileInfo, bool ioFailure)
		{
			if (ioFailure || fileInfo.Result.ToString() != "OK")
			{
				progress = -1;
				return;
			}

			//download from cloud
			byte[] data = new byte[fileInfo.Size];
			int bytes = (int)SteamInterface.Cloud.UGCRead(fileInfo.Handle, data, 0U, UGCReadAction.ContinueReadingUntilFinished);
			var strm = new MemoryStream(data);

			//Directory
			string directoryDest = FileManager.GetPlatformPath(Application.streamingAssetsPath + "/Mods/subscribed_" + publishedFileId.AsUInt64);

			// Clears out any earlier extraction, so files from an older version do not stay mixed
			// in with the new ones.
			if (Directory.Exists(directoryDest))
			{
				Directory.Delete(directoryDest,true);
			}

			//decompression
			try
			{
				using (ZipFile ZipInList = ZipFile.Read(strm))
				{
					// The root is given exactly one trailing separator, so the prefix check below
					// treats ".../subscribed_5/" as different from ".../subscribed_55/a".
					string rootPath = Path.GetFullPath(directoryDest).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
					foreach (ZipEntry entry in ZipInList)
					{
						// All entries are checked before anything is extracted. An entry such as
						// "../x" resolves outside the root, so the whole archive is refused.
						string entryPath = Path.GetFullPath(Path.Combine(directoryDest, entry.FileName));
						if (!entryPath.StartsWith(rootPath, StringComparison.Ordinal))
						{
							progress = -1;
							return;
						}
					}
					ZipInList.ExtractAll(directoryDest);
				}
			}
			catch (Exception)
			{
				// A read or extraction error is reported the same way as a refused path.
				progress = -1;
				return;
			}

			progress = 1;
		}

		public static IEnumerator UpdatePublishedFileOnSteam(string remoteFilename, string remotePreviewFilename,  string title, string changeDescription, ulong publishedFileId)
		{
			SteamCoroutine handler = new SteamCoroutine();

			handler.publishedFileId = new PublishedFileId(publishedFileId);

			SteamInterface.Cloud.CloudUpdatePublishedFileResult += handler.CloudUpdatePublishedFileResult;

			//Setup update
			handler.publishedFileUpdateHandle = SteamInterface.Cloud.CreatePublishedFileUpdateRequest(handler.publishedFileId);

			SteamInterface.Cloud.UpdatePublishedFileFile(handler.publishedFileUpdateHandle, remoteFilename);
			SteamInterface.Cloud.UpdatePublishedFileSetChangeDescription(handler.publishedFileUpdateHandle, changeDescription);
			
			//Change title
			SteamInterface.Cloud.UpdatePublishedFileTitle(handler.publishedFileUpdateHandle, title);
			
			//Change image
			SteamInterface.Cloud.UpdatePublishedFilePreviewFile(handler.publishedFileUpdateHandle, remotePreviewFilename);

			SteamInterface.Cloud.CommitPublishedFileUpdate(handler.publishedFileUpdateHandle);

			while (handler.progress != 1)
			{
				yield return 1;
			}

			SteamInterface.Cloud.CloudUpdatePublishedFileResult -= handler.CloudUpdatePublishedFileResult;
		}

		public static bool UploadFileToSteam(string sourcepath, string remoteFilename)
		{
			SteamCoroutine handler= new SteamCoroutine();

			byte[] content = File.ReadAllBytes(sourcepath);
			// Pinning keeps the array from moving while native code reads it through a raw
			// pointer. The pin is released once Write returns.
			GCHandle gcHandle = GCHandle.Alloc(content, GCHandleType.Pinned);
			IntPtr pointerToContent = gcHandle.AddrOfPinnedObject();
			bool done = SteamInterface.Cloud.Write(remoteFilename, pointerToContent, content.Length);
			gcHandle.Free();

			return done;
		}

		public IEnumerator GetSubscribedFilesInfo()
		{
			SteamInterface.Cloud.CloudEnumerateUserSubscribedFilesResult += OnCloudEnumerateUserSubscribedFilesResult;
			SteamInterface.Cloud.EnumerateUserSubscribedFiles(0);

			while (progress == 0)
			{
				yield return 0;
			}

			// On failure, cloudGetPublishedFileDetailsResults is not created here.
			if (progress < 0)
			{
				yield break;
			}

			cloudGetPublishedFileDetailsResults = new List<CloudGetPublishedFileDetailsResult>();
			SteamInterface.Cloud.CloudGetPublishedFileDetailsResult += OnCloudGetPublishedFileDetailsResult;
			
			for (int i = 0; i < cloudEnumerateUserSubscribedFilesResult.ResultsReturned; ++i)
			{
				PublishedFileId id = cloudEnumerateUserSubscribedFilesResult.PublishedFileId[i];
				// Setting this to 1 makes the loop below wait until the details callback sets it
				// to 2. Because of this, the requests run one after another: three ids give three
				// sequential requests, each of which can add up to one entry.
				progress = 1;
				SteamInterface.Cloud.GetPublishedFileDetails(id, 0U);

				while (progress == 1)
				{
					yield return 0;
				}
			}

			SteamInterface.Cloud.CloudGetPublishedFileDetailsResult -= OnCloudGetPublishedFileDetailsResult;
		}

		public IEnumerator DownloadUGC(PublishedFileId id)
		{
			publishedFileId = id;
			cloudGetPublishedFileDetailsResults = new List<CloudGetPublishedFileDetailsResult>();
			SteamInterface.Cloud.CloudGetPublishedFileDetailsResult += OnCloudGetPublishedFileDetailsResult;
			SteamInterface.Cloud.GetPublishedFileDetails(id, 0U);

			while (progress != 2)
			{
				yield return 0;
			}

			SteamInterface.Cloud.CloudGetPublishedFileDetailsResult -= OnCloudGetPublishedFileDetailsResult;

			// The details reply was rejected by the filter, so nothing is downloaded.
			if (cloudGetPublishedFileDetailsResults.Count == 0)
			{
				yield break;
			}

			SteamInterface.Cloud.CloudDownloadUGCResult += OnCloudDownloadUGCResult;
			SteamInterface.Cloud.UGCDownload(cloudGetPublishedFileDetailsResults[0].File, 0U);

			// The reset happens after the request is made. The download callback then sets 1 or -1
			// to end the wait.
			progress = 0;

			while (progress == 0)
			{
				yield return 0;
			}
			
			SteamInterface.Cloud.CloudDownloadUGCResult -= OnCloudDownloadUGCResult;
		}
	}
}
