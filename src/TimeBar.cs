using UnityEngine;

/// <summary>
/// Counts the seconds taken to answer while running and shows them as a bar that grows to full
/// width at timeLimit.
/// </summary>
public class TimeBar : MonoBehaviour
{
	public float fullWidth = 710f;
	public float timeLimit = 10f;

	private float currentTime = 0f;
	private bool running = false;

	/// <summary>
	/// Back to zero and stopped until resume.
	/// </summary>
	public void Reset()
	{
		currentTime = 0f;
		running = false;
		ShowTime();
	}

	public void pause()
	{
		running = false;
	}

	public void resume()
	{
		running = true;
	}

	public float getCurrentTime()
	{
		return currentTime;
	}

	void Update()
	{
		if (running)
		{
			currentTime += Time.deltaTime;
			ShowTime();
		}
	}

	void ShowTime()
	{
		Vector3 scale = transform.localScale;
		scale.x = fullWidth * Mathf.Min(currentTime / timeLimit, 1f);
		transform.localScale = scale;
	}
}
