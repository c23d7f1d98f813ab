using UnityEngine;

/// <summary>
/// Tells the player about the 100 coins earned; OK tells the listener onYes(token) and closes.
/// </summary>
public class PopUp100coins : MonoBehaviour
{
	private GameObject listener;
	private string token;

	public void init(GameObject listener, string token)
	{
		this.listener = listener;
		this.token = token;
	}

	public void OnOk()
	{
		if (listener != null)
		{
			listener.SendMessage("onYes", token);
		}
		DestroyImmediate(gameObject);
	}
}
