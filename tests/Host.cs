using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using GameServer;
using Prime31;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Does the host's part for a test: a clean engine and PlayerPrefs, a fresh game-server stand-in
/// on 127.0.0.1, scenes built from the prefab text format, frames, clicks and typing.
/// </summary>
public class Host : IDisposable
{
	public readonly StandInServer server;
	public readonly StringWriter errors = new StringWriter();
	readonly TextWriter stderr = Console.Error;

	/// <summary>editSeed, where given, changes the seed data that this test's server starts from.</summary>
	public Host(Action<JsonObject> editSeed = null)
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), "playerprefs-tests-" + Environment.ProcessId + ".txt"));
		Engine.Reset();
		PlayerPrefs.DeleteAll();
		FacebookCombo.logout();
		User.clear();
		Utils.ClearTournamentUsersCache();
		Utils.activeTournaments = 0;
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string seed = Path.Combine(AppContext.BaseDirectory, "seed.json");
		if (editSeed != null)
		{
			JsonObject data = JsonNode.Parse(File.ReadAllText(seed)).AsObject();
			editSeed(data);
			seed = Path.Combine(Path.GetTempPath(), "seed-tests-" + Environment.ProcessId + ".json");
			File.WriteAllText(seed, data.ToJsonString());
		}
		server = new StandInServer(seed);
		server.Start(port);
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + port + "/");
		Console.SetError(errors);
	}

	public void Dispose()
	{
		Console.SetError(stderr);
		Engine.Reset();
		server.Stop();
	}

	/// <summary>Builds a scene (or a part of one) from the prefab text format.</summary>
	public GameObject Scene(string text)
	{
		return (GameObject)UnityEngine.Object.Instantiate(Resources.Parse(text.Replace("\t", "  ")));
	}

	public void Run()
	{
		Engine.RunUntilIdle();
	}

	public void Send(string path, string method, object arg = null)
	{
		GameObject target = GameObject.Find(path);
		Assert.True(target != null, "no object " + path);
		if (arg == null)
		{
			target.SendMessage(method, SendMessageOptions.RequireReceiver);
		}
		else
		{
			target.SendMessage(method, arg, SendMessageOptions.RequireReceiver);
		}
		Run();
	}

	public void Type(string path, string text)
	{
		GameObject.Find(path).GetComponent<UIInput>().text = text;
	}

	public string Label(string path)
	{
		GameObject label = GameObject.Find(path);
		Assert.True(label != null, "no label " + path);
		return label.GetComponent<UILabel>().text;
	}

	public bool Exists(string path)
	{
		return GameObject.Find(path) != null;
	}

	/// <summary>Logs in as a seeded player the way MenuLogin does: Server.Login, then User.update.</summary>
	public void LogIn(string email, string password)
	{
		User.setEmail(email);
		User.setPassword(password);
		Action<string> success = result => User.update(result);
		Server.loginSuccessEvent += success;
		Server.Login();
		Run();
		Server.loginSuccessEvent -= success;
		Assert.False(string.IsNullOrEmpty(User.getAuthenticationToken()), "login failed: " + errors);
	}

	/// <summary>The text of the open PopUpYesNo's description, or null.</summary>
	public string PopUpText()
	{
		GameObject popUp = GameObject.Find("PopUpYesNo");
		return popUp == null ? null : popUp.GetComponent<PopUpYesNo>().descriptionLabel.text;
	}
}
