namespace EvteLio.Tx
{
	/// <summary>
	/// Names of the scenes loaded by name.
	/// </summary>
	public static class Scenes
	{
		public const string MainMenu = "MainMenu";
	}
}
