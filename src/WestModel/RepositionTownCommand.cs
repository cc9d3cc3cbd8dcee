/*
 * Moves several buildings in one step. BuildingIds and NewPositions are passed together to the
 * town's RepositionBuildings, and its single result code is returned for the whole batch.
 */
using System.Collections.Generic;
using BaseModel;

namespace WestModel
{
	public class RepositionTownCommand : ModelCommand
	{
		public RepositionTownCommand ()
		{
			
		}

		public RepositionTownCommand (TownModel town) : base(town)
		{
			
		}

        public List<int> BuildingIds { get; set; }
        public List<GridPosition> NewPositions { get; set; }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            TownModel town = manager.GetModel<TownModel>(this.ModelId);
            DrillModelResult result = town.RepositionBuildings(this.BuildingIds, this.NewPositions);
            return new DrillModelCommandRespond(this, result);
		}
	}
}
