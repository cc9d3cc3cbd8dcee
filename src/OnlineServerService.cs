using System;
using System.Collections.Generic;
using BaseModel;
using WestModel;

/// <summary>
/// The server service while connected: every call goes to the server's hub. Group commands the
/// model sends come back through ReturnModelCommand and are applied to the posse model then; a
/// posse not loaded yet is fetched from the server instead, which already holds the command.
/// </summary>
public class OnlineServerService : IServerServiceV1, IServerServiceHacks
{
	/// <summary>
	/// How long a call that needs its answer at once waits for it.
	/// </summary>
	private const int WaitMillis = 10000;

	private readonly SignalRClient client;
	private int groupsLoading;

	public OnlineServerService(SignalRClient client)
	{
		this.client = client;
		client.OnReturnModelCommand += HandleGroupCommand;
	}

	public DrillModelManager Manager { get; set; }

	/// <summary>
	/// The other player of the running visit, saved with SaveType.Other.
	/// </summary>
	public PlayerModel VisitedPlayer { get; set; }

	/// <summary>
	/// A change on a loaded posse, or "PosseModification" for the player when a posse is loaded.
	/// </summary>
	public event Action<GroupModelBase, string, object> PosseChanged;

	/// <summary>
	/// True while a posse is being fetched.
	/// </summary>
	public bool Loading
	{
		get { return groupsLoading > 0; }
	}

	private IMessageSerializer Serializer
	{
		get { return Manager.GetMessageSerializer(); }
	}

	public void AddPlayerQueueMessage(string hashedId, QueueMessageKind messageKind, string payload)
	{
		client.SendCommand("AddPlayerQueueMessage", hashedId, messageKind.ToString(), payload);
	}

	public void Save(SaveType saveType, bool skipClearVisited)
	{
		string other = (saveType & SaveType.Other) != 0 && VisitedPlayer != null ? Serializer.SerializeObject(VisitedPlayer) : null;
		client.SendCommand("Save", ((int)saveType).ToString(), Serializer.SerializeObject(Manager.Player), other, skipClearVisited.ToString());
	}

	public void SetNotification(int milliseconds, string identifier, Dictionary<string, string> message, bool instant, bool toVisitedPlayer)
	{
		client.SendCommand("SetNotification", milliseconds.ToString(), identifier, Serializer.SerializeObject(message), instant.ToString(), toVisitedPlayer.ToString());
	}

	public void CancelNotification(string identifier)
	{
		client.SendCommand("CancelNotification", identifier);
	}

	/// <summary>
	/// The server decides; no answer counts as not paid.
	/// </summary>
	public bool ValidateReceipt(InAppPurchaseReceipt receipt)
	{
		string answer = client.RequestCommandAndWait("ValidateReceipt", Serializer.SerializeObject(receipt), null, WaitMillis);
		client.ClearError();
		return answer == "true";
	}

	public void SaveReplay(string guid, string replayData)
	{
		client.SendCommand("SaveReplay", guid, replayData);
	}

	public void SendGroupCommand(string groupId, JsonCommand jsonCommand)
	{
		client.SendCommand("SendGroupCommand", groupId, Serializer.SerializeObject(jsonCommand));
	}

	public void SaveGroupModel(string groupId)
	{
		GroupModelBase group = Manager.GetGroupModel(groupId);
		if (group != null)
			client.SendCommand("SaveGroupModel", groupId, Serializer.SerializeObject(group));
	}

	public void JoinGroup(string groupId, string memberHashedId, JsonCommand jsonCommand)
	{
		client.SendCommand("JoinGroup", groupId, memberHashedId, Serializer.SerializeObject(jsonCommand));
	}

	public void AddGroupMember(string groupId, string memberHashedId, JsonCommand jsonCommand)
	{
		client.SendCommand("AddGroupMember", groupId, memberHashedId, Serializer.SerializeObject(jsonCommand));
	}

	public void RemoveGroupMember(string groupId, string memberHashedId, JsonCommand jsonCommand)
	{
		client.SendCommand("RemoveGroupMember", groupId, memberHashedId, Serializer.SerializeObject(jsonCommand));
	}

	public void DisbandGroup(string groupId, JsonCommand jsonCommand)
	{
		client.SendCommand("DisbandGroup", groupId, Serializer.SerializeObject(jsonCommand));
	}

	public void SaveLeaderboardEntry(string leaderboardId, LeaderboardEntry entry)
	{
		client.SendCommand("SaveLeaderboardEntry", leaderboardId, Serializer.SerializeObject(entry));
	}

	public bool SetSocialKey(SocialService socialService, string id)
	{
		string answer = client.RequestCommandAndWait("SetSocialKey", socialService.ToString(), id, WaitMillis);
		client.ClearError();
		return answer == "true";
	}

