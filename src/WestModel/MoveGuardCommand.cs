/*
 * Moves a guard between two buildings: ModelId names the destination building and MoveSourceId the
 * source. The destination building's town performs the move and supplies the returned result.
 */
using BaseModel;

namespace WestModel
{
	public class MoveGuardCommand : ModelCommand
	{
		public MoveGuardCommand ()
		{
			
		}

		public MoveGuardCommand (BuildingModel building) : base(building)
		{
			
		}

        public int MoveSourceId { get; set; }

		public override IModelCommandRespond Execute (ModelManager manager)
		{
            BuildingModel building = manager.GetModel<BuildingModel>(this.ModelId);
            BuildingModel source = manager.GetModel<BuildingModel>(this.MoveSourceId);
            DrillModelResult result = building.Town.MoveGuard(source, building);
			return new DrillModelCommandRespond(this, result);
		}
	}
}
