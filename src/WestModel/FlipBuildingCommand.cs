/*
 * Flips the building identified by ModelId and wraps the result of its Flip method in the
 * response.
 */
using System;
using BaseModel;
using BaseModel.Utilities;

namespace WestModel
{
    /// <summary>
    /// Flip a building on a grid
    /// </summary>
    [Serializable()]
    public class FlipBuildingCommand : ModelCommand
    {
        public FlipBuildingCommand()
        {
        }

        public FlipBuildingCommand(BuildingModel building) : base(building)
        {
        }

        public GridPosition GridPosition { get; set; }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            BuildingModel building = manager.GetModel<BuildingModel>(ModelId);
            DrillModelResult result = building.Flip();
            return new DrillModelCommandRespond(this, result);
        }
    }
}
