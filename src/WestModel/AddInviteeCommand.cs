/*
 * Records an invited player on the player model found by ModelId, passing the invitee's id, name,
 * social id, reward id, level and score straight to AddInvitee and returning its result.
 */
namespace WestModel
{
  using BaseModel;

  public class AddInviteeCommand : ModelCommand
  {
    public AddInviteeCommand() : base()
    {
    }

    public AddInviteeCommand(PlayerModel player) : base(player)
    {
    }

    public string HashedId { get; set; }
    public string Name { get; set; }
    public string FacebookId { get; set; }
    public string RewardId { get; set; }
    public int Level { get; set; }
    public int Score { get; set; }



    /// <summary>
    /// HashedId describes the invitee being added, while the model that changes is the one named by
    /// ModelId.
    /// </summary>
    public override IModelCommandRespond Execute(ModelManager manager)
    {
      PlayerModel player = manager.GetModel<PlayerModel>(this.ModelId);
      DrillModelResult result = player.AddInvitee(this.HashedId, this.Name, this.FacebookId, this.RewardId, this.Level, this.Score);

      return new DrillModelCommandRespond(this, result);
    }
  }
}
