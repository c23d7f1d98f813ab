// Stands in for Unity's UnityEngine.Object: names, destroyed-is-null comparison, DestroyImmediate, Instantiate and object search.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		public static implicit operator bool(Object o)
		{
			return o != null;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed;
			bool bNull = b is null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			if (obj is GameObject go)
			{
				Engine.Kill(go);
			}
			else if (obj is Component c)
			{
				Engine.KillComponent(c);
			}
			else
			{
				obj.destroyed = true;
			}
		}

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? ((Component)obj).gameObject;
			go.keep = true;
		}

		// Live objects only (not templates), active ones as in Unity.
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.objects)
			{
				if (go.dying || !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				found.AddRange(go.components.Where(type.IsInstanceOfType));
			}
			return found.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		// Deep-copies a GameObject hierarchy (or the one a component is on) and makes the copy live.
		// Fields that point into the copied hierarchy point at the copies, also inside arrays and
		// List<T>; other Objects stay shared. Anything else (dictionaries, delegates, ...) keeps the
		// value the fresh component got from its own initialisers.
		public static Object Instantiate(Object original)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source is null)
			{
				Object clone = (Object)original.MemberwiseClone();
				clone.destroyed = false;
				return clone;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> copied = new List<Component>();
			GameObject copy = CloneTree(source, map, copied);
			foreach (Component from in copied)
			{
				CopyFields(from, (Component)map[from], map);
			}
			MakeLive(copy);
			Engine.SyncTree(copy);
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<Component> copied)
		{
			// The copy keeps the source's name exactly, whereas Unity appends "(Clone)" to an
			// instantiated root.
			GameObject go = new GameObject(source.name, false);
			go.activeSelfValue = source.activeSelfValue;
			Transform t = go.transform;
			Transform s = source.transform;
			t.localPosition = s.localPosition;
			t.localRotation = s.localRotation;
			t.localScale = s.localScale;
			map[source] = go;
			map[s] = t;
			foreach (Component c in source.components)
			{
				if (c is Transform)
				{
					continue;
				}
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.gameObject = go;
				go.components.Add(n);
				map[c] = n;
				copied.Add(c);
			}
			foreach (Transform child in s.children)
			{
				CloneTree(child.gameObject, map, copied).transform.Attach(t);
			}
			return go;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
			{
				// Every instance field is copied, private and non-serialized ones too. Unity's
				// Instantiate copies only serialized fields.
				foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					object v = f.GetValue(from);
					if (v is Array array)
					{
						Array a = (Array)array.Clone();
						for (int i = 0; i < a.Length; i++)
						{
							a.SetValue(Remap(a.GetValue(i), map), i);
						}
						f.SetValue(to, a);
					}
					else if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
					{
						IList l = (IList)Activator.CreateInstance(v.GetType());
						foreach (object item in list)
						{
							l.Add(Remap(item, map));
						}
						f.SetValue(to, l);
					}
					else if (v == null || v is string || v is Object || v.GetType().IsValueType)
					{
						f.SetValue(to, Remap(v, map));
					}
				}
			}
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			return v is Object o && map.TryGetValue(o, out Object m) ? m : v;
		}

		static void MakeLive(GameObject go)
		{
			go.live = true;
			Engine.objects.Add(go);
			foreach (Transform child in go.transform.children)
			{
				MakeLive(child.gameObject);
			}
		}
	}
}
