/*
 * Moves one building to a new grid position by calling MoveBuilding on the building model named by
 * ModelId. The building's result code is returned as is.
 */
using BaseModel;

namespace WestModel
{
	public class MoveBuildingCommand : ModelCommand
	{
		public MoveBuildingCommand ()
		{
			
		}

		public MoveBuildingCommand (BuildingModel building) : base(building)
		{
			
		}

        public GridPosition GridPosition { get; set; }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            BuildingModel building = manager.GetModel<BuildingModel>(this.ModelId);
            DrillModelResult result = building.MoveBuilding(this.GridPosition);
            return new DrillModelCommandRespond(this, result);
		}
	}
}
