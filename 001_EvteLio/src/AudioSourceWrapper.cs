using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled audio channel wrapping an AudioSource
/// </summary>
public class AudioSourceWrapper : MonoBehaviour 
{
	private AudioSource source;
	/// <summary>
	/// None marks the channel as free in the pool; Play sets the type and Stop resets it.
	/// </summary>
	private AudioClipType type = AudioClipType.None;
	private int timerId;

	/// <summary>
	/// Get the AudioSource component. It will recreate the source if it has destroyed
	/// </summary>
	public AudioSource Source
	{
		get
		{
			CheckRecreateSource();
			return source;
		}
	}

    public AudioClipType Type {
        get { return type; }
    }

	public void Play (AudioClip clip, Vector3 pos, bool loop, GameObject attachObj, AudioPriority prio, AudioClipType requestedType,Vector2 minMaxPitch, float volume)
	{
		//Error checking
		if (clip == null)
		{
			Debug.LogError ("Trying to play a null-clip");
			return;
		}
		if (requestedType == AudioClipType.None)
		{
			Debug.LogError ("Trying to play with a non-specified type clip");
			return;
		}		

		if (clip.length == 0)
		{
			Debug.LogError ("Audio clip length is 0: " + clip.name);
			return;
		}

		try
		{			
			CheckRecreateSource();
			
			// A busy channel keeps its clip; the new request is only logged.
			if (type != AudioClipType.None)
			{
				Debug.LogError ("Attempt to play a clip " + clip.name + " on a busy channel: " + name + "; Busy by type: " + type);
				if (source.clip != null)
				{
					Debug.LW ("Channel: " + name + " already playing clip: " + source.clip.name);
				}			
				return;
			}
		
			// load parameters
			type = requestedType;
			source.clip = clip;
            // Unity priority runs from 0, highest, to 256, so larger AudioPriority values give
            // higher priority; 128 is Unity's default middle value.
            source.priority = 128 - (int)prio;
			source.loop = loop;			
			source.volume = GetVolume(type,volume);
            // A non-zero range picks a random pitch between x and y; for example (-5, 5) can
            // produce a negative pitch, which plays in reverse.
            source.pitch = minMaxPitch!=Vector2.zero? Random.Range(minMaxPitch.x,minMaxPitch.y): 1;
            
            if(attachObj == null) {
			    source.transform.parent = transform;
			    source.transform.localPosition = pos;						
			    source.transform.localRotation = Quaternion.identity;
            }
            else {
                source.transform.parent = attachObj.transform;
                source.transform.localPosition = pos;
                source.transform.localRotation = Quaternion.identity;
            }

            if (!source.loop)
            {
                // The coroutine runs on the handler, so the channel is freed even if this
                // component stops running coroutines; it waits clip.length in scaled seconds,
                // divided by the absolute pitch.
                AudioHandler.Instance.StartCoroutine(TimerCoroutine(source.pitch != 0 ? source.clip.length / Mathf.Abs(source.pitch) : source.clip.length));
            }

			source.Play ();
		}
		catch (System.Exception e)
		{
			Debug.LogError("Exception playing sound: " + e.Message + " " + e.StackTrace);
		}

	}

	public void Stop ()
	{
		timerId++;
		if (source != null)
		{
			source.Stop ();
			// Clearing the clip makes IsPlaying false even before the type is reset.
			source.clip = null;
		}
		else
		{
			Debug.LW ("Called AudioSourceWrapper:Stop but the source is null");
		}
		 
		
		// Runs even when the source was destroyed, so the channel always returns to the free pool.
		type = AudioClipType.None;
	}
	
	/// <summary>
	/// Change the volume of the audio channel
	/// </summary>
	/// <param name="volume"></param>
	public void SetVolume(float volume)
	{
		CheckRecreateSource();
		source.volume = volume;
	}

	public float GetVolume()
	{
		CheckRecreateSource();
		return source.volume;
	}

	/// <summary>
	/// Check if a sound is currently playing in this channel
	/// </summary>
	/// <returns></returns>
	public bool IsPlaying()
	{			
		// This reports whether the channel is assigned, not whether Unity is still producing
		// sound.
		return type != AudioClipType.None
		&& source != null &&
		source.clip != null;
	}


	private float GetVolume(AudioClipType type, float volume)
	{
		switch (type)
		{
		case AudioClipType.Regular:
            // The requested volume is capped at the user's setting, not scaled: 0.8 requested with
            // a setting of 0.5 gives 0.5.
            return (volume <= SystemSettings.Instance.SfxVolume) ? volume : SystemSettings.Instance.SfxVolume;
		case AudioClipType.Music:
            return (volume <= SystemSettings.Instance.MusicVolume) ? volume : SystemSettings.Instance.MusicVolume;
	    case AudioClipType.Ambient:
            return (volume <= SystemSettings.Instance.AmbientVolume) ? volume : SystemSettings.Instance.AmbientVolume;
        case AudioClipType.Voiceover:
            return (volume <= SystemSettings.Instance.VoiceoverVolume) ? volume : SystemSettings.Instance.VoiceoverVolume;
		default:
			Debug.LW ("Sound does not have a valid type: " + type);
			// Unknown types play silently.
			return 0;
		}
	}


	private void CheckRecreateSource ()
	{
		// Called if this channel source has destroyed by something
		if (source == null)
		{	
			// We need to recreate it
			GameObject sou = (GameObject) GameObject.Instantiate(AudioHandler.Instance.audioSourcePrefab);
			sou.name = "source_" + this.name;
			source = sou.GetComponent<AudioSource>();
			source.transform.parent = transform;
			source.transform.localPosition = Vector3.zero;
			source.transform.localRotation = Quaternion.identity;
		}
	}

    IEnumerator TimerCoroutine(float time)
    {
        int id = timerId;
        yield return new WaitForSeconds(time);
        if (id == timerId)
            Stop();
    }
}
