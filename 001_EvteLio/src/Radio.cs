/*
 * Plays music files from genre folders through two alternating AudioSources, with a looping static
 * source for genre changes and a PA source for queued voice-overs. Start builds the genre and
 * voice-over tables from two JSON files. The public controls request clips through
 * GetClipFromPath, which loads a file asynchronously and, by an action string, passes the clip to
 * a Done method or the event queue. Those methods set flags or play directly. Update advances the
 * fades frame by frame and moves to the next track or announcement as a clip nears its end,
 * preferring fadeToPA, then xFadeStatic, then xFadeSong.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvteLio.Tx;
using EvteLio.Tx.JObjectSerialization;
using Newtonsoft.Json;

public class Radio : MonoBehaviour 
{
    #region Audio Sourced Properties
    //Pull out the music into multiple objects so that we're able to blend between songs without gaps in time.
    [SerializeField]
    AudioSource RadioEmitterMusic1;
    [SerializeField]
    AudioSource RadioEmitterMusic2;
    [SerializeField]
    AudioSource RadioEmitterStatic;
    [SerializeField]
    AudioSource RadioEmitterPA;
    [SerializeField]
    GuiController GuiController;
    /// <summary>
    /// Both fade timers are volume change per second, so a larger value gives a faster fade.
    /// </summary>
    [SerializeField]
    float fadeTimerSlow = .2f;
    [SerializeField]
    float fadeTimerFast = .5f;
    [SerializeField]
    float songFadeOutTime = 1.5f;
    [SerializeField]
    AudioClip staticSound;

    /// <summary>
    /// File paths of the current genre's tracks, indexed by clipIndex and replaced as a whole on a
    /// genre change.
    /// </summary>
    string[] clips;
    int clipIndex = 0;
    int genreIndex = 0;
    /// <summary>
    /// Seconds since the current music or announcement started, compared with clip length in
    /// Update; it is reset whenever a new clip starts or a PA phase ends.
    /// </summary>
    float songTime = 0;
    string action = string.Empty;

    /// <summary>
    /// Loaded voice-over AudioClips waiting to play; every track change checks it first, so
    /// announcements go ahead of the next song.
    /// </summary>
    Queue eventQueue;
    /// <summary>
    /// The audible music source. It is kept apart from channel1Playing because DoneChange flips
    /// that flag at the start of a cross-fade, and only the end of xFadeSong moves this reference
    /// to the new source.
    /// </summary>
    AudioSource playingAudio;
    AudioSource freeAudio;
    AudioClip PASound;
    AudioClip musicPlaying;
    /// <summary>
    /// Clip loaded by a genre change, swapped in once the static has covered the music.
    /// </summary>
    AudioClip nextClip;
    /// <summary>
    /// Genre name to track paths, filled once by ImportAudio; its enumeration order decides which
    /// genre a given genreIndex means.
    /// </summary>
    Dictionary<string, List<string>> genres;
    Dictionary<string, string> voiceOvers;
    string pathRoot;
    float volume = .5f;
    bool isOn = false;
    /// <summary>
    /// False until the first load completes and during every later load; it blocks the track and
    /// genre controls and pauses all fades in Update.
    /// </summary>
    bool isReady = false;
    bool channel1Playing = false;
    bool isPlayingEvent = false;
    /// <summary>
    /// fadingIn, fadingOut and fadeOutOfPA are phases whose meaning depends on which of fadeToPA,
    /// xFadeStatic or xFadeSong is set.
    /// </summary>
    bool fadingIn = false;
    bool fadingOut = false;
    bool xFadeStatic = false;
    bool xFadeSong = false;
    bool fadeToPA = false;
    bool fadeOutOfPA = false;
    #endregion

    //this is used for pulling music from the /Music folder and the a folder has to be created for each genre.
    private void ImportAudio() 
    {
        // Both JSON files are read in full at startup; a missing file or genre folder throws out
        // of Start.
        JObject rawJson;
        using (StreamReader r = File.OpenText(FileManager.GetModFile("/Radio/genres.json")))
        {
            using (JsonReader reader = new JsonTextReader(r))
            {
                reader.Read();
                rawJson = JObject.Deserialize(reader);
            }
        }

        JArray array = rawJson.GetArray("genres");
        foreach (JObject o in array.arrayValues)
        {
            string name = o.GetValue("name").AsString();
            string path = o.GetValue("path").AsString();

            List<string> fileList = new List<string>();
            foreach (string fileName in Directory.GetFiles(pathRoot + "/Music" + path, "*.*"))
            {
                // Path.GetExtension("*.mp3") yields ".mp3", and the test is a substring match
                // anywhere in the path: "a.mp3" passes, while "a.mp3.meta" is then rejected by the
                // .meta test.
                if (fileName.Contains(Path.GetExtension("*.mp3")) 
                    || fileName.Contains(Path.GetExtension("*.ogg"))
                    || fileName.Contains(Path.GetExtension("*.aif"))
                    || fileName.Contains(Path.GetExtension("*.wav")))
                {
                    if (!fileName.Contains(Path.GetExtension("*.meta")))
                    {
                        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                        {
                            fileList.Add(fileName.Replace("/", "\\"));
                        }
                        else
                        {
                            fileList.Add(fileName);
                        }
                    }
                }
            }
            // Add throws on a repeated genre name, as voiceOvers.Add does on a repeated trigger.
            genres.Add(name, fileList);
        }

        using (StreamReader r = File.OpenText(FileManager.GetModFile("/Radio/voiceOvers.json")))
        {
            using (JsonReader reader = new JsonTextReader(r))
            {
                reader.Read();
                rawJson = JObject.Deserialize(reader);
            }
        }

        JArray voArray = rawJson.GetArray("voiceOvers");
        foreach (JObject o in voArray.arrayValues)
        {
            string trigger = o.GetValue("trigger").AsString();
            string path = o.GetValue("path").AsString();
            
            if (path.Contains(Path.GetExtension("*.mp3"))
                    || path.Contains(Path.GetExtension("*.ogg"))
                    || path.Contains(Path.GetExtension("*.aif"))
                    || path.Contains(Path.GetExtension("*.wav")))
            {
                if (!path.Contains(Path.GetExtension("*.meta")))
                {
                    // Voice-over paths in the JSON are relative to the VoiceOver folder under
                    // pathRoot.
                    String topath = pathRoot + "/VoiceOver" + path;
                    if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                    {
                        voiceOvers.Add(trigger, topath.Replace("/", "\\"));
                    }
                    else
                    {
                        voiceOvers.Add(trigger, topath);
                    }
                }
            }
        }
        // First throws if genres.json lists no genres. The starting genre is the dictionary's
        // first enumerated entry, which ChangeGenre's enumeration also treats as index 0.
        KeyValuePair<string, List<string>> first = genres.First();
        string firstKey = first.Key;
        //pick the first genre to start on
        clips = genres[firstKey].ToArray();

        
    }

    //Get selected song into an Audio Clip for the play back.
    IEnumerator GetClipFromPath(String path, string action)
    {
        // Clearing isReady for the whole load blocks the track and genre controls and freezes
        // Update's fades until the clip arrives.
        isReady = false;
        Caching.CleanCache();
        WWW www = new WWW("file://" + path);
        yield return www; 
        AudioClip audio = www.GetAudioClip(false, true);
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
        }
        isReady = true;
        // The action string picks the follow-up: "on" plays directly, "pa" starts an announcement,
        // "enqueue" stores the clip, "change" cross-fades tracks and "genre" cross-fades through
        // static. Any other string drops the clip.
        if (action.Equals("on")) 
        {
            DoneOn(audio, path);
        }
        else if (action.Equals("pa"))
        {
            
            DonePA(audio, path);
        }
        else if (action.Equals("enqueue"))
        {
            // Queued clips enter the queue in the order their loads finish.
            eventQueue.Enqueue(audio);
        }
        else if (action.Equals("change"))
        {
            DoneChange(audio, path);
        }
        else if (action.Equals("genre"))
        {
            DoneChangeGenre(audio, path);
        }
        
    }


    string GetTrackName()
    { 
        if (!isReady) 
            return string.Empty;
        return musicPlaying.name;
    }

    //Alternate between playing on one audio object and the other so that we can blend the two.
    AudioSource GetFreeMusicChannel()
    {
        // Each call flips channel1Playing, so the source returned is also what
        // GetPlayingMusicChannel reports afterwards. When the flag is false it becomes true and
        // Music1 is returned; when it is true it becomes false and Music2 is returned.
        if (channel1Playing)
        {
            channel1Playing = false;
            return RadioEmitterMusic2;
        }
        else
        {
            channel1Playing = true;
            return RadioEmitterMusic1;
        }


    }

    //grab the audioObject that is currently playing.
    AudioSource GetPlayingMusicChannel()
    {
        if (channel1Playing)
        {
            return RadioEmitterMusic1;
        }
        return RadioEmitterMusic2;
    }

    #region Post Clip Load Functions
    //When we are done loading up the clip this is called in order to take apppropriate action.
    void DoneOn(AudioClip clip, String path)
    {
        // The clip plays at playingAudio's current volume; after an announcement that volume is 0,
        // and Update's fadeOutOfPA step raises it.
        playingAudio.clip = clip;
        musicPlaying = playingAudio.clip;
        playingAudio.Play();
        GuiController.SetLabelText(Path.GetFileNameWithoutExtension(path));

    }


    void DoneChange(AudioClip clip, String path)
    {
        // GetFreeMusicChannel flips the flag here, so the new clip starts on the other source
        // while playingAudio still holds the old one. Update's xFadeSong branch fades between the
        // two and then makes freeAudio the playing source.
        xFadeSong = true;
        songTime = 0;
        freeAudio = GetFreeMusicChannel();
        freeAudio.clip = clip;
        musicPlaying = clip;
        freeAudio.Play();
        GuiController.SetLabelText(Path.GetFileNameWithoutExtension(path));

    }

    void DoneChangeGenre(AudioClip clip, String path)
    {
        // Unlike a track change, this reuses the same source: the clip waits in nextClip until
        // static has replaced the music.
        xFadeStatic = true;
        fadingOut = true;
        songTime = 0;
        nextClip = clip;
        GuiController.SetLabelText(Path.GetFileNameWithoutExtension(path));
    }

    /// <summary>
    /// musicPlaying stays set, so the end-of-clip timer goes on with the music once the
    /// announcement is over.
    /// </summary>
    void DonePA(AudioClip clip, String path) 
    {
        fadeToPA = true;
        fadingIn = true;
        isPlayingEvent = true;
        PASound = clip;
        GuiController.SetLabelText(Path.GetFileNameWithoutExtension(path));
    }
    #endregion

    #region Public Interface Functions
    public void PowerSwitch()
    {
        if (isOn)
        {
            // The static source keeps looping at volume 0 while the radio is off; only the music
            // and PA sources are stopped.
            RadioEmitterMusic1.volume = 0;
            RadioEmitterMusic1.Stop();
            RadioEmitterMusic2.volume = 0;
            RadioEmitterMusic2.Stop();
            RadioEmitterStatic.volume = 0;
            RadioEmitterPA.volume = 0;
            RadioEmitterPA.Stop();
            isOn = false;
            isPlayingEvent = false;
            // No fade goes on while off, so Update never restarts a source.
            fadeToPA = fadingIn = fadingOut = fadeOutOfPA = xFadeStatic = xFadeSong = false;
            songTime = 0;
        }
        else
        {
            isOn = true;
            //we don't want to assign this each time we change channels because it would stop the currently playing clip.
            playingAudio = GetFreeMusicChannel();
            GetPlayingMusicChannel().volume = volume;
            // Pending announcements play before any music; the music then follows from the PA-end
            // step in Update.
            if (eventQueue.Count > 0)
            {
                fadeToPA = true;
                fadingIn = true;
                isPlayingEvent = true;
                PASound = (AudioClip)eventQueue.Dequeue();
            }
            else
            {
                StartCoroutine(GetClipFromPath(clips[clipIndex], "on"));
            }
        }
    }

    public void ChangeForward()
    {
        if (!isOn || isPlayingEvent || !isReady)
            return;
        // A queued announcement replaces the track change and clipIndex is not advanced, so the
        // current source's clip resumes after it.
        if (eventQueue.Count > 0)
        {
            fadeToPA = true;
            fadingIn = true;
            isPlayingEvent = true;
            PASound = (AudioClip)eventQueue.Dequeue();
        }
        else
        {
            // Wraps around: with 4 clips, index 3 moves to 0.
            clipIndex++;
            if (clipIndex >= clips.Length)
            {
                clipIndex = 0;
            }

            playingAudio = GetPlayingMusicChannel();
            StartCoroutine(GetClipFromPath(clips[clipIndex], "change"));
        }
    }

    public void ChangeBackwards()
    {
        if (!isOn || isPlayingEvent || !isReady)
            return;
        playingAudio = GetPlayingMusicChannel();
        if (eventQueue.Count > 0)
        {
            fadeToPA = true;
            fadingIn = true;
            isPlayingEvent = true;
            PASound = (AudioClip)eventQueue.Dequeue();
        }
        else
        {
            // Wraps around: with 4 clips, index 0 moves to 3.
            clipIndex--;
            if (clipIndex < 0)
            {
                clipIndex = clips.Length - 1;
            }

            StartCoroutine(GetClipFromPath(clips[clipIndex], "change"));
        }
    }

    public void ChangeVolume(float vol) 
    {
        volume = vol;
        if (isOn)
        {
            // Only the audible music source and the PA are set directly; fades read the volume
            // field as their target, so they pick up the new value.
            GetPlayingMusicChannel().volume = vol;
            RadioEmitterPA.volume = vol;
        }
    }

    public void ChangeGenre()
    {
        if (!isOn || isPlayingEvent || !isReady)
            return;
        // genreIndex counts positions in the dictionary's enumeration order; with 3 genres it runs
        // 0, 1, 2, 0.
        genreIndex++;
        if (genreIndex >= genres.Count)
        {
            genreIndex = 0;
        }
        clipIndex = 0;
        int i = 0;
        foreach (KeyValuePair<string, List<string>> o in genres)
        {
            if (i == genreIndex)
            {
                clips = genres[o.Key].ToArray();
                break;
            }
            i++;
        }
        playingAudio = GetPlayingMusicChannel();
        // clips already points at the new genre at this point, but the announcement replaces the
        // static cross-fade and the source's old clip resumes after it.
        if (eventQueue.Count > 0)
        {
            fadeToPA = true;
            fadingIn = true;
            isPlayingEvent = true;
            PASound = (AudioClip)eventQueue.Dequeue();
        }
        else
        {
            StartCoroutine(GetClipFromPath(clips[clipIndex], "genre"));
        }
    }


    //this is how you queue up voice overs to play
    public void QueueEvent(string trigger, bool isImmediate)
    {
        // Unknown triggers are ignored. An immediate request during an announcement is queued
        // instead, so one PA never cuts into another.
        if (!voiceOvers.ContainsKey(trigger))
            return;
        if (isImmediate && !isPlayingEvent)
        {
            StartCoroutine(GetClipFromPath(voiceOvers[trigger], "pa"));
        }
        else
        {
            StartCoroutine(GetClipFromPath(voiceOvers[trigger], "enqueue"));
        }
    }
    #endregion

    private void Update()
    {
        if ( isOn)
        {
            
            // songTime runs only while music or an announcement is active, and it counts from the
            // last reset.
            if (musicPlaying != null || isPlayingEvent)
            {
                songTime += Time.deltaTime;
                AudioSource currentAudioSource = null;
                // During the fade down to the PA, the music source is still the one being timed;
                // once the PA plays, the PA is timed instead.
                if (isPlayingEvent && !fadingIn)
                {
                    currentAudioSource = RadioEmitterPA;
                }
                else
                {
                    currentAudioSource = GetPlayingMusicChannel();
                }
                    // With a 180 s clip and songFadeOutTime 1.5, this fires once songTime passes
                    // 178.5 and keeps firing each frame until songTime resets; repeat
                    // ChangeForward calls during the load return early on isReady.
                    if (currentAudioSource.clip != null && !(fadeToPA && fadingIn) && currentAudioSource.clip.length - songTime < songFadeOutTime)
                {
                    // A queued announcement goes next, even right after another one: the music is
                    // already at 0, so the fade-down step ends on the next processed frame and the
                    // new PA starts at once.
                    if (eventQueue.Count > 0)
                    {
                        fadeToPA = true;
                        fadingIn = true;
                        isPlayingEvent = true;
                        PASound = (AudioClip)eventQueue.Dequeue();
                    }
                    else if (isPlayingEvent)
                    {
                        // Ending an announcement only starts its fade-out; the PA branch below
                        // then restores the music.
                        fadingOut = true;
                    }
                    else
                    {
                        ChangeForward();
                    }

                }
            }
        }

        // While a clip loads or the radio is off, fades pause, so they never run against a clip
        // that is half swapped or start a source with the power off.
        if (!isReady || !isOn)
            return;

        // The PA transition has three phases under fadeToPA. fadingIn lowers the music and starts
        // the PA, fadingOut lowers the PA and restarts the music, and fadeOutOfPA raises the music
        // again. Each phase is a separate if, so one can hand off to the next within a frame.
        if (fadeToPA)
        {
            if (fadingIn)
            {
                // At fadeTimerSlow 0.2 and volume 0.5, the music takes 2.5 s to reach 0.
                playingAudio.volume -= Time.deltaTime * fadeTimerSlow;
                if (playingAudio.volume <= 0)
                {
                    playingAudio.volume = 0;
                    playingAudio.Stop();
                    fadingIn = false;
                    songTime = 0;
                    RadioEmitterPA.clip = PASound;
                    RadioEmitterPA.Play();
                    // The PA starts at 1, not at the radio volume, so its fade-out at 0.2 per
                    // second lasts 5 s.
                    RadioEmitterPA.volume = 1;
                }
            }
            if (fadingOut)
            {
                RadioEmitterPA.volume -= Time.deltaTime * fadeTimerSlow;
                if (RadioEmitterPA.volume <= 0)
                {
                    isPlayingEvent = false;
                    fadingOut = false;
                    fadeOutOfPA = true;
                    // The paused music resumes from its current clip, or loads the current track if
                    // none was loaded yet, then fades back up to volume below.
                    if (playingAudio.clip == null)
                        StartCoroutine(GetClipFromPath(clips[clipIndex], "on"));
                    else
                        playingAudio.Play();
                    songTime = 0;
                }
            }
            if (fadeOutOfPA)
            {
                playingAudio.volume += Time.deltaTime * fadeTimerSlow;
                // Once the music is back at volume, clearing fadeToPA lets the else branches below
                // handle later transitions.
                if (playingAudio.volume >= volume)
                {
                    playingAudio.volume = volume;
                    fadeOutOfPA = false;
                    fadeToPA = false;
                    RadioEmitterPA.Stop();
                }
            }
        }
        else if (xFadeStatic)
        {
            if (fadingOut)
            {
                // Music fades out while the looping static fades in, both at fadeTimerSlow;
                // whichever reaches its limit first snaps both, so at volume 0.5 the swap comes
                // after 2.5 s.
                playingAudio.volume -= Time.deltaTime * fadeTimerSlow;
                RadioEmitterStatic.volume += Time.deltaTime * fadeTimerSlow;
                if (playingAudio.volume <= 0 || RadioEmitterStatic.volume >= volume)
                {
                    playingAudio.volume = 0;
                    RadioEmitterStatic.volume = volume;
                    // The new genre's clip replaces the old one on the same source while the
                    // static covers it.
                    playingAudio.clip = nextClip;
                    musicPlaying = nextClip;
                    playingAudio.Play();
                    fadingOut = false;
                    fadingIn = true;
                }
            }
            if (fadingIn)
            {
                // The return runs at fadeTimerFast: going from 0 to volume 0.5 at 0.5 per second
                // takes 1 s.
                playingAudio.volume += Time.deltaTime * fadeTimerFast;
                RadioEmitterStatic.volume -= Time.deltaTime * fadeTimerFast;
                if (playingAudio.volume >= volume || RadioEmitterStatic.volume <= 0)
                {
                    playingAudio.volume = volume;
                    RadioEmitterStatic.volume = 0;
                    fadingIn = false;
                    xFadeStatic = false;
                }
            }
        }
        else if (xFadeSong)
        {
            playingAudio.volume -= Time.deltaTime * fadeTimerFast;
            freeAudio.volume += Time.deltaTime * fadeTimerFast;
            if (playingAudio.volume <= 0 || freeAudio.volume >= volume)
            {
                playingAudio.volume = 0;
                freeAudio.volume = volume;
                playingAudio.Stop();
                // From here on, playingAudio and channel1Playing point to the same source again.
                playingAudio = freeAudio;
                xFadeSong = false;
            }
        }
        
    }
    void Start()
    {
        pathRoot = FileManager.GetModDirectory("/Radio");
        genres = new Dictionary<string, List<string>>();
        voiceOvers = new Dictionary<string, string>();
        eventQueue = new Queue();
        // Music1 starts audible and Music2 silent, matching the first flip in PowerSwitch, which
        // returns Music1. The static loops from the start at 0, so genre changes only move its
        // volume.
        RadioEmitterMusic1.volume = volume;
        RadioEmitterMusic2.volume = 0;
        RadioEmitterStatic.clip = staticSound;
        RadioEmitterStatic.volume = 0f;
        RadioEmitterStatic.loop = true;
        RadioEmitterStatic.Play();
        RadioEmitterPA.volume = volume;
        // ImportAudio must come after the dictionaries above are created, since it fills them and
        // sets clips.
        ImportAudio();
    }
}
