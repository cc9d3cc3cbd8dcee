/*
 * Alternates between panning near a fixed spot and returning to its cabin, first claiming a free
 * cabin if it has none. Each finished move sets an idle wait of 5000 deltaTime units after panning
 * or 2000 after the cabin. The wait starts at zero, so the first idle tick acts at once.
 */
using System;

namespace WestModel
{
	public class ProspectorControllerLogic : ControllerLogic
	{
		protected long idleTime;
		protected bool panning;

		public ProspectorControllerLogic(CharacterControllerModel controller) : base(controller)
		{
		}

		public override void TickIdle(long deltaTime)
		{
			idleTime -= deltaTime;
			
			if (idleTime <= 0)
			{
				if (character.Building == null)
					AssignCabin();
				
				// Toggled before moving, so the first trip is to the panning spot.
				panning = !panning;
				
				if (panning)
				{
					// x is 17 plus GetRandom()*6; y is fixed at 39.9.
					GridPosition to = new GridPosition(17 + GetRandom() * 6, 39.9f);
					controller.MoveTo(to);
				}
				else
				{
					MoveToCabin();
				}
			}
		}
		
		public override void TickMove(long deltaTime)
		{
			if (!controller.Moving)
			{
				idleTime = (panning ? 5 : 2) * 1000;
				controller.SetState(CharacterState.Idle);
			}
		}
		
		protected void AssignCabin()
		{
			for (int i = 0; i < character.Town.Buildings.Count; i++)
			{
				BuildingModel building = character.Town.Buildings[i];
				
				// Claims the first cabin without a prospector; if none is free, an error is
				// logged.
				if (building.Type == BuildingType.ProspectorsCabin && building.Prospector == null)
				{
					building.SetProspector(character);
					return;
				}
			}
			
			controller.Debug.LogError("Could not assign a cabin for prospector");
		}
		
		protected void MoveToCabin()
		{
			GridPosition to = new GridPosition(character.Building.GridPosition);
			to.x += 3;
			to.y += 1.5f;
			
			controller.MoveTo(to);
		}
		
		protected override void OnCharacterChange(BaseModel.ModelObject m, string changed, object args)
		{
			if (changed == "building")
			{
				// Redirected only during the cabin phase; while panning, the new cabin is used on
				// the next return.
				if (!panning)
				{
					controller.SetState(CharacterState.Idle);
					MoveToCabin();
				}
			}
		}
	}
}
