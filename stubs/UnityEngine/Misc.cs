// Stands in for Unity's small services: Time, Screen, Input, Debug, PlayerPrefs, Application, Camera, audio, colliders, materials, GUI, attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime
		{
			get { return Engine.frameTime; }
		}

		public static float time
		{
			get { return (float)Engine.time; }
		}

		public static float timeSinceLevelLoad
		{
			get { return (float)Engine.levelTime; }
		}
	}

	public static class Screen
	{
		public static int width
		{
			// The sizes are fixed whatever the host, whereas Unity reports the actual screen or
			// window.
			get { return 768; }
		}

		public static int height
		{
			get { return 1024; }
		}
	}

	public enum KeyCode
	{
		Escape = 27,
	}

	public static class Input
	{
		// True during the frame after Engine.PressKey(key).
		public static bool GetKeyDown(KeyCode key)
		{
			return Engine.keysDown.Contains(key);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
		}
	}

	// Kept in a text file (PLAYERPREFS_FILE, default ~/.playerprefs-game.txt), one "key<TAB>type<TAB>value"
	// a line; read at first use, written on each change.
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string loadedPath;

		static string FilePath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
				return string.IsNullOrEmpty(path) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".playerprefs-game.txt") : path;
			}
		}

		static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (path != loadedPath)
				{
					loadedPath = path;
					values = new Dictionary<string, object>();
					foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
					{
						string[] parts = line.Split('\t');
						if (parts.Length == 3)
						{
							string v = Unescape(parts[2]);
							values[Unescape(parts[0])] = parts[1] == "int" ? int.Parse(v, CultureInfo.InvariantCulture)
								: parts[1] == "float" ? float.Parse(v, CultureInfo.InvariantCulture) : v;
						}
					}
				}
				return values;
			}
		}

		static void Write()
		{
			File.WriteAllLines(loadedPath, values.Select(p => Escape(p.Key) + "\t" + (p.Value is int ? "int" : p.Value is float ? "float" : "string")
				+ "\t" + Escape(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char ch = s[i];
				if (ch == '\\' && i + 1 < s.Length)
				{
					ch = s[++i];
					ch = ch == 't' ? '\t' : ch == 'n' ? '\n' : ch == 'r' ? '\r' : ch;
				}
				sb.Append(ch);
			}
			return sb.ToString();
		}

		static void Set(string key, object value)
		{
			Values[key] = value;
			Write();
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, value);
		}

		public static void SetString(string key, string value)
		{
			Set(key, value);
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
			{
				Write();
			}
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Write();
		}
	}

	public enum RuntimePlatform
	{
		OSXPlayer,
		WindowsPlayer,
		IPhonePlayer,
		Android,
		LinuxPlayer,
	}

	// Level loads, quitting, URLs and browser calls are recorded for hosts; nothing opens.
	public static class Application
	{
		public static string loadedLevelName = "";
		public static bool quitRequested;
		public static List<string> openedURLs = new List<string>();
		public static List<string> externalCalls = new List<string>();

		public static RuntimePlatform platform
		{
			// Only desktop values are reported, chosen by the host OS, so IPhonePlayer and Android
			// never occur here.
			get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer; }
		}

		// Done at the end of the frame: every object not kept by DontDestroyOnLoad is destroyed.
		public static void LoadLevel(string name)
		{
			Engine.pendingLevel = name;
		}

		public static void Quit()
		{
			quitRequested = true;
		}

		public static void OpenURL(string url)
		{
			openedURLs.Add(url);
		}

		public static void ExternalCall(string functionName, params object[] args)
		{
			// Only the function name is recorded and the arguments are dropped. Unity passes them
			// to the page's script.
			externalCalls.Add(functionName);
		}
	}

	public class Camera : Behaviour
	{
		// The first enabled camera on an active object.
		public static Camera main
		{
			// Unity picks the enabled camera tagged MainCamera. This stub takes the first enabled
			// camera regardless of tag.
			get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled); }
		}

		public static Camera mainCamera
		{
			get { return main; }
		}
	}

	// No sound here: a clip "plays" for its length in simulated time.
	public class AudioSource : Behaviour
	{
		double endTime;

		public AudioClip clip { get; set; }

		public bool isPlaying
		{
			get { return Engine.time < endTime; }
		}

		public void Play()
		{
			endTime = Engine.time + (clip != null ? clip.length : 0f);
		}

		public void Stop()
		{
			endTime = 0;
		}

		/// <summary>
		/// Nothing is created and no simulated time passes. Unity spawns a temporary object that
		/// plays the clip.
		/// </summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
	}

	public class Shader : Object
	{
	}

	public class Material : Object
	{
		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			mainTexture = source.mainTexture;
		}

		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
	}

	// There is no renderer: OnGUI is never called and these do nothing.
	public static class GUI
	{
		public static Color color { get; set; } = Color.white;
	}

	public static class GUILayout
	{
		public static void BeginVertical()
		{
		}

		public static void EndVertical()
		{
		}

		public static void Label(string text)
		{
		}

		public static void Space(float pixels)
		{
		}
	}
}
