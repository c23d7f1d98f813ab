// Stands in for Unity's GameObject: components, activation, hierarchy search and messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver,
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool live;
		internal bool dying;
		internal bool keep;
		internal bool activeSelfValue = true;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		// A GameObject that is not live is a template (Resources): not found, never woken.
		internal GameObject(string name, bool live)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			if (live)
			{
				this.live = true;
				Engine.objects.Add(this);
			}
		}

		public Transform transform { get; }

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public bool activeSelf
		{
			get { return activeSelfValue; }
		}

		public bool activeInHierarchy
		{
			get { return activeSelfValue && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (activeSelfValue != value)
			{
				activeSelfValue = value;
				Engine.SyncTree(this);
			}
		}

		// Active live objects; "A/B/C" matches A by name and follows B/C as children.
		public static GameObject Find(string name)
		{
			string[] parts = name.Split('/', 2);
			foreach (GameObject go in Engine.objects)
			{
				if (go.dying || go.name != parts[0] || !go.activeInHierarchy)
				{
					continue;
				}
				GameObject found = parts.Length == 1 ? go : go.transform.Find(parts[1])?.gameObject;
				if (found != null && found.activeInHierarchy)
				{
					return found;
				}
			}
			return null;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			Engine.Sync(c);
			return c;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(type.IsInstanceOfType);
		}

		public T[] GetComponents<T>()
		{
			return components.OfType<T>().ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			Collect(this, includeInactive, found);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			found.AddRange(go.components.OfType<T>());
			foreach (Transform child in go.transform.children)
			{
				Collect(child.gameObject, includeInactive, found);
			}
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value)
		{
			// This overload defaults to DontRequireReceiver, so a missing receiver stays silent.
			// Unity's default for it is RequireReceiver, which logs an error.
			SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Deliver(components.ToArray(), methodName, value, options);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			Deliver(GetComponentsInChildren<Component>(true), methodName, value, options);
		}

		static void Deliver(Component[] receivers, string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in receivers)
			{
				received |= Engine.Call(c, methodName, value, out _);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}
	}
}
