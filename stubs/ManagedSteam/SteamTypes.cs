// Stand-in for ManagedSteam (Steamworks wrapper): the value types in ManagedSteam.SteamTypes the game names.
namespace ManagedSteam.SteamTypes
{
	/// <summary>Id of a published workshop file.</summary>
	public struct PublishedFileId
	{
		public ulong AsUInt64;

		public PublishedFileId(ulong value)
		{
			AsUInt64 = value;
		}

		public override string ToString()
		{
			return AsUInt64.ToString();
		}
	}

	/// <summary>Handle of a shared (downloadable) file.</summary>
	public struct UGCHandle
	{
		public ulong AsUInt64;

		public UGCHandle(ulong value)
		{
			AsUInt64 = value;
		}

		public override string ToString()
		{
			return AsUInt64.ToString();
		}
	}

	/// <summary>Handle of a pending update of a published file.</summary>
	public struct PublishedFileUpdateHandle
	{
		public ulong AsUInt64;

		public PublishedFileUpdateHandle(ulong value)
		{
			AsUInt64 = value;
		}
	}

	/// <summary>Id of a user.</summary>
	public struct SteamID
	{
		public ulong AsUInt64;

		public SteamID(ulong value)
		{
			AsUInt64 = value;
		}

		public override string ToString()
		{
			return AsUInt64.ToString();
		}
	}

	/// <summary>Id of an application.</summary>
	public struct AppID
	{
		public uint AsUInt32;

		public AppID(uint value)
		{
			AsUInt32 = value;
		}
	}

	public enum Result
	{
		OK = 1,
		Fail = 2,
		FileNotFound = 9,
	}

	public enum RemoteStoragePublishedFileVisibility
	{
		Public = 0,
		FriendsOnly = 1,
		Private = 2,
	}

	public enum WorkshopFileType
	{
		Community = 0,
		Microtransaction = 1,
		Collection = 2,
	}

	public enum UGCReadAction
	{
		ContinueReadingUntilFinished = 0,
		ContinueReading = 1,
		Close = 2,
	}
}
