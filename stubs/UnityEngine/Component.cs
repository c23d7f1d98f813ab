// Stands in for Unity's Component, Behaviour and MonoBehaviour (coroutines, InvokeRepeating), Coroutine and WaitForSeconds.
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		// Engine state: woken (Awake called), on (OnEnable called), Start called, being destroyed.
		internal bool awoken;
		internal bool on;
		internal bool started;
		internal bool dying;

		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public Collider collider
		{
			get { return gameObject.collider; }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return gameObject.GetComponents<T>();
		}
	}

	public class Behaviour : Component
	{
		bool enabledValue = true;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue != value)
				{
					enabledValue = value;
					Engine.Sync(this);
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		// Runs the routine up to its first yield now; the engine resumes it after Update each frame.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			// Unity refuses to start a coroutine on an inactive GameObject and logs an error. This
			// stub starts and steps the coroutine whatever the object's state.
			Coroutine co = new Coroutine { owner = this, routine = routine };
			Engine.coroutines.Add(co);
			Engine.Step(co);
			return co;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			Engine.Call(this, methodName, value, out object routine);
			return StartCoroutine((IEnumerator)routine);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, next = Engine.time + time, rate = repeatRate });
		}

		public void CancelInvoke()
		{
			Engine.invokes.RemoveAll(i => i.owner == this);
		}
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal double resumeAt;
		internal int frame;
		internal bool done;
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}
}
