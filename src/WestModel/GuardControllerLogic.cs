/*
 * A guard stays posted on its building, and its ranges are re-based on the building whenever the
 * building changes. While idle in a visit or tutorial it attacks the nearest attacker in range,
 * ranked by straight-line distance.
 */
using BaseModel;

namespace WestModel
{
	public class GuardControllerLogic : ControllerLogic
	{
		public GuardControllerLogic(CharacterControllerModel controller) : base(controller)
		{
			UpdateBuilding();
			
			character.Changed += OnCharacterChange;
		}

		protected float buildingSize
		{	
			get { return character.Building != null ? character.Building.GridSize.x : 0; }
		}
		
		public override void TickIdle(long deltaTime)
		{
			// Attackers are targeted only when VisitMode is not None or a tutorial step is active.
			if (controller.Manager.VisitMode != VisitMode.None || controller.Manager.Player.GetTutorialStep() != -1)
			{
				CharacterModel target = FindNearestCharacter(character.GridPosition, AttackRange, MinAttackRange, true, true);
				
				if (target != null)
				{
					controller.SetAttackTarget(target);
					controller.SetState(CharacterState.Attack);
				}
			}
		}
		
		protected void UpdateBuilding()
		{
			if (character.Building != null)
			{
				// Ranges count from the building center and replace the boosted range set by the
				// base constructor. Level range 4 with width 3 gives 5.5; a minimum range is
				// extended only when positive.
				float halfSize = buildingSize * 0.5f;
				
				AttackRange		= character.LevelData.AttackRange;
				AttackRange		+= halfSize;
				
				MinAttackRange	= character.LevelData.MinAttackRange > 0 ? character.LevelData.MinAttackRange + halfSize : character.LevelData.MinAttackRange;
				
				character.SetGridPosition(character.Building.CenterPosition);
			}
		}

		protected override void OnCharacterChange(BaseModel.ModelObject m, string changed, object args)
		{
			if (changed == "building")
				UpdateBuilding();
		}

		protected override void OnTownDamage(DamageInfo info)
		{
			// Once the guarded building is destroyed, town damage is no longer observed.
			if (character.Building.HitPoints == 0)
				character.Town.Changed -= OnTownChange;
		}
	}
}
