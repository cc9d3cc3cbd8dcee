/*
 * Collects from the building found by ModelId through its Collect method and returns that result
 * unchanged, with no diamond spending or analytics.
 */
namespace WestModel
{
  using BaseModel;

  public class CollectBuildingCommand : ModelCommand
  {
    public CollectBuildingCommand() : base()
    {
    }

    public CollectBuildingCommand(BuildingModel building) : base(building)
    {
    }

    public override IModelCommandRespond Execute(ModelManager manager)
    {
      BuildingModel building = manager.GetModel<BuildingModel>(ModelId);
      DrillModelResult result = building.Collect();

      return new DrillModelCommandRespond(this, result);
    }
  }
}
