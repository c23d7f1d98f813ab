// Replaces NGUI's Localization: Get(key) gives the key's text in the loaded language, else the key
// itself. No language file ships, so texts stays empty unless a host fills it.
using System.Collections.Generic;

public class Localization
{
	static Localization mInstance;

	public Dictionary<string, string> texts = new Dictionary<string, string>();

	public static Localization instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new Localization();
			}
			return mInstance;
		}
	}

	public string Get(string key)
	{
		string text;
		return texts.TryGetValue(key, out text) ? text : key;
	}
}
