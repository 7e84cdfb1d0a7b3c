/*
 * Builds the game's audio objects the way the main scene does and drives them frame by frame
 * through PlayerLoop. The constructor assembles them on an inactive "Audio" GameObject, filling
 * private fields by reflection and loading clips from the Resources Audio folders. Each test then
 * sets the channel count and activates the object through Start, runs frames, and checks channels,
 * clip names, volumes and the radio label. Console output goes into a StringWriter so that logged
 * messages can be asserted on. Dispose restores the console, destroys the objects and resets both
 * volumes to 1.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

/// <summary>Sounds, volumes and music, the radio, footsteps and combat sounds: the sound
/// objects built as the main scene builds them, driven frame by frame.</summary>
public class AudioTests : IDisposable
{
	/// <summary>
	/// Each frame advances game time by 1/30 s, so 30 frames are one second and every wait in the
	/// tests counts in these frames, for example Frames(90) is three seconds.
	/// </summary>
	const float Frame = 1f / 30f;
	readonly StringWriter output = new StringWriter();
	/// <summary>
	/// The writer in place before the test, which Dispose puts back once output has stopped
	/// collecting.
	/// </summary>
	readonly TextWriter console = Console.Out;
	readonly GameObject prefab = new GameObject("AudioSourcePrefab");
	readonly GameObject audio = new GameObject("Audio");
	readonly GameObject camera = new GameObject("Camera");
	readonly GameObject radioObject;
	/// <summary>
	/// The handler under test, also compared with AudioHandler.Instance to check that the first
	/// handler stays the singleton.
	/// </summary>
	readonly AudioHandler handler;
	readonly Radio radio;

	public AudioTests()
	{
		// Output is redirected before anything is built, so messages logged during setup are
		// captured as well.
		Console.SetOut(output);
		// What another test's scene left (its AudioHandler would stay the singleton) is gone, as after a scene load.
		foreach (GameObject root in PlayerLoop.RootObjects.Where(r => r != prefab && r != audio && r != camera).ToArray())
			UnityEngine.Object.DestroyImmediate(root);
		// Built outside the checkout, the engine stand-in finds the Assets folder from this source file.
		if (!Directory.Exists(Application.dataPath))
			typeof(Application).GetField("checkout", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Checkout());
		// Reset so that volumes left by an earlier test cannot scale the volumes this test
		// expects.
		SystemSettings.Instance.SfxVolume = 1f;
		SystemSettings.Instance.MusicVolume = 1f;
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		prefab.AddComponent<AudioSource>();
		// Audio stays inactive until Start, so the fields set below are in place before its
		// components are activated.
		audio.SetActive(false);
		handler = audio.AddComponent<AudioHandler>();
		// Set writes fields by name; a misspelled name makes GetField return null and the SetValue
		// call throw.
		Set(handler, "audioSourcePrefab", prefab);
		// LoadAll also takes clips from subfolders, in ordinal path order; the tests look them up
		// by file name.
		Set(handler, "sfx", Resources.LoadAll<AudioClip>("Audio/SFX"));
		Set(handler, "music", Resources.LoadAll<AudioClip>("Audio/Music"));
		// These clip groups get empty arrays rather than null, since these tests never use them.
		foreach (string none in new[] { "ambience", "bgsfx", "playerVoices", "enemyVoices" })
			Set(handler, none, new AudioClip[0]);
		Set(handler, "soundVolume", 1f);
		audio.AddComponent<MusicHandler>();
		audio.AddComponent<FootstepModule>();
		audio.AddComponent<CombatSFXModule>();
		// Radio is a child of Audio, so it becomes active together with it.
		radioObject = new GameObject("Radio");
		radioObject.transform.parent = audio.transform;
		radio = radioObject.AddComponent<Radio>();
		Set(radio, "GuiController", radioObject.AddComponent<GuiController>());
		Set(radio, "staticSound", Resources.Load<AudioClip>("Audio/radio_static"));
	}

	/// <summary>
	/// The pool size must be set before activation; one frame then runs before the test acts.
	/// </summary>
	void Start(int channels)
	{
		handler.numberOfChannels = channels;
		audio.SetActive(true);
		Frames(1);
	}

	public void Dispose()
	{
		Console.SetOut(console);
		// The AudioSourceContainer object is not a field, so it is found by name to be destroyed
		// along with the rest.
		foreach (GameObject go in new[] { audio, prefab, camera, GameObject.Find("AudioSourceContainer") })
			UnityEngine.Object.DestroyImmediate(go);
		SystemSettings.Instance.SfxVolume = 1f;
		SystemSettings.Instance.MusicVolume = 1f;
	}

	/// <summary>
	/// The compiler fills in this source file's path, and two levels up from it is the checkout,
	/// e.g. repo/tests/Game.Tests/AudioTests.cs gives repo.
	/// </summary>
	static string Checkout([CallerFilePath] string file = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));
	}

	static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}

	static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			PlayerLoop.RunFrame(Frame);
	}

	/// <summary>
	/// Channels keep pool order here, and the tests compare clip names in that order.
	/// </summary>
	AudioSourceWrapper[] Playing(AudioClipType type)
	{
		return handler.AudioChannels.Where(c => c.Type == type && c.IsPlaying()).ToArray();
	}

	AudioSource Emitter(string name)
	{
		return radioObject.transform.Find(name).GetComponent<AudioSource>();
	}

	/// <summary>
	/// Reads GuiController's private labelText, the text the radio shows.
	/// </summary>
	string Label
	{
		get { return (string)typeof(GuiController).GetField("labelText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(radioObject.GetComponent<GuiController>()); }
	}

	[Fact]
	public void SoundByNamePlaysOnAFreeChannelAtTheSfxVolumeAndStops()
	{
		Start(32);
		// A second handler, as a scene holding another one brings, removes itself; the first stays the singleton.
		new GameObject("OtherAudio").AddComponent<AudioHandler>();
		Assert.Same(handler, AudioHandler.Instance);
		SystemSettings.Instance.SfxVolume = 0.4f;
		handler.PlayAudio("shot_single_m16");
		handler.PlayAudio("impact_rock_01", Vector3.one);

		AudioSourceWrapper[] playing = Playing(AudioClipType.Regular);
		Assert.Equal(new[] { "shot_single_m16", "impact_rock_01" }, playing.Select(c => c.Source.clip.name));
		Assert.True(playing[0].Source.isPlaying);
		// With SfxVolume 0.4 and soundVolume 1, the channel is expected at exactly 0.4.
		Assert.Equal(0.4f, playing[0].GetVolume());
		handler.Stop(playing[0].Source.clip);
		Assert.Single(Playing(AudioClipType.Regular));
		handler.StopAll();
		Assert.Empty(Playing(AudioClipType.Regular));
	}

	[Fact]
	public void UnknownSoundNameIsReportedAndNothingPlays()
	{
		Start(32);
		handler.PlayAudio("no_such_sound");
		handler.PlayAudioUnique("no_such_sound");

		Assert.Contains("No such key in dictionary: no_such_sound", output.ToString());
		Assert.All(handler.AudioChannels, c => Assert.Equal(AudioClipType.None, c.Type));
	}

	[Fact]
	public void UniqueSoundDropsRepeatsUntilItsLengthHasPassed()
	{
		Start(32);
		handler.PlayAudioUnique("ui_select_squad");
		handler.PlayAudioUnique("defuse_success");
		Assert.Equal(new[] { "ui_select_squad" }, Playing(AudioClipType.Regular).Select(c => c.Source.clip.name));

		// After five frames (about 0.17 s) the first clip is expected to have ended, so the unique
		// sound is accepted.
		Frames(5);
		handler.PlayAudioUnique("defuse_success");
		Assert.Equal(new[] { "defuse_success" }, Playing(AudioClipType.Regular).Select(c => c.Source.clip.name));
	}

	[Fact]
	public void FullPoolRefusesTheNextSoundUntilAChannelFrees()
	{
		// With two channels, music takes one and the shot the other, so impact_wood_01 finds none
		// and is logged.
		Start(2);
		MusicHandler.Instance.PlayMusic(handler.AudioFiles["Nothin"], true);
		handler.PlayAudio("shot_single_m16");
		handler.PlayAudio("impact_wood_01");

		Assert.Contains("Cannot find free audio channel from the pool for the clip: impact_wood_01", output.ToString());
		// In Unity a lower priority number means a more important source, so music must rank above
		// regular sounds.
		Assert.True(Playing(AudioClipType.Music)[0].Source.priority < Playing(AudioClipType.Regular)[0].Source.priority);
		Frames(5);
		Assert.Empty(Playing(AudioClipType.Regular));
		handler.PlayAudio("impact_wood_01");
		Assert.Equal("impact_wood_01", Playing(AudioClipType.Regular)[0].Source.clip.name);
		Assert.Single(Playing(AudioClipType.Music));
	}

	[Fact]
	public void NewMusicFadesOutThePreviousTrackWhichStopsWhenTheFadeEnds()
	{
		Start(32);
		SystemSettings.Instance.SfxVolume = 0.3f;
		SystemSettings.Instance.MusicVolume = 0.6f;
		MusicHandler music = MusicHandler.Instance;
		music.PlayMusic(handler.AudioFiles["Nothin"], true);
		AudioSourceWrapper first = Playing(AudioClipType.Music).Single();
		Assert.Equal(0.6f, first.GetVolume());

		music.PlayMusic(handler.AudioFiles["Tensor"], true);
		// After one second both tracks play and the old one is mid-fade, somewhere between 0.01
		// and the 0.6 music volume.
		Frames(30);
		Assert.Equal(2, Playing(AudioClipType.Music).Length);
		Assert.InRange(first.GetVolume(), 0.01f, 0.59f);

		// About 3.7 s in, only Tensor is left, back at the full 0.6.
		Frames(80);
		AudioSourceWrapper left = Playing(AudioClipType.Music).Single();
		Assert.Equal("Tensor", left.Source.clip.name);
		Assert.Equal(0.6f, left.GetVolume());
	}

	[Fact]
	public void FootstepsFollowUnitTypeAndGroundMaterial()
	{
		Start(32);
		SystemSettings.Instance.SfxVolume = 0.8f;
		Transform feet = new GameObject("Feet").transform;
		FootstepModule.Instance.PlayLeftFootStep("Soldier", "Grass", feet);
		FootstepModule.Instance.PlayRightFootStep("Soldier", "Mud", feet);
		FootstepModule.Instance.PlayLeftFootStep("Tank", "Grass", feet);

		AudioSourceWrapper[] steps = Playing(AudioClipType.Regular);
		// Only two clips are expected: the soldier's mud step plays the default clip, and the
		// tank's step plays nothing.
		Assert.Equal(new[] { "Soldier_grass_left", "Soldier_default_right" }, steps.Select(c => c.Source.clip.name));
		// At SfxVolume 0.8, a step at 0.4 is half the sfx volume, checked to three decimals.
		Assert.Equal(0.4f, steps[0].GetVolume(), 3);
		UnityEngine.Object.DestroyImmediate(feet.gameObject);
	}

	[Fact]
	public void CombatSoundsPlayForTheEventOfTheirUnitOnly()
	{
		Start(32);
		GameObject unit = new GameObject("Unit");
		UnitCombatSFXController controller = unit.AddComponent<UnitCombatSFXController>();
		controller.unitType = "Soldier";
		controller.PlayCombatSFX("death");
		controller.PlayCombatSFX("reload");
		controller.unitType = "Tank";
		controller.PlayCombatSFX("hit");

		// Of the three events, only the soldier's death is expected to sound.
		Assert.Equal(new[] { "Soldier_death" }, Playing(AudioClipType.Regular).Select(c => c.Source.clip.name));
		UnityEngine.Object.DestroyImmediate(unit);
	}

	[Fact]
	public void RadioPowersOnChangesTrackAndVolumeAndNamesTheTrack()
	{
		Start(32);
		Assert.Equal("Radio is off", Label);
		// Pressing Next track while the radio is off must leave the label unchanged.
		PlayerLoop.PressGui("Next track >>");
		Frames(2);
		Assert.Equal("Radio is off", Label);

		PlayerLoop.PressGui("Power On/Off");
		Frames(2);
		string first = Label;
		Assert.StartsWith("Rock_", first);
		Assert.True(Emitter("RadioEmitterMusic1").isPlaying);
		PlayerLoop.PressGui("Next track >>");
		Frames(2);
		Assert.StartsWith("Rock_", Label);
		Assert.NotEqual(first, Label);
		// After 40 frames the crossfade has ended: Music1 has stopped and Music2 is at 0.5.
		Frames(40);
		Assert.False(Emitter("RadioEmitterMusic1").isPlaying);
		Assert.Equal(0.5f, Emitter("RadioEmitterMusic2").volume);
		PlayerLoop.PressGui("<< Previous track");
		Frames(2);
		Assert.Equal(first, Label);
		Frames(40);
		// Slide moves the volume slider to 0.3, and the emitter now playing (Music1 again) takes
		// it one frame later.
		PlayerLoop.Slide(0.3f);
		Frames(1);
		Assert.Equal(0.3f, Emitter("RadioEmitterMusic1").volume);

		PlayerLoop.PressGui("Power On/Off");
		Frames(1);
		Assert.False(Emitter("RadioEmitterMusic1").isPlaying);
		// Switching off stops the emitter and also brings its volume to 0.
		Assert.Equal(0f, Emitter("RadioEmitterMusic1").volume);
	}

	[Fact]
	public void GenreChangeGoesThroughStaticIntoTheNextGenre()
	{
		Start(32);
		radio.PowerSwitch();
		Frames(2);
		AudioSource music = Emitter("RadioEmitterMusic1");
		AudioSource noise = Emitter("RadioEmitterStatic");
		radio.ChangeGenre();
		Frames(2);
		Assert.StartsWith("Jazz_", Label);
		Assert.StartsWith("Rock_", music.clip.name);

		// One second in, static is audible and the old music is fading; three seconds later jazz
		// plays at 0.5 and static is silent.
		Frames(30);
		Assert.True(noise.isPlaying);
		Assert.InRange(noise.volume, 0.1f, 0.45f);
		Assert.InRange(music.volume, 0.05f, 0.4f);

		Frames(90);
		Assert.StartsWith("Jazz_", music.clip.name);
		Assert.True(music.isPlaying);
		Assert.Equal(0.5f, music.volume);
		Assert.Equal(0f, noise.volume);
	}

	[Fact]
	public void VoiceOverDucksTheMusicAndTheMusicComesBack()
	{
		Start(32);
		PlayerLoop.PressGui("Power On/Off");
		Frames(2);
		AudioSource music = Emitter("RadioEmitterMusic1");
		AudioSource pa = Emitter("RadioEmitterPA");
		// Type fills the GUI text field, and the button queues that name as an immediate event.
		PlayerLoop.Type("sector_clear");
		PlayerLoop.PressGui("Add immediate event");
		Frames(30);
		Assert.Equal("sector_clear", Label);
		// After one second the label already names the event while the music ducks, but the PA has
		// not started yet.
		Assert.InRange(music.volume, 0.1f, 0.4f);
		Assert.False(pa.isPlaying);

		Frames(50);
		Assert.Equal("sector_clear", pa.clip.name);
		Assert.True(pa.isPlaying);
		Assert.False(music.isPlaying);

		Frames(240);
		Assert.True(music.isPlaying);
		Assert.Equal(0.5f, music.volume);
		Frames(270);
		Assert.StartsWith("Rock_", Label);
		Assert.True(Emitter("RadioEmitterMusic2").isPlaying);
	}

	[Fact]
	public void RadioSwitchedOffDuringAVoiceOverStaysSilent()
	{
		Start(32);
		AudioSource[] sources = { Emitter("RadioEmitterMusic1"), Emitter("RadioEmitterMusic2"), Emitter("RadioEmitterPA") };
		radio.PowerSwitch();
		Frames(2);
		// Off while the music ducks for the voice-over, then (on again) off while the voice-over fades out.
		foreach (int ducked in new[] { 30, 120 })
		{
			radio.QueueEvent("sector_clear", true);
			Frames(ducked);
			radio.PowerSwitch();
			for (int i = 0; i < 300; i++)
			{
				Frames(1);
				Assert.DoesNotContain(sources, s => s.isPlaying);
			}
			radio.PowerSwitch();
			Frames(2);
		}
	}

	[Fact]
	public void QueuedVoiceOverWaitsForTheTrackToEndThenPlays()
	{
		Start(32);
		radio.PowerSwitch();
		Frames(2);
		AudioSource pa = Emitter("RadioEmitterPA");
		radio.QueueEvent("sector_clear", false);
		// A non-immediate event waits for the track: nothing plays after eight seconds, but it
		// does by 11.5 s.
		Frames(240);
		Assert.False(pa.isPlaying);

		Frames(105);
		Assert.Equal("sector_clear", pa.clip.name);
		Assert.True(pa.isPlaying);
		Frames(240);
		Assert.True(Emitter("RadioEmitterMusic1").isPlaying);
	}

	[Fact]
	public void VoiceOverQueuedWhileOffPlaysAtPowerOnThenTheMusicStarts()
	{
		Start(32);
		// Queued while the radio is off; the voice-over is expected at power-on, before the music.
		radio.QueueEvent("sector_clear", false);
		Frames(2);
		radio.PowerSwitch();
		Frames(90);
		Assert.True(Emitter("RadioEmitterPA").isPlaying);
		Frames(300);
		Assert.False(Emitter("RadioEmitterPA").isPlaying);
		Assert.Contains(new[] { Emitter("RadioEmitterMusic1"), Emitter("RadioEmitterMusic2") }, s => s.isPlaying);
	}
}
