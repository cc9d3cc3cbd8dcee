/*
 * Runs whole game sessions against a local game server through the SignalR client, then reads the
 * server's side back to check what it holds. Each test starts one or more games by player name
 * through the base class and uses each returned GameManager. Because connections, saves and
 * answers arrive asynchronously, every wait goes through RunUntil, which steps frames until a
 * condition holds or its time runs out. Results come back from Request as JSON text, parsed either
 * with Json.NET's JObject or with the game's MessageSerializer into model types.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BaseModel;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WestModel;
using WestServer;
using Xunit;
using static Scene;

/// <summary>
/// The connection, posses, leaderboards, locks and replays against the game server stand-in.
/// </summary>
public class ServerConnectionTests : OnlineGameTest
{
	[Fact]
	public void ConnectsAndReconnectsAfterTheServerDropsTheSocket()
	{
		// The handler is attached only after StartGame has returned, so the first connection never
		// reaches this list; it collects only the statuses from the dropped socket onward.
		List<string> statuses = new List<string>();
		StartGame("Wyatt");
		SignalRClient client = SignalRClient.instance;
		client.OnStatus += statuses.Add;
		Assert.False(string.IsNullOrEmpty(client.userId));

		// After the drop, the client must first report "reconnecting" with the indicator shown,
		// and then be connected again with exactly one reconnect counted by the server.
		server.DropConnections();
		Assert.True(RunUntil(() => statuses.Contains("reconnecting")));
		Assert.True(client.ShouldShowIndicator);
		Assert.True(RunUntil(() => client.Connected && server.Reconnects == 1));
		// The last status must be "connected", so it has to arrive after "reconnecting" and
		// nothing may follow it.
		Assert.Equal("connected", statuses[statuses.Count - 1]);
		Assert.False(client.ShouldShowIndicator);

		// A connection silent past its keep-alive is made again once, and then holds.
		GetField<WebSocketSignalRBackend>(client, "backend").KeepAliveTimeout = 1000;
		// The keep-alive timeout is set on the client's private backend. The idle connection then
		// lapses and is made again, taking the count to 2.
		Assert.True(RunUntil(() => server.Reconnects == 2));
		// The condition never holds, so this call just runs frames for 500 ms, which is long
		// enough for a repeated reconnect to show in the count.
		RunUntil(() => false, 500);
		Assert.Equal(2, server.Reconnects);
		Assert.True(client.Connected);
	}

	[Fact]
	public void ThePlayerReachesTheServerWhenTheGamePausesAndWhenItLeavesTheServer()
	{
		GameManager gm = StartGame("Wyatt");
		string id = gm.playerModel.HashedId;
		// The pause message goes straight to the GameManager's object, the way Unity would deliver
		// it. The server must already hold the player under its hashed id, with the name it
		// started with.
		gm.gameObject.SendMessage("OnApplicationPause", true);
		Assert.Equal("Wyatt", (string)JObject.Parse(Request(SignalRClient.instance, "LoadPlayer", id, null))["Name"]);

		// Name has a non-public setter, so it is changed by reflection. The change exists only on
		// the client until the game leaves the server.
		SetProperty(gm.playerModel, typeof(PlayerModel), "Name", "Earp");
		// With this flag set, starting the next game takes the first one off the server. Loading
		// the old id then returns the new name, which proves that leaving saved the player.
		gm.disconnectFromServer = true;
		StartGame("Doc");
		Assert.Equal("Earp", (string)JObject.Parse(Request(SignalRClient.instance, "LoadPlayer", id, null))["Name"]);
	}

	[Fact]
	public void AnOnlinePlayerWithoutInputIsToldAndItsOKLeavesTheServer()
	{
		GameManager gm = StartGame("Wyatt");
		TownView townView;
		TownHUD hud = GameTest.CreateTown(out townView);
		// AddConfirmation builds the popup and runs its opening frames. The same popup then serves
		// as the inactivity message.
		Clickable ok = AddConfirmation(hud);
		hud.inactivityMessage = hud.confirmation;
		// The message is still shut after a step of 580 and open after 20 more. This places the
		// inactivity limit between 580 and 600 in the frame loop's time argument.
		FrameLoop.Step(580f);
		FrameLoop.Run(15);
		Assert.False(hud.inactivityMessage.isOpen);

		FrameLoop.Step(20f);
		FrameLoop.Run(15);
		Assert.True(hud.inactivityMessage.isOpen);
		// OK turns the game offline at once, and the socket closes over the next frames.
		Click(ok);
		Assert.True(gm.ForceOffline);
		Assert.True(RunUntil(() => !SignalRClient.instance.Connected));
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
		// CreatePosse only sends the request. The posse appears on the player model once the
		// server answers, hence the wait.
		Assert.True(leader.GroupManager.CreatePosse(posse));
		Assert.True(RunUntil(() => leader.playerModel.GetPosseModelActuallyIn() != null));
		string posseId = leader.playerModel.GetPosseId();

		GameManager joiner = StartGame("Doc");
		// The lower-case part-word "rang" must find "Rangers" among the results.
		joiner.SearchPosses("rang");
		Assert.True(RunUntil(() => joiner.PosseSearchResult != null));
		PosseModel result = joiner.PosseSearchResult.Find(p => p.Id == posseId);
		Assert.NotNull(result);
		Assert.True(result.IsPosseLeader(leaderId));

		PlayerModel player = joiner.playerModel;
		// The join is built the way the client would build it and is wrapped in a request. OK only
		// means the request was sent; the membership shows up after the server hands the join
		// back.
		AddMemberToPosseCommand join = new AddMemberToPosseCommand();
		join.SenderId = player.HashedId;
		join.GroupId = result.Id;
		join.JoinerId = player.HashedId;
		join.JoinerLevel = player.Level;
		join.JoinerName = player.Name;
		join.Notification = "LOC_POSSE_JOIN_NOTIFICATION";
		RequestJoinToGroupCommand request = new RequestJoinToGroupCommand();
		request.Command = join;
		Assert.Equal(DrillModelResult.OK, Execute(joiner.modelManager, request));
		Assert.True(RunUntil(() => player.GetPosseModelActuallyIn() != null));
		Assert.Equal(posseId, player.GetPosseId());
		Assert.True(player.GetPosseModelActuallyIn().IsPosseMember(leaderId));

		// The server's own copy of the posse is read here, separately from the joiner's local
		// copy.
		PosseModel onServer = GameManager.MessageSerializer.DeserializeObject<PosseModel>(Request(SignalRClient.instance, "GetGroupModel", posseId, null));
		Assert.True(onServer.IsPosseMember(player.HashedId));
		string groups = null;
		// The callback receives a JSON array of the player's posse ids, which must contain only
		// this posse.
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
		// Three entries are saved with scores 120, 340 and 75. The request for the top 2 must
		// return 340 ("Outlaws") and then 120, leaving out 75.
		for (int i = 0; i < names.Length; i++)
		{
			PosseLeaderboardEntry details = new PosseLeaderboardEntry();
			details.Name = names[i];
			LeaderboardEntry entry = new LeaderboardEntry();
			entry.Id = "posse-" + i;
			entry.Score = points[i];
			// Details holds a serialized PosseLeaderboardEntry as a string, so reading the name
			// back needs a second deserialization.
			entry.Details = GameManager.MessageSerializer.SerializeObject(details);
			gm.modelManager.ServerService.SaveLeaderboardEntry("posse-event-roundup", entry);
		}

		List<LeaderboardEntry> board = GameManager.MessageSerializer.DeserializeObject<List<LeaderboardEntry>>(Request(SignalRClient.instance, "GetLeaderboard", "posse-event-roundup", "2"));
		Assert.Equal(2, board.Count);
		Assert.Equal(340, board[0].Score);
		Assert.Equal("Outlaws", GameManager.MessageSerializer.DeserializeObject<PosseLeaderboardEntry>(board[0].Details).Name);
		Assert.Equal(120, board[1].Score);
	}

	/// <summary>
	/// Asks the server to lock a player and checks that LockingPlayer is set while waiting. It
	/// waits for the callback, then calls ReleaseLock on the locking game before returning the
	/// answer.
	/// </summary>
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
		GameManager defender = StartGame("Wyatt");
		string defenderId = defender.playerModel.HashedId;
		// The defender is saved so that the server holds a player to lock.
		SaveGame(defender);

		// The first game to lock gets Locked, and a later game gets AlreadyLocked for the same
		// defender.
		Assert.Equal(LockRespond.LockStatus.Locked, LockPlayer(StartGame("Doc"), defenderId).Status);
		Assert.Equal(LockRespond.LockStatus.AlreadyLocked, LockPlayer(StartGame("Ike"), defenderId).Status);
	}

	[Fact]
	public void ASavedReplayLoadsBack()
	{
		GameManager gm = StartGame("Wyatt");
		ReplayData replay = new ReplayData();
		replay.ReplayGuid = Guid.NewGuid().ToString();
		// The end tick read back is compared with the one saved, which shows that the numbers
		// survive the round trip.
		replay.RaidStartTickTime = 1000;
		replay.RaidEndTickTime = 61000;
		gm.modelManager.ServerService.SaveReplay(replay.ReplayGuid, GameManager.MessageSerializer.SerializeObject(replay));

		ReplayData loaded = GameManager.MessageSerializer.DeserializeObject<ReplayData>(Request(SignalRClient.instance, "LoadReplay", replay.ReplayGuid, null));
		Assert.Equal(replay.ReplayGuid, loaded.ReplayGuid);
		Assert.Equal(61000, loaded.RaidEndTickTime);
	}
}
