// Stands in for Unity's Transform: the hierarchy (parent, children by index and path) and local/world placement.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal List<Transform> children = new List<Transform>();
		Transform parentValue;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		// Setting it keeps the local values (the world placement may change); null makes a root.
		public Transform parent
		{
			get { return parentValue; }
			set
			{
				Attach(value);
				Engine.SyncTree(gameObject);
			}
		}

		internal void Attach(Transform newParent)
		{
			parentValue?.children.Remove(this);
			parentValue = newParent;
			newParent?.children.Add(this);
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public int GetChildCount()
		{
			return children.Count;
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		// A path of child names ("Foreground/Label"); inactive children count.
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.Find(c => c.gameObject.name == part);
				if (t is null)
				{
					return null;
				}
			}
			return t;
		}

		public Transform FindChild(string path)
		{
			return Find(path);
		}

		// By index, as Unity's: destroying children while enumerating skips some.
		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < children.Count; i++)
			{
				yield return children[i];
			}
		}

		public Quaternion rotation
		{
			get { return parentValue is null ? localRotation : parentValue.rotation * localRotation; }
		}

		public Vector3 position
		{
			get { return parentValue is null ? localPosition : parentValue.position + parentValue.rotation * Vector3.Scale(parentValue.Scale, localPosition); }
		}

		Vector3 Scale
		{
			get { return parentValue is null ? localScale : Vector3.Scale(parentValue.Scale, localScale); }
		}
	}
}
