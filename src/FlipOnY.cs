using UnityEngine;
using System.Collections;

/// <summary>
/// Turns its object half a turn about Y, and back the next time. A click flips it and tells the
/// listener OnFlip(this object).
/// </summary>
public class FlipOnY : MonoBehaviour
{
	public GameObject listener;

	private bool flipped = false;

	public void FlipNow(float duration, float delay)
	{
		flipped = !flipped;
		if (delay > 0f)
		{
			StartCoroutine(FlipDelayed(duration, delay));
		}
		else
		{
			Turn(duration);
		}
	}

	IEnumerator FlipDelayed(float duration, float delay)
	{
		yield return new WaitForSeconds(delay);
		Turn(duration);
	}

	void Turn(float duration)
	{
		TweenRotation.Begin(gameObject, duration, Quaternion.Euler(0f, flipped ? 180f : 0f, 0f));
	}

	public void OnClick()
	{
		FlipNow(0.2f, 0f);
		if (listener != null)
		{
			listener.SendMessage("OnFlip", gameObject);
		}
	}
}
