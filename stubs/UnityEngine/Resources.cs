// Stands in for Unity's Resources: loads prefab templates (and textures) from the plain text files in Resources/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		// <AppContext.BaseDirectory>/Resources/<name>.txt as a template GameObject or a Texture2D;
		// null when missing. The same object is returned each time, as Unity's assets.
		public static Object Load(string name)
		{
			if (!loaded.TryGetValue(name, out Object o))
			{
				string path = Path.Combine(AppContext.BaseDirectory, "Resources", name + ".txt");
				if (!File.Exists(path))
				{
					return null;
				}
				o = Parse(File.ReadAllText(path));
				// Only a texture takes the name it was loaded by. A template keeps the name
				// written on its first object line, while a Unity prefab asset is named after its
				// file.
				if (o is Texture2D)
				{
					o.name = name;
				}
				loaded[name] = o;
			}
			return o;
		}

		// Reads the prefab text format (see the contract) into a template: a GameObject that is not live.
		public static Object Parse(string text)
		{
			List<GameObject> levels = new List<GameObject>();
			List<Action> assignments = new List<Action>();
			foreach (string raw in text.Split('\n'))
			{
				string line = raw.TrimEnd();
				string body = line.TrimStart(' ');
				if (body.Length == 0 || body.StartsWith("#"))
				{
					continue;
				}
				int level = (line.Length - body.Length) / 2;
				List<string> words = Split(body, ' ');
				if (levels.Count == 0 && words[0] == "Texture2D")
				{
					return new Texture2D(int.Parse(words[1]), int.Parse(words[2]));
				}
				if (words[0] == "+")
				{
					Component c = levels[level - 1].AddComponent(FindType(words[1]));
					GameObject root = levels[0];
					foreach (string assignment in words.Skip(2))
					{
						string[] pair = assignment.Split('=', 2);
						assignments.Add(() => Assign(c, pair[0], pair[1], root));
					}
					continue;
				}
				GameObject go = new GameObject(words[0], false);
				go.activeSelfValue = words.Count < 2 || words[1] != "inactive";
				if (level > 0)
				{
					go.transform.Attach(levels[level - 1].transform);
				}
				levels.RemoveRange(level, levels.Count - level);
				levels.Add(go);
			}
			foreach (Action assign in assignments)
			{
				assign();
			}
			return levels[0];
		}

		// Splits at sep outside quotes and brackets; empty parts dropped.
		static List<string> Split(string s, char sep)
		{
			List<string> parts = new List<string>();
			int depth = 0;
			int start = 0;
			bool quoted = false;
			for (int i = 0; i <= s.Length; i++)
			{
				char ch = i < s.Length ? s[i] : sep;
				if (quoted)
				{
					if (ch == '\\')
					{
						i++;
					}
					else if (ch == '"')
					{
						quoted = false;
					}
				}
				else if (ch == '"')
				{
					quoted = true;
				}
				else if (ch == '[')
				{
					depth++;
				}
				else if (ch == ']')
				{
					depth--;
				}
				else if (ch == sep && depth == 0)
				{
					string part = s.Substring(start, i - start).Trim();
					if (part.Length > 0)
					{
						parts.Add(part);
					}
					start = i + 1;
				}
			}
			return parts;
		}

		static Type FindType(string name)
		{
			if (!types.TryGetValue(name, out Type type))
			{
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] all;
					try
					{
						all = assembly.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						all = e.Types.Where(t => t != null).ToArray();
					}
					type = all.FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
					if (type != null)
					{
						break;
					}
				}
				types[name] = type ?? throw new Exception("Resources: no component type " + name);
			}
			return type;
		}

		// An instance field (public or not) or a settable property, on the type or its base types.
		static void Assign(Component c, string member, string value, GameObject root)
		{
			BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (Type t = c.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(member, flags);
				if (f != null)
				{
					f.SetValue(c, Value(f.FieldType, value, root));
					return;
				}
				PropertyInfo p = t.GetProperty(member, flags);
				if (p != null && p.CanWrite)
				{
					p.SetValue(c, Value(p.PropertyType, value, root));
					return;
				}
			}
			throw new Exception("Resources: " + c.GetType().Name + " has no field " + member);
		}

		static object Value(Type type, string s, GameObject root)
		{
			if (s.StartsWith("@"))
			{
				GameObject go = s.Length == 1 ? root : root.transform.Find(s.Substring(1))?.gameObject;
				object target = go is null || type.IsAssignableFrom(typeof(GameObject)) ? go : go.GetComponent(type);
				return target ?? throw new Exception("Resources: nothing of type " + type.Name + " at " + s);
			}
			if (type == typeof(string))
			{
				return s.StartsWith("\"") ? Unquote(s) : s;
			}
			if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				List<string> items = Split(s.Substring(1, s.Length - 2), ',');
				IList list = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < items.Count; i++)
				{
					object v = Value(element, items[i], root);
					if (type.IsArray)
					{
						list[i] = v;
					}
					else
					{
						list.Add(v);
					}
				}
				return list;
			}
			if (type == typeof(Color) || type == typeof(Color32))
			{
				byte[] b = Convert.FromHexString(s.Substring(1));
				Color32 c = new Color32(b[0], b[1], b[2], b.Length > 3 ? b[3] : (byte)255);
				return type == typeof(Color) ? (object)(Color)c : c;
			}
			return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
		}

		static string Unquote(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 1; i < s.Length - 1; i++)
			{
				char ch = s[i];
				if (ch == '\\')
				{
					ch = s[++i] == 'n' ? '\n' : s[i];
				}
				sb.Append(ch);
			}
			return sb.ToString();
		}
	}
}