	public void FreeVisit()
	{
		client.SendCommand("FreeVisit");
	}

	public PlayerHostingState GetPlayerHostingState(string playerHashedId)
	{
		string answer = client.RequestCommandAndWait("GetPlayerHostingState", playerHashedId, null, WaitMillis);
		client.ClearError();
		return string.IsNullOrEmpty(answer) ? new PlayerHostingState() : Serializer.DeserializeObject<PlayerHostingState>(answer);
	}

	/// <summary>
	/// Asks the server to make the posse with the player as leader; false when it cannot be sent.
	/// The posse arrives with the command coming back.
	/// </summary>
	public bool CreatePosse(PosseModel posse)
	{
		if (!client.Connected)
			return false;
		PlayerModel player = Manager.Player;
		CreatePosseCommand command = new CreatePosseCommand();
		command.GroupId = Guid.NewGuid().ToString("N");
		command.SenderId = player.HashedId;
		command.PosseName = posse.PosseName;
		command.Description = posse.Description;
		command.JoinType = posse.JoinType;
		command.LevelRequired = posse.MinLevelRequired;
		command.Leader = new PosseMemberInfo(player);
		command.Leader.Role = PosseMemberRole.Leader;
		command.Leader.State = PosseMemberState.Normal;
		command.Notification = "LOC_POSSE_JOIN_NOTIFICATION";
		JsonCommand jsonCommand = new JsonCommand();
		jsonCommand.Type = command.GetType().ToString();
		jsonCommand.Command = Serializer.SerializeObject(command);
		client.SendCommand("CreateGroup", command.GroupId, Serializer.SerializeObject(jsonCommand));
		return true;
	}

	/// <summary>
	/// Fetches a posse from the server and loads it. When the command it is fetched for left the
	/// player out (a refused join, a removal), the command runs on it for its notices and it goes.
	/// </summary>
	public void LoadGroup(string groupId, GroupCommandBase command = null)
	{
		groupsLoading++;
		client.RequestCommand("GetGroupModel", groupId, null, delegate(string json)
		{
			groupsLoading--;
			if (client.lastError != null || string.IsNullOrEmpty(json))
			{
				SignalRLog.Log("GetGroupModel " + groupId + " failed: " + client.lastError);
				client.ClearError();
				return;
			}
			PosseModel posse = AddGroup(json);
			if (command != null && posse.Id != Manager.Player.GetPosseId())
			{
				command.Execute(Manager);
				Manager.RemoveGroup(posse.Id);
			}
			else if (PosseChanged != null)
				PosseChanged(posse, "PosseModification", Manager.Player.HashedId);
		});
	}

	/// <summary>
	/// Puts a posse from its JSON in the manager, in place of a copy already loaded.
	/// </summary>
	public PosseModel AddGroup(string json)
	{
		PosseModel posse = Serializer.DeserializeObject<PosseModel>(json);
		PosseModel old = Manager.GetGroupModel(posse.Id) as PosseModel;
		if (old != null)
			old.Changed -= HandlePosseChange;
		Manager.AddGroupModel(posse);
		posse.Changed += HandlePosseChange;
		SyncPlayerPosse(posse);
		return posse;
	}

	private void HandlePosseChange(ModelObject model, string changed, object args)
	{
		if (PosseChanged != null)
			PosseChanged((GroupModelBase)model, changed, args);
	}

	private void HandleGroupCommand(string json)
	{
		JsonCommand jsonCommand = Serializer.DeserializeObject<JsonCommand>(json);
		GroupCommandBase command = Manager.DeserializeGroupCommand(jsonCommand.Type, jsonCommand.Command);
		if (command == null)
		{
			SignalRLog.Log("Unknown group command " + jsonCommand.Type);
			return;
		}
		PosseModel posse = Manager.GetGroupModel(command.GroupId) as PosseModel;
		if (posse == null)
		{
			LoadGroup(command.GroupId, command);
			return;
		}
		command.Execute(Manager);
		SyncPlayerPosse(posse);
	}

	/// <summary>
	/// The player's posse follows the posse's member list: listed (not banned) means in it, gone
	/// from the posse the player was in means out.
	/// </summary>
	private void SyncPlayerPosse(PosseModel posse)
	{
		PlayerModel player = Manager.Player;
		PosseMemberInfo member = posse.GetMember(player.HashedId);
		bool listed = member != null && member.State != PosseMemberState.Banned;
		string posseId = null;
		if (listed && player.GetPosseId() != posse.Id)
			posseId = posse.Id;
		else if (!listed && player.GetPosseId() == posse.Id)
			posseId = string.Empty;
		if (posseId == null)
			return;
		SetPosseCommand command = new SetPosseCommand(player);
		command.PosseId = posseId;
		Manager.ExecuteCommand(command);
	}
}
