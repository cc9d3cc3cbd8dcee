/*
 * Completes a building's next level immediately for diamonds. Payment runs first and stops the
 * command on failure. InstantBuild then targets Level + 1, so a level 3 building builds level 4,
 * and the spend is reported only on success, labelled with the building type.
 */
using System;
using BaseModel;

namespace WestModel
{
	public class InstantBuildingCommand : ConsumeCurrencyCommand
	{
		public InstantBuildingCommand ()
		{
			
		}

		public InstantBuildingCommand (BuildingModel building) : base(building)
		{
			
		}

		public override IModelCommandRespond Execute (ModelManager manager)
		{
			DrillModelManager dmm = manager as DrillModelManager;
			DrillModelResult result = UseDiamondsIfNeeded(dmm);
			if (result != DrillModelResult.OK)
			{
				return new DrillModelCommandRespond (this, result);
			}

			BuildingModel building = manager.GetModel<BuildingModel>(ModelId);
			result = building.InstantBuild(building.Level + 1);
			if (result == DrillModelResult.OK)
			{
				ReportDiamondsIfUsed(dmm, building.Type + " instant");
			}

			return new DrillModelCommandRespond (this, result);
		}
	}
}
