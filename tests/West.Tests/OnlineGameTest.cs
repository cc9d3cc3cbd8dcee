using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BaseModel;
using UnityEngine;
using WestModel;
using WestServer;
using Xunit;
using static Scene;

/// <summary>
/// The game online against the game server stand-in, started here on a free loopback port. Players
/// take turns, each a new game in a data folder of its own.
/// </summary>
[Collection("Engine")]
public abstract class OnlineGameTest : IDisposable
{
	private readonly string dataPath;
	protected readonly GameServer server;
	private readonly string hostPort;
	private readonly string configuredHostPort;

	protected OnlineGameTest()
	{
		FrameLoop.Reset();
		dataPath = Path.Combine(Path.GetTempPath(), "WestTests", Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("WEST_DATA_PATH", dataPath);
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		server = new GameServer(port);
		server.Start();
		hostPort = "127.0.0.1:" + port;
		configuredHostPort = BuildConfiguration.Active.ServerHostPort;
	}

	public void Dispose()
	{
		FrameLoop.Reset();
		server.Stop();
		BuildConfiguration.Active.ServerHostPort = configuredHostPort;
		Environment.SetEnvironmentVariable("WEST_DATA_PATH", null);
		if (Directory.Exists(dataPath))
			Directory.Delete(dataPath, true);
	}

	/// <summary>
	/// A player starting the game for the first time, online: a new data folder, a new user id
	/// from the server and a new player whose id it is.
	/// </summary>
	protected GameManager StartGame(string name)
	{
		FrameLoop.Reset();
		Environment.SetEnvironmentVariable("WEST_DATA_PATH", Path.Combine(dataPath, name));
		DrillPlayerPrefs.DeleteKey("SignalRUserId");
		BuildConfiguration.Active.ServerHostPort = hostPort;
		GameManager gm = CreateStartupScene();
		Assert.True(RunUntil(() => gm.playerModel != null && SignalRClient.instance.userId != null && gm.playerModel.HashedId == SignalRClient.instance.userId), name + " did not log in");
		gm.playerModel.Level = 12;
		SetProperty(gm.playerModel, typeof(PlayerModel), "Name", name);
		return gm;
	}

	/// <summary>
	/// Saves the player here and on the server, as when leaving the game.
	/// </summary>
	protected static void SaveGame(GameManager gm)
	{
		gm.gameObject.SendMessage("OnApplicationQuit");
		// Answered after the save on the same connection.
		Request(SignalRClient.instance, "GetUserPosses", gm.playerModel.HashedId, null);
	}

	/// <summary>
	/// A player coming back to the game with the user id of its first start, after the current
	/// one has quit.
	/// </summary>
	protected GameManager Resume(GameManager current, string name, string userId)
	{
		SaveGame(current);
		FrameLoop.Reset();
		Environment.SetEnvironmentVariable("WEST_DATA_PATH", Path.Combine(dataPath, name));
		DrillPlayerPrefs.SetString("SignalRUserId", userId);
		GameManager gm = CreateStartupScene();
		Assert.True(RunUntil(() => gm.playerModel != null && SignalRClient.instance.Connected && gm.playerModel.HashedId == userId
			&& (string.IsNullOrEmpty(gm.playerModel.GetPosseId()) || gm.playerModel.GetPosseModelMaybeIn() != null)), name + " did not come back");
		return gm;
	}

	protected static string Request(SignalRClient client, string method, string arg1, string arg2)
	{
		string answer = client.RequestCommandAndWait(method, arg1, arg2, 15000);
		Assert.Null(client.lastError);
		return answer;
	}
}
