/*
 * Keeps one scene-wide pool of audio channels and plays clips on them by name or by reference.
 * Awake makes the first handler the singleton, creates numberOfChannels channel objects under a
 * container at the world origin and, when audio is enabled, builds a name-to-clip table from the
 * serialized arrays. The public PlayAudio overloads fill in defaults (camera or given position,
 * Standard priority, Regular type, no pitch range, the SFX volume from SystemSettings) and pass
 * everything to the private PlayAudio. That method gives the clip to the first channel whose Type
 * is None. The stop, volume and query methods scan the same channel list and filter by channel
 * type.
 */
using EvteLio.SpaceHulk.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is the script that handles audio in the game
/// It is responsible for playing, stopping, priorities, types etc
/// </summary>
public class AudioHandler : MonoBehaviour {
    //The clips this script uses
    [SerializeField]
    private AudioClip[] sfx;
    [SerializeField]
    private AudioClip[] music;
    [SerializeField]
    private AudioClip[] ambience;
    [SerializeField]
    private AudioClip[] bgsfx;
    [SerializeField]
    private AudioClip[] playerVoices;
    [SerializeField]
    private AudioClip[] enemyVoices;

    //The volume of all the SFX in the game
    [SerializeField]
    [Range(0, 1)]
    private float soundVolume;

    //All audio can be completely turned off with this variable
    public bool allAudioEnabled = true;

    //How many AudioSources that should be prespawned in the scene
    public int numberOfChannels = 32;
    /// <summary>
    /// Each channel clones this prefab when it has no AudioSource yet, so it must carry an
    /// AudioSource component.
    /// </summary>
    public GameObject audioSourcePrefab;

    /// <summary>
    /// All the prespawned AudioSources
    /// </summary>
    private List<AudioSourceWrapper> audioChannels;
    /// <summary>
    /// Keyed by clip name. Stays null until SortAudio runs, which Awake skips when allAudioEnabled
    /// is false.
    /// </summary>
    private Dictionary<String, AudioClip> audioFiles;
    /// <summary>
    /// One flag is shared by both PlayAudioUnique overloads, so only one "unique" sound can play at
    /// a time across all keys.
    /// </summary>
    bool uniqueSoundPlaying;
    private Transform sourceContainer;


    public Dictionary<String, AudioClip> AudioFiles
    {
        get { return audioFiles; }
    }

    /// <summary>
    /// The different audio channels that the sound handler has
    /// </summary>
    public List<AudioSourceWrapper> AudioChannels
    {
        get { return audioChannels; }
    }

    /// <summary>
    /// This is a singleton
    /// </summary>
    public static AudioHandler Instance { get; private set; }

    void Awake()
    {
        if (Instance != null)
        {
            Debug.LogError("There are multiple instances of Audiohandler!");
            // Awake returns here, so a duplicate never touches Instance or builds a pool.
            DestroyImmediate(gameObject);
            return;
        }
        Instance = this;
        sourceContainer = new GameObject("AudioSourceContainer").transform;
        sourceContainer.position = Vector3.zero;

        //Instantiate all the channels
        audioChannels = new List<AudioSourceWrapper>();
        // With numberOfChannels at 0, GetFreeAudioChannel always returns null and every play
        // request is logged and dropped.
        for (int i = 0; i < numberOfChannels; i++)
        {
            AudioSourceWrapper newChannel = InstantiateNewChannel(i);
            newChannel.transform.parent = sourceContainer;
            newChannel.transform.localPosition = Vector3.zero;
            newChannel.transform.localRotation = Quaternion.identity;

            audioChannels.Add(newChannel);
        }

        //If all audio has been disabled, do not do anything more
        if (!allAudioEnabled)
            return;

        //Load all the audio in the game
        SortAudio();
    }

