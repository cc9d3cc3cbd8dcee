// Stand-in for the game server's hub DrillHub: players, posses, leaderboards, replays, locks and queued messages, kept in memory.
using System;
using System.Collections.Generic;
using BaseModel;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WestModel;

namespace WestServer
{
	/// <summary>
	/// What the server keeps of a player: the saved model, its public info, the lock an attacker
	/// holds on it, the messages waiting for it and what the client asked to be told.
	/// </summary>
	public class PlayerRecord
	{
		public string Model;
		public PlayerInfo Info = new PlayerInfo();
		public string LockedBy;
		public DateTime LockedUntil;
		public List<string> Queue = new List<string>();
		public Dictionary<string, string> Notifications = new Dictionary<string, string>();
		public Dictionary<string, string> SocialKeys = new Dictionary<string, string>();
	}

	/// <summary>
	/// Posses live in a model manager of their own, so the project's group commands apply to them
	/// as on every member's client. Its player is a bare one whose id no sender has.
	/// </summary>
	public class GroupModelManager : DrillModelManager
	{
		public GroupModelManager(GameEconomyData gameEconomyData) : base(gameEconomyData, null)
		{
			Mode = ModelManagerMode.Server;
			Player = new PlayerModel();
		}

		public List<GroupModelBase> Groups
		{
			get { return new List<GroupModelBase>(GroupModels.Values); }
		}
	}

	public class DrillHub
	{
		private const int LockMinutes = 10;
		private const int MaxResults = 50;

		private readonly GameServer server;
		private readonly MessageSerializer serializer = new MessageSerializer();
		private readonly GroupModelManager groups;
		private readonly Dictionary<string, PlayerRecord> players = new Dictionary<string, PlayerRecord>();
		private readonly Dictionary<string, Dictionary<string, LeaderboardEntry>> leaderboards = new Dictionary<string, Dictionary<string, LeaderboardEntry>>();
		private readonly Dictionary<string, string> replays = new Dictionary<string, string>();

		public DrillHub(GameServer server)
		{
			this.server = server;
			groups = new GroupModelManager(serializer.DeserializeObject<GameEconomyData>(Resources.Load<TextAsset>("GameEconomyData").text));
		}

		/// <summary>
		/// Runs one call of a client; requests carry their number as last argument and are answered
		/// with a ReturnModelMessage.
		/// </summary>
		public void Receive(Connection connection, HubInvocation call)
		{
			string[] a = call.A ?? new string[0];
			lock (this)
			{
				if (connection.UserId == null && call.S != null && call.S.ContainsKey("UserId"))
					connection.UserId = call.S["UserId"].ToString();
				switch (call.M)
				{
					case "Login":
						Login(connection);
						break;
					case "Save":
						Save(connection, (SaveType)int.Parse(a[0]), a[1], a[2]);
						break;
					case "SendGroupCommand":
						ApplyGroupCommand(a[1]);
						break;
					case "JoinGroup":
					case "AddGroupMember":
					case "RemoveGroupMember":
						ApplyGroupCommand(a[2], a[1]);
						break;
					case "DisbandGroup":
						ApplyGroupCommand(a[1]);
						groups.RemoveGroup(a[0]);
						break;
					case "CreateGroup":
						CreateGroup(connection, a[0], a[1]);
						break;
					case "SaveGroupModel":
						// A posse gone (its last member left) stays gone.
						if (groups.GetGroupModel(a[0]) != null)
							groups.AddGroupModel(serializer.DeserializeObject<PosseModel>(a[1]));
						break;
					case "SaveLeaderboardEntry":
						SaveLeaderboardEntry(a[0], serializer.DeserializeObject<LeaderboardEntry>(a[1]));
						break;
					case "SaveReplay":
						replays[a[0]] = a[1];
						break;
					case "AddPlayerQueueMessage":
						AddPlayerQueueMessage(a[0], a[2]);
						break;
					case "SetNotification":
						Record(connection.UserId).Notifications[a[1]] = a[2];
						break;
					case "CancelNotification":
						Record(connection.UserId).Notifications.Remove(a[0]);
						break;
					case "FreeVisit":
						break;
					default:
						Request(connection, call.M, a);
						break;
				}
			}
		}

