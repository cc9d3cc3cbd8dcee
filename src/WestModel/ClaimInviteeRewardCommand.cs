/*
 * Claims the reward an invited player earns and reports it to analytics. It then tells the inviter
 * by queuing a serialized AddInviteeCommand on the inviter's player message queue. The command is
 * wrapped in a JsonCommand that carries the command's full type name beside its serialized body,
 * and the wrapper is serialized again before queuing.
 */
namespace WestModel
{
  using BaseModel;
  using System.Collections.Generic;

  public class ClaimInviteeRewardCommand : ModelCommand
  {
    public ClaimInviteeRewardCommand() : base()
    {
    }

    public ClaimInviteeRewardCommand(PlayerModel player) : base(player)
    {
    }

    public string FacebookId
    {
      get; set;

    }

    public string RewardId
    {
      get; set;
    }

    public override IModelCommandRespond Execute(ModelManager manager)
    {
      DrillModelManager dmm = manager as DrillModelManager;
      PlayerModel player = manager.GetModel<PlayerModel>(ModelId);          
      
      int diamondAmount = 0;

      // The reward amount is read before the claim so analytics record what was claimed.
      diamondAmount = player.GetUnclaimedInviteeReward();

      DrillModelResult result = player.ClaimInviteeReward();

      if (dmm.ServerService != null)
      {
        string json = string.Empty;
        
        // The invitee here is this player, so HashedId, Name, Level and Score describe the
        // claimant, while FacebookId and RewardId come from this command.
        AddInviteeCommand command = new AddInviteeCommand();
        command.HashedId = player.HashedId;
        command.FacebookId = this.FacebookId;
        command.Name = player.Name;
        command.Level = player.Level;
        command.Score = player.Score;
        command.RewardId = this.RewardId;

        JsonCommand jsonCommand = new JsonCommand();
        jsonCommand.Command = dmm.GetMessageSerializer().SerializeObject(command);
        jsonCommand.Type = command.GetType().ToString();

        json = dmm.GetMessageSerializer().SerializeObject(jsonCommand);

        dmm.ServerService.AddPlayerQueueMessage(player.Inviter.HashedId, QueueMessageKind.Load, json);
      }

      if (dmm.Analytics != null)
      {
        Dictionary<string, string> parameters = new Dictionary<string, string>();       
        parameters.Add("diamond_amount", diamondAmount.ToString());
        parameters.Add("inviter_hasheid", player.Inviter.HashedId);
        parameters.Add("inviter_fbid", player.Inviter.FacebookId);
        dmm.Analytics.CreateEvent("invitee_reward_claim", parameters);
      }

      return new DrillModelCommandRespond(this, result);
    }
  }
}
