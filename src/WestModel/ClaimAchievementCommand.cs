/*
 * Claims the reward for the achievement named by AchievementDefinitionID on the player found by
 * ModelId and returns the claim's result.
 */
namespace WestModel
{
  using BaseModel;
  using System.Collections.Generic;

  public class ClaimAchievementCommand : ModelCommand
  {
    public ClaimAchievementCommand() : base()
    {
    }

    public ClaimAchievementCommand(PlayerModel player) : base(player)
    {
    }

    // achievement for which the reward is claimed
    public string AchievementDefinitionID { get; set; }

    public override IModelCommandRespond Execute(ModelManager manager)
    {
      DrillModelManager dmm = manager as DrillModelManager;
      PlayerModel player = manager.GetModel<PlayerModel>(ModelId);

      
      DrillModelResult result = player.ClaimAchievement(this.AchievementDefinitionID);

      // achievement_claimed is sent whenever analytics exist, whether or not the claim succeeded,
      // and its level comes from dmm.Player rather than the looked-up player.
      if (dmm.Analytics != null)
      {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("achievement_id", this.AchievementDefinitionID);
        parameters.Add("player_xp_level", dmm.Player.Level.ToString());
        dmm.Analytics.CreateEvent("achievement_claimed", parameters);
      }

      return new DrillModelCommandRespond(this, result);
    }
  }
}