		private void Request(Connection connection, string method, string[] a)
		{
			int request = int.Parse(a[a.Length - 1]);
			string data = null;
			string error = null;
			switch (method)
			{
				case "GetLeaderboard":
					data = serializer.SerializeObject(GetLeaderboard(a[0], int.Parse(a[1])));
					break;
				case "GetPlayerInfo":
					data = serializer.SerializeObject(GetPlayerInfo(serializer.DeserializeObject<List<PlayerInfoId>>(a[0])));
					break;
				case "GetPlayerOpponents":
					data = serializer.SerializeObject(GetPlayerOpponents(connection.UserId, int.Parse(a[0]), int.Parse(a[1])));
					break;
				case "GetHighScores":
					data = serializer.SerializeObject(GetHighScores(a[0], connection.UserId, int.Parse(a[1])));
					break;
				case "LockPlayer":
					data = serializer.SerializeObject(LockPlayer(connection.UserId, a[0]));
					break;
				case "LoadPlayer":
					PlayerRecord player;
					if (players.TryGetValue(a[0], out player) && player.Model != null)
						data = player.Model;
					else
						error = "unknown player";
					break;
				case "LoadReplay":
					if (!replays.TryGetValue(a[0], out data))
						error = "unknown replay";
					break;
				case "SearchPosses":
					data = serializer.SerializeObject(SearchPosses(a[0]));
					break;
				case "GetGroupModel":
					GroupModelBase group = groups.GetGroupModel(a[0]);
					if (group != null)
						data = serializer.SerializeObject(group);
					else
						error = "unknown posse";
					break;
				case "GetUserPosses":
					data = serializer.SerializeObject(GetUserPosses(a[0]));
					break;
				case "ValidateReceipt":
					data = "false";
					break;
				case "SetSocialKey":
					Record(connection.UserId).SocialKeys[a[0]] = a[1];
					data = "true";
					break;
				case "GetPlayerHostingState":
					data = serializer.SerializeObject(new PlayerHostingState());
					break;
				default:
					error = "unknown method " + method;
					break;
			}
			SignalRClient.ModelMessage answer = new SignalRClient.ModelMessage();
			answer.Kind = "result";
			answer.Request = request;
			answer.Data = data;
			answer.Error = error;
			Send(connection, answer);
		}

		private void Send(Connection connection, SignalRClient.ModelMessage message)
		{
			server.Push(connection, "ReturnModelMessage", SignalRSerialization.SerializeObject(message));
		}

		private PlayerRecord Record(string userId)
		{
			PlayerRecord record;
			if (!players.TryGetValue(userId, out record))
			{
				record = new PlayerRecord();
				record.Info.HashedId = userId;
				players[userId] = record;
			}
			return record;
		}

		/// <summary>
		/// A client without a user id gets a new one. It is sent its saved model (none for a new
		/// player), then the messages queued for it.
		/// </summary>
		private void Login(Connection connection)
		{
			if (connection.UserId == null)
				connection.UserId = Guid.NewGuid().ToString("N");
			PlayerRecord record = Record(connection.UserId);
			SignalRClient.ModelMessage message = new SignalRClient.ModelMessage();
			message.Kind = "player";
			message.Data = record.Model;
			Send(connection, message);
			for (int i = 0; i < record.Queue.Count; i++)
				SendQueueMessage(connection, record.Queue[i]);
			record.Queue.Clear();
		}

		private void SendQueueMessage(Connection connection, string payload)
		{
			SignalRClient.ModelMessage message = new SignalRClient.ModelMessage();
			message.Kind = "queue";
			message.Data = payload;
			Send(connection, message);
		}

