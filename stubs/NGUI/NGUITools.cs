// Replaces NGUI's NGUITools: adding a prefab copy as a child, activating, destroying, finding a
// component up the parents and random ints.
using UnityEngine;

public static class NGUITools
{
	// A live copy of prefab under parent (the root when null), at its parent's origin, unscaled.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		Transform t = go.transform;
		t.parent = parent != null ? parent.transform : null;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		return go;
	}

	public static void SetActive(GameObject go, bool state)
	{
		go.SetActive(state);
	}

	public static void DestroyImmediate(Object obj)
	{
		if (obj != null)
		{
			Object.DestroyImmediate(obj);
		}
	}

	// The first T on go or one of its parents, or null.
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null)
			{
				return comp;
			}
		}
		return null;
	}

	// min to max, both included.
	public static int RandomRange(int min, int max)
	{
		return Random.Range(min, max + 1);
	}
}
