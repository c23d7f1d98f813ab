// Stands in for the push-message plug-in: there is no push service here, so nothing is registered and nothing is pending.
using UnityEngine;

public class GCMManager
{
	public static GCMManager Instance = new GCMManager();

	public void RegisterGCM()
	{
		Debug.Log("Push messages: no push service here, nothing registered");
	}

	public void ShowNextNotification()
	{
	}
}
