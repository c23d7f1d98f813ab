using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Top of the home scene: the countdown to the end of the championship and the promotion the
/// server sent.
/// </summary>
public class HomeTop : MonoBehaviour
{
	public UILabel countdownLabel;
	public UILabel promotionLabel;

	private float remainingSeconds = 0f;

	public void SetRemainingSeconds(long seconds)
	{
		remainingSeconds = seconds;
		ShowRemaining();
	}

	public float GetRemainingSeconds()
	{
		return remainingSeconds;
	}

	/// <summary>
	/// Shows the description of the promotion (description, prize, bannerURL, webURL).
	/// </summary>
	public void SetPromotion(IDictionary promotion)
	{
		Utils.promotion = promotion;
		promotionLabel.text = (string)promotion["description"];
	}

	void Update()
	{
		if (remainingSeconds > 0f)
		{
			remainingSeconds = Mathf.Max(0f, remainingSeconds - Time.deltaTime);
			ShowRemaining();
		}
	}

	void ShowRemaining()
	{
		TimeSpan left = TimeSpan.FromSeconds((int)remainingSeconds);
		countdownLabel.text = string.Format("{0}d {1:00}:{2:00}:{3:00}", left.Days, left.Hours, left.Minutes, left.Seconds);
	}
}
