// Replaces NGUI's tweens: UITweener, TweenRotation and TweenPosition move their transform's value
// from its start to the end over duration, in Update by Time.deltaTime, then turn themselves off.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
	}

	public Method method = Method.Linear;
	public float duration = 1f;
	float mFactor;

	protected void Update()
	{
		mFactor = duration > 0f ? Mathf.Min(1f, mFactor + Time.deltaTime / duration) : 1f;
		Sample(mFactor);
		if (mFactor >= 1f)
		{
			enabled = false;
		}
	}

	protected void Sample(float f)
	{
		if (method == Method.EaseIn)
		{
			f = f * f;
		}
		else if (method == Method.EaseOut)
		{
			f = 1f - (1f - f) * (1f - f);
		}
		else if (method == Method.EaseInOut)
		{
			f = f * f * (3f - 2f * f);
		}
		OnUpdate(f);
	}

	protected abstract void OnUpdate(float factor);

	// Adds or reuses the tween on go and starts it over; Play then sets it at once for duration 0.
	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null)
		{
			comp = go.AddComponent<T>();
		}
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.enabled = true;
		return comp;
	}

	protected void Play()
	{
		if (duration <= 0f)
		{
			Sample(1f);
			enabled = false;
		}
	}
}

public class TweenRotation : UITweener
{
	public Quaternion from;
	public Quaternion to;

	protected override void OnUpdate(float factor)
	{
		transform.localRotation = factor >= 1f ? to : Quaternion.Slerp(from, to, factor);
	}

	public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = Begin<TweenRotation>(go, duration);
		comp.from = go.transform.localRotation;
		comp.to = rot;
		comp.Play();
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor)
	{
		transform.localPosition = from * (1f - factor) + to * factor;
	}

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.from = go.transform.localPosition;
		comp.to = pos;
		comp.Play();
		return comp;
	}
}
