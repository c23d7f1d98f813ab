// Stands in for the analytics plug-in: there is no analytics service here, so screens and events are only logged.
using UnityEngine;

public class GoogleAnalytics
{
	public static GoogleAnalytics instance = new GoogleAnalytics();

	// Callers test the instance like a Unity object: `if (GoogleAnalytics.instance)`.
	public static implicit operator bool(GoogleAnalytics analytics) => (object)analytics != null;

	public void LogScreen(string screen)
	{
		Debug.Log("Analytics screen: " + screen);
	}

	public void LogEvent(string category, long action, long value, string label)
	{
		Debug.Log("Analytics event: " + category + " " + action + " " + value + " " + label);
	}
}
