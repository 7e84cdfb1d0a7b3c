/*
 * Plays background music through AudioHandler and cross-fades when a different track starts. The
 * old music channel fades linearly to silence over musicFadeDuration seconds, while the new clip
 * starts at once at the music volume from SystemSettings. Update drives the fade frame by frame
 * using fadeState, fadingChannel, startFadeVolume and elapsedTime; StartFadeOut sets these fields
 * and StopFadeMusic clears them. Each public method, and Update, does nothing while musicEnabled
 * is false. Awake logs an error if a second instance appears, and Instance then refers to the
 * newest one.
 */
using UnityEngine;
using EvteLio.SpaceHulk.Audio;
public class MusicHandler : MonoBehaviour
{
    private enum FadeState
    {
        FADE_IN,
        FADE_OUT,
        NONE
    }
    public bool musicEnabled = true;
    public float musicFadeDuration = 3.5f;

    private FadeState fadeState = FadeState.NONE;
    private AudioSourceWrapper fadingChannel = null;
    private float startFadeVolume;
    private float elapsedTime = 0.0f;

    private void Start()
    {
        if (!musicEnabled)
            return;
    }
    public void PlayMusic(AudioClip clipToPlay)
    {
        if (!musicEnabled)
            return;
        // The clip must be one of the values in AudioHandler's AudioFiles; this overload plays it
        // without looping.
        if (AudioHandler.Instance.AudioFiles.ContainsValue(clipToPlay))
        {
            PlayMusic(clipToPlay, false);
        }
        else
        {
            Debug.LogError("No such key in dictionary: " + clipToPlay + " on AudioHandler\nSound could not be played");
        }
    }
    public void PlayMusic(AudioClip clipToPlay, bool loop)
    {
        if (!musicEnabled)
            return;
        if (AudioHandler.Instance.AudioFiles.ContainsValue(clipToPlay))
        {
            // A request to loop music that is already looping returns early, so the track is not
            // restarted.
            if (loop && AudioHandler.Instance.IsPlayingLoop(clipToPlay, AudioClipType.Music))
                return;

            AudioSourceWrapper currentChannel = AudioHandler.Instance.FindActiveChannel(AudioClipType.Music);
            if (currentChannel != null)
            {
                // A different clip fades the old channel out. Requesting the clip already playing
                // stops all music first, so that clip restarts from the beginning.
                if (currentChannel.Source.clip != clipToPlay)
                {
                    StartFadeOut(currentChannel);
                }
                else
                {
                    StopMusic();
                }
            }
            EvteLio.SpaceHulk.Audio.AudioProperties properties = new EvteLio.SpaceHulk.Audio.AudioProperties();
            properties.Priority = AudioPriority.Untouchable;
            // The Music clip type is what FindActiveChannel and the fade checks later use to find
            // this source.
            properties.ClipType = AudioClipType.Music;
            properties.Volume = SystemSettings.Instance.MusicVolume;
            AudioHandler.Instance.PlayAudio(clipToPlay, Vector2.zero, loop, properties);
        }
        else
        {
            Debug.LogError("No such key in dictionary: " + clipToPlay + " on AudioHandler\nSound could not be played");
        }
    }
    public void StopMusic()
    {
        if (!musicEnabled)
            return;
        StopFadeMusic();
        AudioHandler.Instance.StopAllMusic();
    }
    public void SetMusicVolume()
    {
        if (!musicEnabled)
            return;
        AudioHandler.Instance.SetMusicVolume();
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake() 
	{		
		if(Instance != null) 
		{
			Debug.LogError("Multiple instances of MusicHandler");
		}

		Instance = this;
	}
	
	/// <summary>
	/// raises the destroy event.
	/// </summary>
	protected void OnDestroy() 
	{
		Instance = null;
	}	
	
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <value>The instance.</value>
	public static MusicHandler Instance
	{
		get;
		private set;
	}

    private void Update()
    {
        if (!musicEnabled)
            return;
        if (fadeState == FadeState.FADE_OUT)
        {
            // The fade is dropped if the channel is gone, has stopped, or has been reused for a
            // non-music clip in the meantime.
            if (fadingChannel == null || !fadingChannel.IsPlaying() || fadingChannel.Type != AudioClipType.Music)
            {
                StopFadeMusic();
                return;
            }
            // Progress is elapsed time divided by the duration. With a 3.5 s duration and a start
            // volume of 0.8, after 1.75 s the volume is Lerp(0.8, 0, 0.5) = 0.4. A duration of
            // zero or less jumps straight to silence.
            float fadeProgress = musicFadeDuration > 0 ? elapsedTime / musicFadeDuration : 1.0f;
            float volume = Mathf.Lerp(startFadeVolume, 0, fadeProgress);
            fadingChannel.SetVolume(volume);
            elapsedTime += Time.deltaTime;
            // Once the full duration has passed, the faded clip is stopped and the fade state is
            // cleared.
            if (elapsedTime >= musicFadeDuration)
            {
                AudioHandler.Instance.Stop(fadingChannel.Source.clip);
                StopFadeMusic();
            }
        }
        else if (fadeState == FadeState.FADE_IN)
        {

        }
    } 

    /// <summary>
	/// Starts the fade-out effect for playing new music.
	/// </summary>
	private void StartFadeOut(AudioSourceWrapper channel)
    {
        // If another music fade is still running on a different channel, that channel is stopped
        // outright, so only one fade is tracked at a time.
        if (fadeState == FadeState.FADE_OUT && fadingChannel != null && fadingChannel != channel && fadingChannel.IsPlaying() && fadingChannel.Type == AudioClipType.Music)
        {
            AudioHandler.Instance.Stop(fadingChannel.Source.clip);
        }
        fadeState = FadeState.FADE_OUT;
        fadingChannel = channel;
        // The fade starts from the channel's current volume, not the volume in the settings.
        startFadeVolume = channel.GetVolume();
        elapsedTime = 0.0f;
    }

    /// <summary>
	/// Stops the fade effect.
	/// </summary>
	private void StopFadeMusic()
    {
        fadeState = FadeState.NONE;
        fadingChannel = null;
    }
}