		/// <summary>
		/// Keeps the player's model and, with SaveType.Other, the visited player's too, whose lock
		/// ends with it.
		/// </summary>
		private void Save(Connection connection, SaveType saveType, string playerJson, string otherJson)
		{
			StoreModel(connection.UserId, playerJson);
			if ((saveType & SaveType.Other) != 0 && otherJson != null)
			{
				string otherId = (string)JObject.Parse(otherJson)["HashedId"];
				StoreModel(otherId, otherJson);
				PlayerRecord other = Record(otherId);
				if (other.LockedBy == connection.UserId)
					other.LockedBy = null;
			}
		}

		private void StoreModel(string userId, string json)
		{
			PlayerRecord record = Record(userId);
			JObject model = JObject.Parse(json);
			record.Model = json;
			record.Info.Name = (string)model["Name"];
			record.Info.Level = (int?)model["Level"] ?? 0;
			record.Info.Score = (int?)model["Score"] ?? 0;
		}

		private void AddPlayerQueueMessage(string userId, string payload)
		{
			List<Connection> online = Online(userId);
			if (online.Count == 0)
				Record(userId).Queue.Add(payload);
			for (int i = 0; i < online.Count; i++)
				SendQueueMessage(online[i], payload);
		}

		private List<Connection> Online(string userId)
		{
			List<Connection> result = new List<Connection>();
			foreach (Connection connection in server.Connections())
			{
				if (connection.UserId == userId && connection.Socket != null)
					result.Add(connection);
			}
			return result;
		}

		/// <summary>
		/// The lock holds for LockMinutes; another attacker is refused meanwhile.
		/// </summary>
		private LockRespond LockPlayer(string userId, string targetId)
		{
			LockRespond respond = new LockRespond();
			PlayerRecord target;
			if (targetId == userId || !players.TryGetValue(targetId, out target) || target.Model == null)
				respond.Status = LockRespond.LockStatus.UnkonwnPlayer;
			else if (target.LockedBy != null && target.LockedBy != userId && target.LockedUntil > DateTime.UtcNow)
				respond.Status = LockRespond.LockStatus.AlreadyLocked;
			else
			{
				target.LockedBy = userId;
				target.LockedUntil = DateTime.UtcNow.AddMinutes(LockMinutes);
				respond.Status = LockRespond.LockStatus.Locked;
			}
			return respond;
		}

		private List<PlayerInfo> GetPlayerInfo(List<PlayerInfoId> ids)
		{
			List<PlayerInfo> result = new List<PlayerInfo>();
			for (int i = 0; i < ids.Count; i++)
			{
				PlayerRecord record;
				if (players.TryGetValue(ids[i].Id, out record) && record.Model != null)
					result.Add(record.Info);
			}
			return result;
		}

		/// <summary>
		/// Other players with a saved town, nearest in level first.
		/// </summary>
		private List<PlayerInfo> GetPlayerOpponents(string userId, int level, int count)
		{
			List<PlayerInfo> result = new List<PlayerInfo>();
			foreach (KeyValuePair<string, PlayerRecord> pair in players)
			{
				if (pair.Key != userId && pair.Value.Model != null)
					result.Add(pair.Value.Info);
			}
			result.Sort((x, y) => Math.Abs(x.Level - level).CompareTo(Math.Abs(y.Level - level)));
			return result.GetRange(0, Math.Min(count, result.Count));
		}

		/// <summary>
		/// Players by score. No country or friends are known, so the country list is the global
		/// one and the friends list holds the player alone.
		/// </summary>
		private HighScores GetHighScores(string list, string userId, int count)
		{
			List<PlayerInfo> infos = new List<PlayerInfo>();
			foreach (KeyValuePair<string, PlayerRecord> pair in players)
			{
				if (pair.Value.Model != null && (list != "friends" || pair.Key == userId))
					infos.Add(pair.Value.Info);
			}
			infos.Sort((x, y) => y.Score.CompareTo(x.Score));
			HighScores scores = new HighScores();
			for (int i = 0; i < infos.Count && i < count; i++)
			{
				ScoreEntry entry = new ScoreEntry();
				entry.HashedId = infos[i].HashedId;
				entry.Nickname = infos[i].Name;
				entry.Level = infos[i].Level;
				entry.Score = infos[i].Score;
				entry.Position = i + 1;
				entry.Socials = new List<string>();
				string[] posses = GetUserPosses(infos[i].HashedId);
				if (posses.Length > 0)
					entry.GroupName = ((PosseModel)groups.GetGroupModel(posses[0])).PosseName;
				scores.Scores.Add(entry);
			}
			return scores;
		}

