/*
 * Claims the defence reward identified by Guid for the player found by ModelId and reports it to
 * analytics.
 */
namespace WestModel
{
  using BaseModel;
  using System.Collections.Generic;

  public class ClaimDefenceRewardCommand : ModelCommand
  {
    public ClaimDefenceRewardCommand() : base()
    {
    }

    public ClaimDefenceRewardCommand(PlayerModel player) : base(player)
    {
    }

    public string Guid
    {
      get; set;
    }

    public override IModelCommandRespond Execute(ModelManager manager)
    {
      DrillModelManager dmm = manager as DrillModelManager;
      PlayerModel player = manager.GetModel<PlayerModel>(ModelId);
      // The amount is read before the claim so the event records the value as it stood beforehand.
      // The event is sent whatever the claim's result, with the player's HashedId as the defender.
      int rewardAmount = player.GetClaimDefenceRewardAmount(this.Guid);
      DrillModelResult result = player.ClaimDefenceReward(this.Guid);

      if (dmm.Analytics != null)
      {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("amount", rewardAmount.ToString());
        parameters.Add("defender_hashedId", player.HashedId);
        dmm.Analytics.CreateEvent("defender_reward_claim", parameters);
      }

      return new DrillModelCommandRespond(this, result);
    }
  }
}