    /// <summary>
    /// On destroy
    /// </summary>
    protected void OnDestroy()
    {
        // This also runs when a duplicate is destroyed in Awake; only the instance itself clears
        // Instance, so the first handler stays the singleton.
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// Play an audioclip.
    /// The key is the name of the clip to play
    /// </summary>
    /// <param name="key">Name of the clip</param>
    public void PlayAudio(string key)
    {
        if (!allAudioEnabled)
            return;
        // The sound is placed at Camera.main's position, so the scene needs a camera tagged
        // MainCamera.
        if (audioFiles.ContainsKey(key))
            PlayAudio(audioFiles[key], Camera.main.transform.position, false, null, AudioPriority.Standard, AudioClipType.Regular,new Vector2(0,0),SystemSettings.Instance.SfxVolume);
        else
            Debug.LogError("No such key in dictionary: " + key + " on AudioHandler\nSound could not be played");
    }

    public void PlayAudio(string key, Vector3 position)
    {
        if (!allAudioEnabled)
            return;
        if (audioFiles.ContainsKey(key))
            PlayAudio(audioFiles[key], position, false, null, AudioPriority.Standard, AudioClipType.Regular, new Vector2(0, 0),SystemSettings.Instance.SfxVolume);
        else
            Debug.LogError("No such key in dictionary: " + key + " on AudioHandler\nSound could not be played");
    }
    public void PlayAudioUnique(string key)
    {
        if (!allAudioEnabled)
            return;
        if (audioFiles.ContainsKey(key))
        {
            // While another unique sound runs, the request is dropped without a log message and is
            // not queued.
            if (!uniqueSoundPlaying)
            {
                uniqueSoundPlaying=true;
                PlayAudio(audioFiles[key], Camera.main.transform.position, false, null, AudioPriority.Standard, AudioClipType.Regular, new Vector2(0, 0),SystemSettings.Instance.SfxVolume);
                StartCoroutine(WaitForAudioLength(audioFiles[key]));
            }
        }
        else if (key.Contains("Red_Soldier"))
            Debug.LogError("Attempting to play "+key+", there are no sounds for enemies");
        else
            Debug.LogError("No such key in dictionary: " + key + " on AudioHandler\nSound could not be played");
    }
    public void PlayAudioUnique(string key, Vector3 position)
    {
        if (!allAudioEnabled)
            return;
        if (audioFiles.ContainsKey(key))
        {
            if (!uniqueSoundPlaying)
            {
                uniqueSoundPlaying = true;
                PlayAudio(audioFiles[key], position, false, null, AudioPriority.Standard, AudioClipType.Regular, new Vector2(0,0),SystemSettings.Instance.SfxVolume);
                StartCoroutine(WaitForAudioLength(audioFiles[key]));
            }
        }
        else
            Debug.LogError("No such key in dictionary: " + key + " on AudioHandler\nSound could not be played");
    }

    /// <summary>
    /// Time.deltaTime is scaled time, so a timeScale of 0 keeps the flag set. Clip pitch is not
    /// considered. For a 2.5 s clip, the flag clears on the first frame where the summed frame
    /// times reach 2.5. This happens even if the sound was stopped earlier.
    /// </summary>
    IEnumerator WaitForAudioLength(AudioClip sound)
    {
        float timer=0;
        while(timer<sound.length)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        uniqueSoundPlaying = false;
    }
    public void PlayAudio(AudioClip clipToPlay)
    {
        PlayAudio(clipToPlay, Camera.main.transform.position, false, null, AudioPriority.Standard, AudioClipType.Regular,new Vector2(0,0),SystemSettings.Instance.SfxVolume);
    }

    /// <summary>
    /// Play an audioclip with default priority (standard) and gameobject attachment (heh)
    /// </summary>
    /// <param name="clipToPlay"></param>
    /// <param name="loopSound"></param>
    public void PlayAudio(AudioClip clipToPlay, bool loopSound)
    {
        // Position zero with no attach object puts the source at the channel's origin. The
        // channels sit at the container, which is created at the world origin.
        PlayAudio(clipToPlay, Vector3.zero, loopSound, null, AudioPriority.Standard, AudioClipType.Regular, new Vector2(0, 0),SystemSettings.Instance.SfxVolume);
    }

    public void PlayAudio(AudioClip clipToPlay, Vector3 position)
    {
        PlayAudio(clipToPlay, position, false, null, AudioPriority.Standard, AudioClipType.Regular,new Vector2(0,0),SystemSettings.Instance.SfxVolume);
    }

    public void PlayAudio(AudioClip clipToPlay, Transform trans)
    {
        PlayAudio(clipToPlay, trans.position, false, null, AudioPriority.Standard, AudioClipType.Regular, new Vector2(0, 0),SystemSettings.Instance.SfxVolume);
    }

    public void PlayAudio(AudioClip clipToPlay, Vector3 position, bool loopSound)
    {
        PlayAudio(clipToPlay, position, loopSound, null, AudioPriority.Standard, AudioClipType.Regular, new Vector2(0, 0),SystemSettings.Instance.SfxVolume);
    }

    /// <summary>
    /// settings must be non-null. Looping comes from the loopSound argument, not from settings.
    /// </summary>
    public void PlayAudio(AudioClip clipToPlay, Vector3 position, bool loopSound, AudioProperties settings)
    {
        PlayAudio(clipToPlay, position, loopSound, settings.AttachAudioToObject, settings.Priority, settings.ClipType, settings.MinMaxPitch, settings.Volume);
    }

    private void PlayAudio(AudioClip clipToPlay, Vector3 pos, bool loop, GameObject attachObj, AudioPriority prio, AudioClipType type, Vector2 minMaxPitch, float volume)
    {
        if (!allAudioEnabled)
            return;

        if (clipToPlay == null)
        {
            Debug.LogError ("PlayAudio: Passed null audio clip !");
            return;
        }
        // These checks repeat the ones in the channel's Play, but here they reject the clip before
        // a channel is looked up.
        if (clipToPlay.length <= 0)
        {
            Debug.LogError("PlayAudio: Length of audio clip is 0 for: " + clipToPlay);
            return;
        }

        //Get a free audio channel from the pool
        AudioSourceWrapper source = GetFreeAudioChannel();
        // There is no stealing by priority. When all channels are busy the new sound is lost, and
        // prio only becomes the AudioSource priority (128 minus its value).
        if (source == null)
        {
            Debug.LogError("Cannot find free audio channel from the pool for the clip: " + clipToPlay.name);
            return;
        }

        //Play!
        source.Play(clipToPlay, pos, loop, attachObj, prio, type, minMaxPitch, volume);
    }

    public void StopAll()
    {
        if (!allAudioEnabled)
            return;
        // Passing all=true skips the null-clip guard in the internal Stop.
        Stop(null, true);
    }

    /// <summary>
    /// Stop the audio playing in the given clip
    /// </summary>
    public void Stop (AudioClip clip)
    {
        if (!allAudioEnabled)
            return;
        Stop(clip, false);
    }

    public void StopAllMusic()
    {
        if (!allAudioEnabled)
            return;
        var c = audioChannels.Count;
        for (int i = 0; i < c; i++)
        {
            AudioSourceWrapper channel = audioChannels[i];
            if (channel.Type != AudioClipType.Music)
                continue;
            if (channel.IsPlaying())
                channel.Stop();
        }
    }

    //The internal stop function
    private void Stop(AudioClip clip, bool all)
    {
        // The guard only matters for single-clip stops; StopAll deliberately passes a null clip.
        if(!all && clip == null)
        {
            Debug.LW("Audio clip you are trying to stop is null !");
            return;
        }

        //Go through each channel
        var c = audioChannels.Count;
        // Every playing channel holding the same clip reference is stopped, not just the first one
        // found.
        for (int i = 0; i < c; i++)
        {
            //Find the currently playing channels
            AudioSourceWrapper channel = audioChannels[i];
            // Reading Source recreates the AudioSource from the prefab if it was destroyed, before
            // IsPlaying is checked.
            AudioSource source = channel.Source;
            if (channel.IsPlaying())
            {
                //Stop the clip if we want to stop all of them or if the channel has the given clip
                if (all || source.clip == clip)
                {
                    channel.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Return a free audio channel. If no channel is free, null will be returned
    /// </summary>
    /// <returns></returns>
    public AudioSourceWrapper GetFreeAudioChannel()
    {
        // A channel counts as free once its Stop has reset Type to None. Non-looping clips do this
        // through their timer; looping clips keep the channel until someone stops them. The search
        // returns the first free channel in list order.
        foreach (AudioSourceWrapper channel in audioChannels)
        {
            if (channel.Type != AudioClipType.None)
                continue;

            //This channel is free
            return channel;
        }
        return null;
    }

    /// <summary>
    /// Every Regular channel gets the inspector value soundVolume. This replaces the capped volume
    /// set when the sound started, but new sounds still take their volume from SystemSettings.
    /// </summary>
    public void SetSFXVolume()
    {
        if (!allAudioEnabled)
            return;
        foreach (AudioSourceWrapper channel in audioChannels)
        {
            if (channel.Type != AudioClipType.Regular)
                continue;
            channel.SetVolume(soundVolume);
        }
    }

    /// <summary>
    /// Uses the same soundVolume field as the SFX setter.
    /// </summary>
    public void SetAmbientVolume()
    {
        if (!allAudioEnabled)
            return;
        foreach (AudioSourceWrapper channel in audioChannels)
        {
            if (channel.Type != AudioClipType.Ambient)
                continue;
            channel.SetVolume(soundVolume);
        }
    }

    public void SetVoiceoverVolume()
    {
        if (!allAudioEnabled)
            return;
        foreach (AudioSourceWrapper channel in audioChannels)
        {
            if (channel.Type != AudioClipType.Voiceover)
                continue;
            channel.SetVolume(soundVolume);
        }
    }

    /// <summary>
    /// Music channels get a fixed 0.1 whatever the settings hold.
    /// </summary>
    public void SetMusicVolume()
    {
        if (!allAudioEnabled)
            return;
        foreach (AudioSourceWrapper channel in audioChannels)
        {
            if (channel.Type != AudioClipType.Music)
                continue;
            channel.SetVolume(0.1f);
        }
    }

    /// <summary>
    /// Return a channel that are playing audio of the given type. Null if no such audio exists
    /// </summary>
    /// <param name="channelType"></param>
    /// <returns></returns>
    public AudioSourceWrapper FindActiveChannel(AudioClipType channelType)
    {
        // Returns the first playing channel of that type in pool order, or null.
        if (!allAudioEnabled)
            return null;
        foreach (AudioSourceWrapper channel in audioChannels)
        {
            if (channel.Type != channelType)
                continue;
            if (!channel.IsPlaying())
                continue;
            return channel;
        }
        return null;
    }

    /// <summary>
    /// Matches only channels that are of the given type, playing, set to loop and holding this
    /// exact clip reference, so callers can avoid starting the same loop twice.
    /// </summary>
    public bool IsPlayingLoop(AudioClip clip, AudioClipType type)
    {
        if (!allAudioEnabled)
            return false;
        foreach (AudioSourceWrapper channel in audioChannels)
        {
            if (channel.Type != type)
                continue;
            if (!channel.IsPlaying())
                continue;
            if (channel.Source.loop == false)
                continue;
            if (channel.Source.clip != clip)
                continue;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only the wrapper is added here; its AudioSource is created from the prefab the first time
    /// the channel needs it.
    /// </summary>
    private AudioSourceWrapper InstantiateNewChannel(int id)
    {
        var go = new GameObject("AudioChannel" + id);
        return go.AddComponent<AudioSourceWrapper>();
    }

    /// <summary>
    /// Loads the files from each subfolder of the mod Audio directory in turn, yielding once per
    /// frame until each WWW load is done. The clips are keyed by file name with extension, and
    /// Dictionary.Add throws if two folders hold the same file name.
    /// </summary>
    private IEnumerator ImportAudio()
    {
        audioFiles = new Dictionary<string, AudioClip>();
        String path = EvteLio.Tx.FileManager.GetModDirectory("/Audio");
        string[] folders = System.IO.Directory.GetDirectories(path);
        foreach (string f in folders)
        {
            string[] files = System.IO.Directory.GetFiles(EvteLio.Tx.FileManager.GetPlatformPath(f));
            foreach (string s in files)
            {
                if (System.IO.Path.GetExtension(s).Contains("wav".ToLower()))
                {
                    WWW www = new WWW(EvteLio.Tx.FileManager.GetPlatformPath(s));
                    while (!www.isDone)
                        yield return null;
                    AudioClip temp = www.audioClip;
                    temp.name = System.IO.Path.GetFileName(EvteLio.Tx.FileManager.GetPlatformPath(s));
                    audioFiles.Add(temp.name, temp);
                }

            }
        }
    }

    /// <summary>
    /// Later arrays overwrite earlier entries with the same clip name, so a player voice beats an
    /// sfx clip of that name.
    /// </summary>
    private void SortAudio()
    {
        audioFiles = new Dictionary<string, AudioClip>();
        foreach (AudioClip c in sfx)
        {
            audioFiles[c.name] = c;
        }
        foreach (AudioClip c in music)
        {
            audioFiles[c.name] = c;
        }
        foreach (AudioClip c in ambience)
        {
            audioFiles[c.name] = c;
        }
        foreach (AudioClip c in bgsfx)
        {
            audioFiles[c.name] = c;
        }
        foreach (AudioClip c in enemyVoices)
        {
            audioFiles[c.name] = c;
        }
        foreach (AudioClip c in playerVoices)
        {
            audioFiles[c.name] = c;
        }
    }
}
