/*
 * Declares what the models ask of the game server, and the value types those calls carry. Group
 * calls pass the change as a JsonCommand along with the group id.
 */
using System;
using System.Collections.Generic;

namespace BaseModel
{
	/// <summary>
	/// What the models ask of the game server; implemented by DefaultServerService for offline play.
	/// </summary>
	public interface IServerServiceV1
	{
		void AddPlayerQueueMessage(string hashedId, QueueMessageKind messageKind, string payload);

		void Save(SaveType saveType, bool skipClearVisited);

		void SetNotification(int milliseconds, string identifier, Dictionary<string, string> message, bool instant, bool toVisitedPlayer);

		void CancelNotification(string identifier);

		bool ValidateReceipt(InAppPurchaseReceipt receipt);

		void SaveReplay(string guid, string replayData);

		void SendGroupCommand(string groupId, JsonCommand jsonCommand);

		void SaveGroupModel(string groupId);

		void JoinGroup(string groupId, string memberHashedId, JsonCommand jsonCommand);

		void AddGroupMember(string groupId, string memberHashedId, JsonCommand jsonCommand);

		void RemoveGroupMember(string groupId, string memberHashedId, JsonCommand jsonCommand);

		void DisbandGroup(string groupId, JsonCommand jsonCommand);

		void SaveLeaderboardEntry(string leaderboardId, LeaderboardEntry entry);

		bool SetSocialKey(SocialService socialService, string id);
	}

	/// <summary>
	/// Kept apart from IServerServiceV1, so a class can implement either contract without the
	/// other.
	/// </summary>
	public interface IServerServiceHacks
	{
		void FreeVisit();

		PlayerHostingState GetPlayerHostingState(string playerHashedId);
	}

	public enum QueueMessageKind
	{
		Load
	}

	/// <summary>
	/// Each value is its own bit, so Player | Other is 3 and names both kinds of save.
	/// </summary>
	[Flags]
	public enum SaveType
	{
		Player = 1,
		Other = 2
	}

	public enum SocialService
	{
		None,
		Facebook,
		GameCenter
	}

	public class InAppPurchaseReceipt
	{
		public string ProductId { get; set; }

		public int Quantity { get; set; }

		public string ReceiptId { get; set; }

		public string TransactionId { get; set; }
	}

	/// <summary>
	/// Has no members.
	/// </summary>
	public class PlayerHostingState
	{
	}

	/// <summary>
	/// Details is the JSON of the game's own entry.
	/// </summary>
	public class LeaderboardEntry
	{
		public string Id { get; set; }

		public int Score { get; set; }

		public string Details { get; set; }
	}
}
