/*
 * Empties the RaidResults collection of the player found by ModelId and returns OK whatever the
 * collection held, including when it was already empty.
 */
namespace WestModel
{
  using BaseModel;

  public class ClearRaidResultsCommand : ModelCommand
  {
    public ClearRaidResultsCommand() : base()
    {
    }

    public ClearRaidResultsCommand(PlayerModel player) : base(player)
    {
    }

    public override IModelCommandRespond Execute(ModelManager manager)
    {
      PlayerModel player = manager.GetModel<PlayerModel>(ModelId);

      player.RaidResults.Clear();

      return new DrillModelCommandRespond(this, DrillModelResult.OK);
    }
  }
}
