/*
 * Empties the RespawnedTiles collection on the map of the player found by ModelId and returns OK
 * whatever it held, including when it was already empty.
 */
namespace WestModel
{
  using BaseModel;

  public class ClearSpawnedTilesCommand : ModelCommand
  {
    public ClearSpawnedTilesCommand() : base()
    {
    }

    public ClearSpawnedTilesCommand(PlayerModel player) : base(player)
    {
    }

    public override IModelCommandRespond Execute(ModelManager manager)
    {
      PlayerModel player = manager.GetModel<PlayerModel>(ModelId);

      player.Map.RespawnedTiles.Clear();

      return new DrillModelCommandRespond(this, DrillModelResult.OK);
    }
  }
}
