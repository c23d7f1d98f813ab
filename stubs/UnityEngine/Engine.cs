// Stands in for Unity's player loop: the frame loop a host drives, component lifecycle, messages by name, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Engine
	{
		public static float frameTime = 0.05f;

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Component> pendingStart = new List<Component>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Invocation> invokes = new List<Invocation>();
		internal static List<WWW> web = new List<WWW>();
		internal static string pendingLevel;
		internal static double time;
		internal static double levelTime;
		internal static int frame;
		internal static HashSet<KeyCode> keysNext = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();

		internal class Invocation
		{
			internal MonoBehaviour owner;
			internal string method;
			internal double next;
			internal float rate;
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Frame();
			}
		}

		// Runs at least one frame, then until idle: no WWW in flight, no coroutine, no pending Start
		// or level load.
		public static int RunUntilIdle(int maxFrames = 2000)
		{
			int count = 0;
			do
			{
				Frame();
				count++;
			}
			while (count < maxFrames && Busy());
			return count;
		}

		static bool Busy()
		{
			return web.Any(w => !w.isDone) || coroutines.Count > 0 || pendingLevel != null || pendingStart.Any(c => c.on);
		}

		public static void PressKey(KeyCode key)
		{
			keysNext.Add(key);
		}

		public static void Pause(bool paused)
		{
			foreach (GameObject go in objects.ToArray())
			{
				foreach (Component c in go.components.ToArray())
				{
					Call(c, "OnApplicationPause", paused, out _);
				}
			}
		}

		public static void Reset()
		{
			foreach (GameObject go in objects.Where(o => o.transform.parent is null).ToArray())
			{
				Kill(go);
			}
			objects.Clear();
			pendingStart.Clear();
			coroutines.Clear();
			invokes.Clear();
			web.Clear();
			pendingLevel = null;
			time = 0;
			levelTime = 0;
			frame = 0;
			keysNext.Clear();
			keysDown.Clear();
			Application.loadedLevelName = "";
			Application.quitRequested = false;
			Application.openedURLs.Clear();
			Application.externalCalls.Clear();
		}

		// Pending Starts, Update, InvokeRepeating and coroutines, LateUpdate, level load.
		static void Frame()
		{
			// HTTP costs no simulated time: wait (real time) for requests in flight.
			Task[] tasks = web.Where(w => !w.isDone).Select(w => w.task).ToArray();
			Task.WaitAll(tasks, TimeSpan.FromSeconds(10));
			web.RemoveAll(w => w.isDone);
			// Each frame advances the clock by exactly frameTime, so Time.deltaTime never varies.
			// Unity measures the real length of each frame instead.
			time += frameTime;
			levelTime += frameTime;
			frame++;
			keysDown = keysNext;
			keysNext = new HashSet<KeyCode>();
			Component next;
			while ((next = pendingStart.Find(c => c.on)) != null)
			{
				pendingStart.Remove(next);
				next.started = true;
				Call(next, "Start", null, out object routine);
				if (routine is IEnumerator e)
				{
					((MonoBehaviour)next).StartCoroutine(e);
				}
			}
			Each("Update");
			foreach (Invocation i in invokes.ToArray())
			{
				if (invokes.Contains(i) && time + 1e-6 >= i.next && i.owner.gameObject.activeInHierarchy)
				{
					i.next += i.rate;
					Call(i.owner, i.method, null, out _);
				}
			}
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (!co.done && co.frame < frame && Ready(co.wait, co.resumeAt))
				{
					Step(co);
				}
			}
			Each("LateUpdate");
			if (pendingLevel != null)
			{
				foreach (GameObject go in objects.Where(o => o.transform.parent is null && !o.keep).ToArray())
				{
					Kill(go);
				}
				// No objects of the named level are created: loading only destroys the roots that
				// are not kept and records the name. Unity builds the scene's contents.
				Application.loadedLevelName = pendingLevel;
				pendingLevel = null;
				levelTime = 0;
			}
			keysDown.Clear();
		}

		static void Each(string method)
		{
			foreach (GameObject go in objects.ToArray())
			{
				foreach (Component c in go.components.ToArray())
				{
					if (c.on && c.started)
					{
						Call(c, method, null, out _);
					}
				}
			}
		}

		static bool Ready(object wait, double resumeAt)
		{
			if (wait is WaitForSeconds)
			{
				return time + 1e-6 >= resumeAt;
			}
			if (wait is WWW www)
			{
				return www.isDone;
			}
			// Anything else yielded, null included, resumes on the next frame after Update.
			// Unity's special waits, such as end of frame or fixed update, get no timing of their
			// own here.
			return !(wait is Coroutine c) || c.done;
		}

		// Runs a coroutine to its next yield and records what it waits for.
		internal static void Step(Coroutine co)
		{
			bool more;
			try
			{
				more = co.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				more = false;
			}
			if (co.done)
			{
				return;
			}
			if (!more)
			{
				co.done = true;
				coroutines.Remove(co);
				return;
			}
			object wait = co.routine.Current;
			co.frame = frame;
			co.wait = wait is IEnumerator nested ? co.owner.StartCoroutine(nested) : wait;
			// Waits count simulated time only. With frameTime 0.05, WaitForSeconds(1) resumes on
			// the 20th frame after this one, however long those frames really take.
			co.resumeAt = time + (wait is WaitForSeconds w ? w.seconds : 0f);
		}

		static void StopCoroutines(Component owner)
		{
			foreach (Coroutine co in coroutines.FindAll(co => co.owner == owner))
			{
				co.done = true;
				coroutines.Remove(co);
			}
		}

		// Brings a component's state in line with its object: Awake when it first becomes active,
		// OnEnable/OnDisable when it turns on or off; coroutines stop when its object is not active.
		internal static void Sync(Component c)
		{
			GameObject go = c.gameObject;
			if (!go.live)
			{
				return;
			}
			if (!c.awoken && !go.dying && !c.dying && go.activeInHierarchy)
			{
				c.awoken = true;
				Call(c, "Awake", null, out _);
			}
			bool active = !go.dying && !c.dying && go.activeInHierarchy;
			bool on = active && (!(c is Behaviour b) || b.enabled);
			if (on && !c.on)
			{
				c.on = true;
				if (!c.started && !pendingStart.Contains(c))
				{
					pendingStart.Add(c);
				}
				Call(c, "OnEnable", null, out _);
			}
			else if (!on && c.on)
			{
				c.on = false;
				Call(c, "OnDisable", null, out _);
			}
			if (!active)
			{
				StopCoroutines(c);
			}
		}

		internal static void SyncTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				Sync(c);
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				SyncTree(child.gameObject);
			}
		}

		// DestroyImmediate of a GameObject: OnDisable, then OnDestroy, on the whole hierarchy.
		internal static void Kill(GameObject go)
		{
			if (go.dying)
			{
				return;
			}
			List<Component> all = go.GetComponentsInChildren<Component>(true).ToList();
			List<GameObject> tree = all.OfType<Transform>().Select(t => t.gameObject).ToList();
			foreach (GameObject g in tree)
			{
				g.dying = true;
			}
			foreach (Component c in all)
			{
				Sync(c);
			}
			foreach (Component c in all)
			{
				KillComponent(c);
			}
			go.transform.Attach(null);
			foreach (GameObject g in tree)
			{
				g.destroyed = true;
				objects.Remove(g);
			}
		}

		internal static void KillComponent(Component c)
		{
			if (c.dying)
			{
				return;
			}
			c.dying = true;
			Sync(c);
			if (c.awoken)
			{
				Call(c, "OnDestroy", null, out _);
			}
			c.destroyed = true;
			c.gameObject.components.Remove(c);
			pendingStart.Remove(c);
			invokes.RemoveAll(i => i.owner == c);
		}

		// Calls a method by name (public or not, with no parameter or one) like Unity's messages;
		// exceptions are logged as Unity does. Returns whether the component had the method.
		internal static bool Call(Component c, string name, object arg, out object result)
		{
			result = null;
			if (c.destroyed)
			{
				return false;
			}
			MethodInfo m = FindMethod(c.GetType(), name, arg != null);
			if (m == null)
			{
				return false;
			}
			try
			{
				result = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (Exception e)
			{
				Debug.LogError(e is TargetInvocationException ? e.InnerException : e);
			}
			return true;
		}

		static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			if (!methods.TryGetValue((type, name, withArg), out MethodInfo found))
			{
				for (Type t = type; t != null && found == null; t = t.BaseType)
				{
					MethodInfo[] candidates = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
						.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition).ToArray();
					found = candidates.FirstOrDefault(m => m.GetParameters().Length == (withArg ? 1 : 0)) ?? candidates.FirstOrDefault();
				}
				methods[(type, name, withArg)] = found;
			}
			return found;
		}
	}
}
