// Replaces NGUI's UIDraggablePanel and SpringPanel. There is no pointer or clipping here: the panel
// is scrolled by moving its transform, and a reset puts it back where it started.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
	public delegate void OnDragFinished();

	public OnDragFinished onDragFinished;
	// Resets the position again on the next LateUpdate.
	public bool repositionClipping = false;
	Vector3 mStart;

	void Awake()
	{
		mStart = transform.localPosition;
	}

	void LateUpdate()
	{
		if (repositionClipping)
		{
			repositionClipping = false;
			ResetPosition();
		}
	}

	public void ResetPosition()
	{
		transform.localPosition = mStart;
	}

	// Scrolls so that child index of the first UIGrid under the panel sits at the panel's start.
	public void ScrollToCenterOnChild(int index)
	{
		Transform child = FindGrid(transform).GetChild(index);
		Vector3 offset = Vector3.zero;
		for (Transform t = child; t != transform; t = t.parent)
		{
			offset += t.localPosition;
		}
		transform.localPosition = mStart - offset;
	}

	static Transform FindGrid(Transform t)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			Transform c = t.GetChild(i);
			Transform found = c.GetComponent<UIGrid>() != null ? c : FindGrid(c);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}
}

// Eases its object's position towards target each Update, then turns itself off.
public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	void Update()
	{
		Vector3 pos = Vector3.Lerp(transform.localPosition, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
		if ((target - pos).sqrMagnitude < 0.0001f)
		{
			pos = target;
			enabled = false;
		}
		transform.localPosition = pos;
	}
}
