// Stand-in for ManagedSteam (Steamworks wrapper): the result structures its Cloud events carry.
using ManagedSteam.SteamTypes;

namespace ManagedSteam.CallbackStructures
{
	public struct CloudFileShareResult
	{
		public Result Result;
		public UGCHandle Handle;
	}

	public struct CloudPublishFileResult
	{
		public Result Result;
		public PublishedFileId PublishedFileId;

		public override string ToString()
		{
			return "Result: " + Result + ", PublishedFileId: " + PublishedFileId;
		}
	}

	public struct CloudUpdatePublishedFileResult
	{
		public Result Result;
		public PublishedFileId PublishedFileId;
	}

	public struct CloudEnumerateUserSubscribedFilesResult
	{
		public Result Result;
		public int ResultsReturned;
		public int TotalResultCount;
		public PublishedFileId[] PublishedFileId;
	}

	public struct CloudGetPublishedFileDetailsResult
	{
		public Result Result;
		public PublishedFileId PublishedFileId;
		public UGCHandle File;
		public UGCHandle PreviewFile;
		public string Title;
		public string Description;
		public string FileName;
		public int FileSize;
		public uint TimeCreated;
		public uint TimeUpdated;
	}

	public struct CloudDownloadUGCResult
	{
		public Result Result;
		public UGCHandle Handle;
		public int Size;
		public string FileName;
	}
}
