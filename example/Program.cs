// The host's part that Unity plays for the game: builds the first scene, MenuLogin, runs the
// engine stand-in's frames and takes typed commands. The game server is found by the same
// setting as Server (GAME_SERVER_URL, default http://127.0.0.1:5050/).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Program
{
	static readonly Dictionary<UILabel, string> shown = new Dictionary<UILabel, string>();

	public static void Main()
	{
		string scene = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "MenuLogin.txt"));
		UnityEngine.Object.Instantiate(Resources.Parse(scene));
		Console.WriteLine("Commands: send PATH METHOD [ARG] | type PATH TEXT | escape | quit");
		Settle();
		string line;
		while (!Application.quitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				continue;
			}
			GameObject target = words.Length > 1 ? GameObject.Find(words[1]) : null;
			if (words[0] == "escape")
			{
				Engine.PressKey(KeyCode.Escape);
			}
			else if (target == null)
			{
				Console.WriteLine("no such object: " + (words.Length > 1 ? words[1] : "(none)"));
				continue;
			}
			else if (words[0] == "send" && words.Length == 3)
			{
				string[] call = words[2].Split(' ', 2);
				if (call.Length > 1)
				{
					target.SendMessage(call[0], call[1], SendMessageOptions.RequireReceiver);
				}
				else
				{
					target.SendMessage(call[0], SendMessageOptions.RequireReceiver);
				}
			}
			else if (words[0] == "type" && words.Length == 3 && target.GetComponent<UIInput>() != null)
			{
				target.GetComponent<UIInput>().text = words[2];
			}
			else
			{
				Console.WriteLine("unknown command: " + line);
				continue;
			}
			Settle();
		}
	}

	// Runs frames until the game is idle, then prints the label texts that appeared, the level
	// that was loaded and "quit" when the game asked to quit, which ends the example.
	static void Settle()
	{
		string level = Application.loadedLevelName;
		Engine.RunUntilIdle();
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
		{
			string before;
			if (!string.IsNullOrEmpty(label.text) && (!shown.TryGetValue(label, out before) || before != label.text))
			{
				shown[label] = label.text;
				Console.WriteLine(label.name + ": " + label.text);
			}
		}
		if (Application.loadedLevelName != level)
		{
			Console.WriteLine("level loaded: " + Application.loadedLevelName);
		}
		if (Application.quitRequested)
		{
			Console.WriteLine("quit");
		}
	}
}