		private void SaveLeaderboardEntry(string leaderboardId, LeaderboardEntry entry)
		{
			Dictionary<string, LeaderboardEntry> board;
			if (!leaderboards.TryGetValue(leaderboardId, out board))
			{
				board = new Dictionary<string, LeaderboardEntry>();
				leaderboards[leaderboardId] = board;
			}
			board[entry.Id] = entry;
		}

		private List<LeaderboardEntry> GetLeaderboard(string leaderboardId, int count)
		{
			List<LeaderboardEntry> result = new List<LeaderboardEntry>();
			Dictionary<string, LeaderboardEntry> board;
			if (leaderboards.TryGetValue(leaderboardId, out board))
				result.AddRange(board.Values);
			result.Sort((x, y) => y.Score.CompareTo(x.Score));
			return result.GetRange(0, Math.Min(count, result.Count));
		}

		private List<PosseModel> SearchPosses(string keyword)
		{
			List<PosseModel> result = new List<PosseModel>();
			foreach (GroupModelBase group in groups.Groups)
			{
				PosseModel posse = group as PosseModel;
				if (posse != null && posse.PosseName != null && result.Count < MaxResults
					&& posse.PosseName.IndexOf(keyword ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
					result.Add(posse);
			}
			return result;
		}

		/// <summary>
		/// The posses the player is a full member of.
		/// </summary>
		private string[] GetUserPosses(string userId)
		{
			List<string> result = new List<string>();
			foreach (GroupModelBase group in groups.Groups)
			{
				PosseModel posse = group as PosseModel;
				if (posse != null && posse.IsPosseMember(userId))
					result.Add(posse.Id);
			}
			return result.ToArray();
		}

		private void CreateGroup(Connection connection, string groupId, string jsonCommand)
		{
			if (groups.GetGroupModel(groupId) != null)
				return;
			groups.AddGroupModel(new PosseModel(groupId));
			ApplyGroupCommand(jsonCommand, connection.UserId);
		}

		/// <summary>
		/// Stamps the command with the posse's clock, applies it to the server's copy and sends it
		/// to every member, before and after, and to the players named. A posse left without
		/// members (not made, or its last member gone) is gone.
		/// </summary>
		private void ApplyGroupCommand(string json, params string[] alsoTo)
		{
			JsonCommand jsonCommand = serializer.DeserializeObject<JsonCommand>(json);
			GroupCommandBase command = groups.DeserializeGroupCommand(jsonCommand.Type, jsonCommand.Command);
			PosseModel posse = command == null ? null : groups.GetGroupModel(command.GroupId) as PosseModel;
			if (posse == null)
				return;
			posse.LifeTime = (long)(DateTime.UtcNow - posse.Created).TotalMilliseconds;
			if (command.Time == 0)
				command.Time = posse.LifeTime;
			jsonCommand.Command = serializer.SerializeObject(command);

			List<string> to = new List<string>(alsoTo);
			AddMembers(posse, to);
			command.Execute(groups);
			AddMembers(posse, to);
			if (posse.GetMemberAmount() == 0)
				groups.RemoveGroup(posse.Id);

			string message = serializer.SerializeObject(jsonCommand);
			for (int i = 0; i < to.Count; i++)
			{
				List<Connection> online = Online(to[i]);
				for (int j = 0; j < online.Count; j++)
					server.Push(online[j], "ReturnModelCommand", message);
			}
		}

		private static void AddMembers(PosseModel posse, List<string> to)
		{
			if (posse.PosseMembers == null)
				return;
			for (int i = 0; i < posse.PosseMembers.Count; i++)
			{
				if (!to.Contains(posse.PosseMembers[i].MemberId))
					to.Add(posse.PosseMembers[i].MemberId);
			}
		}
	}
}
