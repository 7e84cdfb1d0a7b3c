// Stand-in for the Unity engine: WWW (file:// and plain paths read at once; http(s):// is a real request in the
// background), WWWForm and Caching.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace UnityEngine
{
	/// <summary>
	/// A download. A local file is read when the WWW is made; a web address is fetched on a background thread,
	/// and a coroutine yielding the WWW waits until isDone.
	/// </summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private readonly string urlValue;
		private volatile bool done;
		private byte[] data;
		private string errorValue;

		public WWW(string url)
		{
			urlValue = url;
			Begin(null);
		}

		public WWW(string url, WWWForm form)
		{
			urlValue = url;
			Begin(form);
		}

		private void Begin(WWWForm form)
		{
			string lower = urlValue.ToLowerInvariant();
			if (lower.StartsWith("http://") || lower.StartsWith("https://"))
			{
				Thread thread = new Thread(() => Fetch(form));
				thread.IsBackground = true;
				thread.Start();
				return;
			}
			string path = urlValue;
			if (lower.StartsWith("file://"))
			{
				path = Uri.UnescapeDataString(urlValue.Substring(7));
				if (path.Length > 3 && path[0] == '/' && path[2] == ':')
					path = path.Substring(1);
			}
			try
			{
				data = File.ReadAllBytes(path);
			}
			catch (Exception)
			{
				errorValue = "Couldn't open file " + path;
			}
			done = true;
		}

		private void Fetch(WWWForm form)
		{
			try
			{
				using (WebClient client = new WebClient())
				{
					data = form == null ? client.DownloadData(urlValue) : client.UploadValues(urlValue, "POST", form.fields);
				}
			}
			catch (Exception e)
			{
				errorValue = e.Message;
			}
			done = true;
		}

		public override bool keepWaiting
		{
			get { return !done; }
		}

		public string url
		{
			get { return urlValue; }
		}

		public bool isDone
		{
			get { return done; }
		}

		public float progress
		{
			get { return done ? 1f : 0f; }
		}

		public string error
		{
			get { return done ? errorValue : null; }
		}

		public byte[] bytes
		{
			get { return done && data != null ? data : new byte[0]; }
		}

		public string text
		{
			get { return System.Text.Encoding.UTF8.GetString(bytes); }
		}

		/// <summary>The image downloaded (a 2x2 texture when it is not one).</summary>
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				t.name = FileName;
				return t;
			}
		}

		public AudioClip audioClip
		{
			get { return AudioClip.FromBytes(FileName, bytes); }
		}

		public AudioClip GetAudioClip(bool threeD)
		{
			return audioClip;
		}

		public AudioClip GetAudioClip(bool threeD, bool stream)
		{
			return audioClip;
		}

		private string FileName
		{
			get { return Path.GetFileNameWithoutExtension(urlValue.Split('?')[0]); }
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Fields posted by a WWW.
	/// </summary>
	public class WWWForm
	{
		internal readonly System.Collections.Specialized.NameValueCollection fields = new System.Collections.Specialized.NameValueCollection();

		public void AddField(string fieldName, string value)
		{
			fields.Add(fieldName, value);
		}

		public void AddField(string fieldName, int i)
		{
			fields.Add(fieldName, i.ToString());
		}
	}

	/// <summary>
	/// The download cache (nothing is cached here).
	/// </summary>
	public static class Caching
	{
		public static bool CleanCache()
		{
			return true;
		}
	}
}
