// Replaces NGUI's UITable: on the LateUpdate after repositionNow, stacks its active children in one
// column in child order, each as tall as its tallest widget (a widget's size is its localScale, as
// in NGUI), then calls onReposition.
using UnityEngine;

public class UITable : MonoBehaviour
{
	public delegate void OnReposition();

	public OnReposition onReposition;
	public bool repositionNow = false;

	void LateUpdate()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public void Reposition()
	{
		float y = 0f;
		foreach (Transform t in UIGrid.ActiveChildren(transform))
		{
			t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z);
			y -= Height(t);
		}
		if (onReposition != null)
		{
			onReposition();
		}
	}

	static float Height(Transform t)
	{
		float h = t.GetComponent<UIWidget>() != null ? t.localScale.y : 0f;
		for (int i = 0; i < t.childCount; i++)
		{
			h = Mathf.Max(h, Height(t.GetChild(i)));
		}
		return h;
	}
}
