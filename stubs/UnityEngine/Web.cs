// Stands in for Unity's WWW/WWWForm (real HTTP on a background task), Texture/Texture2D and AudioClip.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		internal readonly Task task;
		byte[] data = new byte[0];
		string failure;

		public WWW(string url) : this(url, null)
		{
		}

		// GET, or POST of the form url-encoded.
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			task = Task.Run(() => Fetch(form));
			Engine.web.Add(this);
		}

		async Task Fetch(WWWForm form)
		{
			try
			{
				using HttpResponseMessage response = form == null
					? await client.GetAsync(url)
					: await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
				data = await response.Content.ReadAsByteArrayAsync();
				if (!response.IsSuccessStatusCode)
				{
					failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
		}

		public string url { get; }

		public bool isDone
		{
			get { return task.IsCompleted; }
		}

		// Null on success; "<status> <reason>" on an HTTP error status.
		public string error
		{
			get { return isDone ? failure : null; }
		}

		public byte[] bytes
		{
			get { return isDone ? data : new byte[0]; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		// The size of a PNG or JPEG; anything else gives the 8x8 texture of a failed decode.
		public Texture2D texture
		{
			get
			{
				byte[] b = bytes;
				if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
				{
					return new Texture2D(BigEndian(b, 16, 4), BigEndian(b, 20, 4));
				}
				if (b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8)
				{
					// JPEG segments up to the frame header (SOFn) that holds the size.
					for (int i = 2; i + 9 < b.Length && b[i] == 0xFF; i += 2 + BigEndian(b, i + 2, 2))
					{
						int marker = b[i + 1];
						if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
						{
							return new Texture2D(BigEndian(b, i + 7, 2), BigEndian(b, i + 5, 2));
						}
					}
				}
				return new Texture2D(8, 8);
			}
		}

		static int BigEndian(byte[] b, int at, int count)
		{
			int v = 0;
			for (int i = 0; i < count; i++)
			{
				v = (v << 8) | b[at + i];
			}
			return v;
		}

		public AudioClip audioClip
		{
			get { return GetAudioClip(true, false); }
		}

		// A clip ready to play (none after an error); its length from a WAV header where there is one.
		public AudioClip GetAudioClip(bool threeD, bool stream)
		{
			if (!isDone || failure != null)
			{
				return null;
			}
			byte[] b = data;
			AudioClip clip = new AudioClip { name = url };
			if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE")
			{
				return clip;
			}
			int byteRate = 0;
			for (int i = 12; i + 8 <= b.Length; )
			{
				string id = Encoding.ASCII.GetString(b, i, 4);
				int size = BitConverter.ToInt32(b, i + 4);
				if (id == "fmt " && i + 20 <= b.Length)
				{
					byteRate = BitConverter.ToInt32(b, i + 16);
				}
				else if (id == "data")
				{
					clip.length = byteRate > 0 ? (float)size / byteRate : 0f;
					break;
				}
				i += 8 + size + (size & 1);
			}
			return clip;
		}
	}

	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
		}
	}

	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }

		public bool isReadyToPlay
		{
			get { return true; }
		}
	}
}
