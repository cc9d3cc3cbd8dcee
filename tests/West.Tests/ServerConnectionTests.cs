using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BaseModel;
using UnityEngine;
using WestModel;
using WestServer;
using Xunit;

/// <summary>
/// The game online against the game server stand-in, started here on a free loopback port. Players
/// take turns, each a new game in a data folder of its own.
/// </summary>
[Collection("Engine")]
public class ServerConnectionTests : IDisposable
{
	private readonly string dataPath;
	private readonly GameServer server;
	private readonly string hostPort;
	private readonly string configuredHostPort;

	public ServerConnectionTests()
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
	/// Runs frames until the condition holds or the time is up.
	/// </summary>
	private static bool RunUntil(Func<bool> condition, int millis = 15000)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition() && watch.ElapsedMilliseconds < millis)
		{
			FrameLoop.Step();
			Thread.Sleep(10);
		}
		return condition();
	}

	/// <summary>
	/// A player starting the game for the first time, online: a new data folder, a new user id
	/// from the server and a new player whose id it is.
	/// </summary>
	private GameManager StartGame(string name)
	{
		FrameLoop.Reset();
		Environment.SetEnvironmentVariable("WEST_DATA_PATH", Path.Combine(dataPath, name));
		DrillPlayerPrefs.DeleteKey("SignalRUserId");
		BuildConfiguration.Active.ServerHostPort = hostPort;
		new GameObject("Loading").AddComponent<Loading>().doorsCamera = new GameObject("DoorsCamera").AddComponent<Camera>();
		new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
		GameManager gm = new GameObject("GameManager").AddComponent<GameManager>();
		Assert.True(RunUntil(() => gm.playerModel != null && SignalRClient.instance.userId != null && gm.playerModel.HashedId == SignalRClient.instance.userId), name + " did not log in");
		gm.playerModel.Level = 12;
		typeof(PlayerModel).GetProperty("Name").SetValue(gm.playerModel, name);
		return gm;
	}

	private static string Request(SignalRClient client, string method, string arg1, string arg2)
	{
		string answer = null;
		bool answered = false;
		client.RequestCommand(method, arg1, arg2, delegate(string result)
		{
			answered = true;
			answer = result;
		});
		Assert.True(RunUntil(() => answered), method + " got no answer");
		Assert.Null(client.lastError);
		return answer;
	}

	[Fact]
	public void ConnectsAndReconnectsAfterTheServerDropsTheSocket()
	{
		List<string> statuses = new List<string>();
		StartGame("Wyatt");
		SignalRClient client = SignalRClient.instance;
		client.OnStatus += statuses.Add;
		Assert.False(string.IsNullOrEmpty(client.userId));

		server.DropConnections();
		Assert.True(RunUntil(() => statuses.Contains("reconnecting")));
		Assert.True(client.ShouldShowIndicator);
		Assert.True(RunUntil(() => client.Connected && server.Reconnects == 1));
		Assert.Equal("connected", statuses[statuses.Count - 1]);
		Assert.False(client.ShouldShowIndicator);
	}

	[Fact]
	public void APosseCreatedByOnePlayerIsFoundAndJoinedByAnother()
	{
		GameManager leader = StartGame("Wyatt");
		string leaderId = leader.playerModel.HashedId;
		Assert.True(leader.GroupManager.SocialEnabled);
		PosseModel posse = new PosseModel();
		posse.PosseName = "Rangers";
		posse.Description = "We ride at dawn";
		posse.JoinType = PosseJoinType.Open;
		posse.MinLevelRequired = 10;
		Assert.True(leader.GroupManager.CreatePosse(posse));
		Assert.True(RunUntil(() => leader.playerModel.GetPosseModelActuallyIn() != null));
		string posseId = leader.playerModel.GetPosseId();

		GameManager joiner = StartGame("Doc");
		joiner.SearchPosses("rang");
		Assert.True(RunUntil(() => joiner.PosseSearchResult != null));
		PosseModel result = joiner.PosseSearchResult.Find(p => p.Id == posseId);
		Assert.NotNull(result);
		Assert.True(result.IsPosseLeader(leaderId));

		PlayerModel player = joiner.playerModel;
		AddMemberToPosseCommand join = new AddMemberToPosseCommand();
		join.SenderId = player.HashedId;
		join.GroupId = result.Id;
		join.JoinerId = player.HashedId;
		join.JoinerLevel = player.Level;
		join.JoinerName = player.Name;
		join.Notification = "LOC_POSSE_JOIN_NOTIFICATION";
		RequestJoinToGroupCommand request = new RequestJoinToGroupCommand();
		request.Command = join;
		Assert.Equal(DrillModelResult.OK, ((DrillModelCommandRespond)joiner.modelManager.ExecuteCommand(request)).GetModelResult());
		Assert.True(RunUntil(() => player.GetPosseModelActuallyIn() != null));
		Assert.Equal(posseId, player.GetPosseId());
		Assert.True(player.GetPosseModelActuallyIn().IsPosseMember(leaderId));

		PosseModel onServer = GameManager.MessageSerializer.DeserializeObject<PosseModel>(Request(SignalRClient.instance, "GetGroupModel", posseId, null));
		Assert.True(onServer.IsPosseMember(player.HashedId));
		string groups = null;
		joiner.GetUserPosses(player.HashedId, delegate(string json) { groups = json; });
		Assert.True(RunUntil(() => groups != null));
		Assert.Equal(new[] { posseId }, GameManager.MessageSerializer.DeserializeObject<string[]>(groups));
	}

	[Fact]
	public void PossePointsReachTheLeaderboardInOrder()
	{
		GameManager gm = StartGame("Wyatt");
		string[] names = { "Rangers", "Outlaws", "Deputies" };
		int[] points = { 120, 340, 75 };
		for (int i = 0; i < names.Length; i++)
		{
			PosseLeaderboardEntry details = new PosseLeaderboardEntry();
			details.Name = names[i];
			LeaderboardEntry entry = new LeaderboardEntry();
			entry.Id = "posse-" + i;
			entry.Score = points[i];
			entry.Details = GameManager.MessageSerializer.SerializeObject(details);
			gm.modelManager.ServerService.SaveLeaderboardEntry("posse-event-roundup", entry);
		}

		List<LeaderboardEntry> board = GameManager.MessageSerializer.DeserializeObject<List<LeaderboardEntry>>(Request(SignalRClient.instance, "GetLeaderboard", "posse-event-roundup", "2"));
		Assert.Equal(2, board.Count);
		Assert.Equal(340, board[0].Score);
		Assert.Equal("Outlaws", GameManager.MessageSerializer.DeserializeObject<PosseLeaderboardEntry>(board[0].Details).Name);
		Assert.Equal(120, board[1].Score);
	}

	private static LockRespond LockPlayer(GameManager gm, string hashedId)
	{
		LockRespond respond = null;
		gm.LockPlayer(hashedId, delegate(LockRespond r) { respond = r; });
		Assert.True(gm.LockingPlayer);
		Assert.True(RunUntil(() => respond != null));
		gm.ReleaseLock();
		return respond;
	}

	[Fact]
	public void LockingAnOpponentAlreadyLockedIsRefused()
	{
		string defenderId = StartGame("Wyatt").playerModel.HashedId;
		Assert.True(RunUntil(() => Request(SignalRClient.instance, "LoadPlayer", defenderId, null) != null));

		Assert.Equal(LockRespond.LockStatus.Locked, LockPlayer(StartGame("Doc"), defenderId).Status);
		Assert.Equal(LockRespond.LockStatus.AlreadyLocked, LockPlayer(StartGame("Ike"), defenderId).Status);
	}

	[Fact]
	public void ASavedReplayLoadsBack()
	{
		GameManager gm = StartGame("Wyatt");
		ReplayData replay = new ReplayData();
		replay.ReplayGuid = Guid.NewGuid().ToString();
		replay.RaidStartTickTime = 1000;
		replay.RaidEndTickTime = 61000;
		gm.modelManager.ServerService.SaveReplay(replay.ReplayGuid, GameManager.MessageSerializer.SerializeObject(replay));

		ReplayData loaded = GameManager.MessageSerializer.DeserializeObject<ReplayData>(Request(SignalRClient.instance, "LoadReplay", replay.ReplayGuid, null));
		Assert.Equal(replay.ReplayGuid, loaded.ReplayGuid);
		Assert.Equal(61000, loaded.RaidEndTickTime);
	}
}
