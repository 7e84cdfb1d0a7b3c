// Stand-in for the Unity engine: AudioClip (a name and a length, read from WAV/OGG headers), AudioSource (plays by the clock, no sound; prints what starts playing).
using System;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// A sound: its name and length. No samples are kept.
	/// </summary>
	public class AudioClip : Object
	{
		private float clipLength;
		public int samples;
		public int channels = 1;
		public int frequency = 44100;

		public float length { get { return clipLength; } }

		/// <summary>
		/// A clip named `name` whose length is read from WAV or OGG Vorbis file bytes (0 when unknown). For WWW.
		/// </summary>
		internal static AudioClip FromBytes(string name, byte[] data)
		{
			AudioClip clip = new AudioClip { name = name };
			if (data == null || data.Length < 44)
				return clip;
			string magic = Encoding.ASCII.GetString(data, 0, 4);
			if (magic == "RIFF")
			{
				int pos = 12, byteRate = 0;
				while (pos + 8 <= data.Length)
				{
					string id = Encoding.ASCII.GetString(data, pos, 4);
					int size = BitConverter.ToInt32(data, pos + 4);
					if (id == "fmt ")
					{
						clip.channels = BitConverter.ToInt16(data, pos + 10);
						clip.frequency = BitConverter.ToInt32(data, pos + 12);
						byteRate = BitConverter.ToInt32(data, pos + 16);
					}
					else if (id == "data" && byteRate > 0)
					{
						clip.clipLength = (float)Math.Min(size, data.Length - pos - 8) / byteRate;
						clip.samples = (int)(clip.clipLength * clip.frequency);
						break;
					}
					pos += 8 + size + (size & 1);
				}
			}
			else if (magic == "OggS" && Encoding.ASCII.GetString(data, 29, 6) == "vorbis")
			{
				clip.channels = data[39];
				clip.frequency = BitConverter.ToInt32(data, 40);
				for (int pos = data.Length - 14; pos >= 0; pos--)
				{
					if (data[pos] == 'O' && data[pos + 1] == 'g' && data[pos + 2] == 'g' && data[pos + 3] == 'S')
					{
						clip.samples = (int)BitConverter.ToInt64(data, pos + 6);
						break;
					}
				}
				clip.clipLength = clip.frequency > 0 ? (float)clip.samples / clip.frequency : 0f;
			}
			return clip;
		}
	}

	/// <summary>
	/// Plays a clip by the game clock: isPlaying turns false once the clip's length has passed (unless looping). No sound.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public int priority = 128;
		private bool playing;
		private bool paused;
		private float startTime;
		private float pausedAt;

		private float Elapsed
		{
			get { return ((paused ? pausedAt : Time.time) - startTime) * Math.Abs(pitch); }
		}

		public bool isPlaying
		{
			get
			{
				if (!playing || paused || clip == null)
					return false;
				if (!loop && Elapsed >= clip.length)
					playing = false;
				return playing;
			}
		}

		public float time
		{
			get
			{
				if (!playing || clip == null || clip.length <= 0f)
					return 0f;
				float t = Elapsed;
				return loop ? t % clip.length : Math.Min(t, clip.length);
			}
			set { startTime = (paused ? pausedAt : Time.time) - value / Math.Max(Math.Abs(pitch), 0.0001f); }
		}

		/// <summary>Prints what starts playing, the stand-in's loudspeaker.</summary>
		public void Play()
		{
			playing = clip != null;
			paused = false;
			startTime = Time.time;
			if (playing)
				Debug.Log("sound: " + name + " plays " + clip.name);
		}

		public void Stop()
		{
			playing = false;
			paused = false;
		}

		public void Pause()
		{
			if (playing && !paused)
			{
				paused = true;
				pausedAt = Time.time;
			}
		}

		public void PlayOneShot(AudioClip oneShot)
		{
		}

		public void PlayOneShot(AudioClip oneShot, float volumeScale)
		{
		}
	}
}
