/*
 * A support unit: it seeks wounded allies to heal, otherwise follows the nearest ally, and wanders
 * when visiting without an idle target. While moving, it re-evaluates its target at most once per
 * 1000 deltaTime units. In Attack it keeps a target only while the target is wounded and alive.
 */
using BaseModel;

namespace WestModel
{
	public class ShamanControllerLogic : ControllerLogic
	{
		private float moveUpdate;
		private readonly float moveUpdateTime = 1;
		
		public ShamanControllerLogic(CharacterControllerModel controller) : base(controller)
		{}

		public override void TickIdle(long deltaTime)
		{
			DrillModelManager manager = controller.Manager;
			// True for VisitMode None or Visit.
			bool isVisiting = (manager.VisitMode == VisitMode.None ||
				manager.VisitMode == VisitMode.Visit);
			
			if (isVisiting && controller.IdleTarget == null)
			{
				MoveToRandomTarget();
				return;
			}
			
			if (!UpdateTarget())
			{
				MoveInCurrentPosition();
			}
		}
		
		private bool UpdateTarget()
		{
			// Prefers wounded allies of other types, with its own type as fallback, set with the
			// second argument true. Without one it follows the nearest living non-shaman ally.
			CharacterModel target = FindNearestHealable(character, float.MaxValue, character.Attacker, true);
			
			if (target != null)
			{
				controller.SetAttackTarget(target, true);
				return true;
			}
			
			target = FindNearestFriendly(character, float.MaxValue, 0.0f, character.Attacker, false);
			
			if (target != null)
			{
				controller.SetAttackTarget(target);
				return true;
			}
			
			return false;
		}

		public override void TickMove(long deltaTime)
		{
			moveUpdate += deltaTime;
			
			// Retargeting happens only while moving toward a target still beyond AttackRange;
			// otherwise the timer resets.
			if (controller.Moving &&
				controller.AttackTarget != null && Distance(controller.AttackTarget.GridPosition, character.GridPosition) > AttackRange)
			{
				if (moveUpdate > moveUpdateTime * 1000)
				{
					moveUpdate = 0;
					
					if (UpdateTarget())
						return;
				}
			}
			else
			{
				moveUpdate = 0;
			}
			
			if (!controller.Moving && controller.AttackTarget == null)
			{
				controller.SetState(CharacterState.Idle);
				return;
			}
			
			if (!controller.Moving && controller.AttackTarget != null)
			{
				controller.SetState(CharacterState.Attack);
			}
		}

		public override void TickAttack(long deltaTime)
		{
			if (controller.AttackTarget != null)
			{
				float d = Distance(controller.AttackTarget.GridPosition, character.GridPosition);
				
				// One unit of slack beyond AttackRange before moving closer again.
				if (d > AttackRange + 1)
				{
					MoveToTarget();
					return;
				}
				
				// Healing ends once the target is at full health or dead.
				if (controller.AttackTarget.HitPoints >= controller.AttackTarget.MaxHitPoints ||
					controller.AttackTarget.HitPoints <= 0)
					controller.ClearAttackTarget();
			}
		}

		public override void OnAttackTarget(bool force)
		{
			MoveToTarget();
		}
	}
}
