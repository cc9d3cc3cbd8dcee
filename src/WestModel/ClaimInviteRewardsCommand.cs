/*
 * Claims all of the player's unclaimed invitation rewards at once and reports how many there were
 * and their diamond sum.
 */
namespace WestModel
{
  using BaseModel;
  using System.Collections.Generic;

  public class ClaimInviteRewardsCommand : ModelCommand
  {
    public ClaimInviteRewardsCommand() : base()
    {
    }

    public ClaimInviteRewardsCommand(PlayerModel player) : base(player)
    {
    }

    public override IModelCommandRespond Execute(ModelManager manager)
    {
      DrillModelManager dmm = manager as DrillModelManager;
      PlayerModel player = manager.GetModel<PlayerModel>(ModelId);

      int rewardCount = 0;
      int diamondAmount = 0;

      // Count and sum are taken before ClaimInviteRewards so analytics describe the rewards being
      // claimed. For example, three unclaimed invitations summing to 30 diamonds send amount 3 and
      // diamond_amount 30. The event is sent even if the claim fails.
      rewardCount = player.GetUnclaimedInvitations().Count;
      diamondAmount = player.GetUnclaimedInvitationsSum();

      DrillModelResult result = player.ClaimInviteRewards();

      if (dmm.Analytics != null)
      {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("amount", rewardCount.ToString());
        parameters.Add("diamond_amount", diamondAmount.ToString());
        dmm.Analytics.CreateEvent("invite_reward_claim", parameters);
      }

      return new DrillModelCommandRespond(this, result);
    }
  }
}
