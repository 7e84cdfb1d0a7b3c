namespace EvteLio
{
	/// <summary>
	/// The game's version, shown in the escape menu.
	/// </summary>
	public static class GameVersion
	{
		public const int Major = 0;
		public const int Minor = 1;
		public const int Build = 0;

		/// <summary>
		/// Returns the version as "major.minor.build", for example "0.1.0".
		/// </summary>
		public static string GetVersionString()
		{
			return Major + "." + Minor + "." + Build;
		}
	}
}
