/*
 * Claims the reward for one tier of a named posse event on the player found by ModelId.
 */
namespace WestModel
{
  using BaseModel;

  public class ClaimPosseEventRewardCommand : ModelCommand
  {
    public ClaimPosseEventRewardCommand() : base()
    {
    }

    public ClaimPosseEventRewardCommand(PlayerModel player) : base(player)
    {
    }

    public string EventName
    {
      get; set;
    }

    public int Tier
    {
      get; set;
    }

    public override IModelCommandRespond Execute(ModelManager manager)
    {
      PlayerModel player = manager.GetModel<PlayerModel>(ModelId);
      PosseEventModel posseEvent = player.GetPosseEvent(this.EventName);
      DrillModelResult result = DrillModelResult.OK;

      // Tier 0 or an unknown event name gives Error without calling ClaimReward; any other tier is
      // passed on as is.
      if (Tier == 0 || posseEvent == null)
      {
        result = DrillModelResult.Error;
      }
      else
      {
        result = posseEvent.ClaimReward(this.Tier);
      }


      return new DrillModelCommandRespond(this, result);
    }
  }
}
