/// <summary>
/// The player's system settings: one volume per kind of sound, each from 0 (silent) to 1 (full).
/// Audio reads them as caps on the volumes it plays at.
/// </summary>
public class SystemSettings
{
	private static readonly SystemSettings instance = new SystemSettings();

	public static SystemSettings Instance
	{
		get { return instance; }
	}

	public float SfxVolume { get; set; }
	public float MusicVolume { get; set; }
	public float AmbientVolume { get; set; }
	public float VoiceoverVolume { get; set; }

	private SystemSettings()
	{
		SfxVolume = 1f;
		MusicVolume = 1f;
		AmbientVolume = 1f;
		VoiceoverVolume = 1f;
	}
}
