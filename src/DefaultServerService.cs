using BaseModel;
using System.Collections.Generic;

/**
 * Default offline server service which provides default values for all
 * the server service calls.
 */
public class DefaultServerService : IServerServiceV1, IServerServiceHacks {

    public void AddPlayerQueueMessage(string hashedId, QueueMessageKind messageKind, string payload) {}

    public void Save(SaveType saveType, bool skipClearVisited) {}

    public void SetNotification(int milliseconds, string identifier, Dictionary<string, string> message, bool instant, bool toVisitedPlayer) {}

    public void CancelNotification(string identifier) {}

    /// <summary>
    /// Returns true for every receipt, so offline purchases pass validation.
    /// </summary>
    public bool ValidateReceipt(InAppPurchaseReceipt receipt) {
        return true;
    }

    public void SaveReplay(string guid, string replayData) {}

    public void SendGroupCommand(string groupId, JsonCommand jsonCommand) {}

    public void SaveGroupModel(string groupId) {}

    public void JoinGroup(string groupId, string memberHashedId, BaseModel.JsonCommand jsonCommand) {}

    public void AddGroupMember(string groupId, string memberHashedId, JsonCommand jsonCommand) {}

    public void RemoveGroupMember(string groupId, string memberHashedId, JsonCommand jsonCommand) {}

    public void DisbandGroup(string groupId, JsonCommand jsonCommand) {}

    public void SaveLeaderboardEntry(string leaderboardId, BaseModel.LeaderboardEntry entry) {}

    public void FreeVisit() {}

    /// <summary>
    /// Returns a freshly constructed state object on each call, carrying whatever defaults that
    /// type sets.
    /// </summary>
    public PlayerHostingState GetPlayerHostingState(string playerHashedId) {
        return new PlayerHostingState();
    }

    /// <summary>
    /// Reports success without storing the key anywhere.
    /// </summary>
    public bool SetSocialKey(SocialService socialService, string id) {
        return true;
    }
}
