using UnityEngine;

/// <summary>
/// A tutorial overlay. Closing it hides it and tells the listener TutorialSeen(token).
/// </summary>
public class TutorialScreen : MonoBehaviour
{
	private GameObject listener;
	private string token;

	public void Init(GameObject listener, string token)
	{
		this.listener = listener;
		this.token = token;
	}

	public void OnClose()
	{
		NGUITools.SetActive(gameObject, false);
		if (listener != null)
		{
			listener.SendMessage("TutorialSeen", token);
		}
	}
}
