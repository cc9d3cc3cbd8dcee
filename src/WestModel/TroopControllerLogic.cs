/*
 * Drives troops on both sides. Idle troops either wait out a random delay and then wander or
 * shuffle, or look for work: attackers search the whole town, and defenders guard an area derived
 * from deployment, camp or position. While moving, troops scan around a rally point during a
 * command, switch to Attack when able, and chase characters or look for nearby enemies. Damage to
 * the troop, or for idle defenders damage inside their area, triggers retaliation. forceTarget
 * suppresses chase limits, retaliation and retargeting.
 */
using System;
using System.Collections.Generic;
using BaseModel;

namespace WestModel
{
	public class TroopControllerLogic : ControllerLogic
	{
		/// <summary>
		/// Set from OnAttackTarget; cleared on arrival without a target and after a rally retarget.
		/// </summary>
		protected bool forceTarget;
		protected GridPosition defensePosition;
		protected float defenseRange;
		/// <summary>
		/// Distance to the chased target at the previous move tick.
		/// </summary>
		protected float prevDistance;
		/// <summary>
		/// Countdown in deltaTime units; zero means not waiting, so the idle tick looks for work.
		/// </summary>
		protected float IdleWaitTime;
		
		public TroopControllerLogic(CharacterControllerModel controller) : base(controller)
		{}
		
		protected BuildingModel Camp
		{
			get { return character.Building; }
			set { character.SetBuilding(value); }
		}

		public override void TickIdle(long deltaTime)
		{
			// Defenders cancel any wait once an attacker is inside their defense area.
			if (!character.Attacker)
			{
				UpdateDefenseValues();
				
				CharacterModel target = FindNearestCharacter(defensePosition, defenseRange, 0.0f, true, false);
				
				if (target != null)
				{
					IdleWaitTime = 0;
				}
			}
			
			if (IdleWaitTime != 0)
			{
				IdleWaitTime -= deltaTime;
				
				// On expiry it wanders during VisitMode None or Visit without an idle target, and
				// otherwise shuffles in place.
				if (IdleWaitTime < 0)
				{
					IdleWaitTime = 0;
					DrillModelManager manager = controller.Manager;
					bool isVisiting = (manager.VisitMode == VisitMode.None ||
						manager.VisitMode == VisitMode.Visit);
					
					if (isVisiting && controller.IdleTarget == null)
					{
						MoveToRandomTarget();
					}
					else
					{
						MoveInCurrentPosition();
					}
				}
			}
			else if (character.Attacker)
			{
				TickIdleAttacker();
			}
			else
			{
				TickIdleDefender();
			}
		}
		
		public override void TickMove(long deltaTime)
		{
			if (!controller.Moving)
			{
				if (controller.AttackTarget != null)
				{
					controller.SetState(CharacterState.Attack);
				}
				else
				{
					forceTarget = false;
					controller.SetState(CharacterState.Idle);
				}
			}
			else if (controller.CommandLifeTime > 0 && controller.AttackTarget == null && controller.MoveTarget != null)
			{
				// During a command with no target, it picks up enemies near the move target within
				// the rally charge range.
				CheckPrioritizedEnemyWithinCircle(controller.MoveTarget, rallyChargeRange);
			}
			else if (CanAttack())
			{
				controller.SetState(CharacterState.Attack);
			}
			
			if (controller.AttackTarget is CharacterModel)
			{
				UpdateChase();
			}
			else if (!forceTarget && Camp == null && controller.CommandLifeTime == 0 && controller.Manager.VisitMode != VisitMode.None)
			{
				// Attackers look only within AttackRange; defenders use retargetRange, never
				// longer than chargeRange, while they hold a target.
				float range = character.Attacker ? AttackRange : (controller.AttackTarget != null ? retargetRange : chargeRange);
				CheckEnemy(range);
			}
		}
		
		protected virtual void CheckPrioritizedEnemyWithinCircle(GridPosition center, float radius)
		{
			if (Distance(center, character.GridPosition) <= radius)
			{
				TownObjectModel target = FindNearestPrioritizedTarget(character.GridPosition, center, radius);
				
				if (target != null && target != controller.AttackTarget)
				{
					controller.SetAttackTarget(target, true);
					// Cleared so chasing and retaliation apply to the new target.
					forceTarget = false;
				}
			}
		}
		
		/// <summary>
		/// Skipped for forced targets and deployed troops. Beyond chaseRange the target is dropped;
		/// if the target got farther since the last tick (e.g. 4 to 4.5), MoveToTarget requests a
		/// new attack position.
		/// </summary>
		protected void UpdateChase()
		{
			if (forceTarget || controller.Deployed)
				return;
			float distance = Distance(character.GridPosition, controller.AttackTarget.GridPosition);
			
			if (distance > chaseRange)
			{
				controller.ClearAttackTarget();
				controller.SetState(CharacterState.Idle);
			}
			else if (distance > prevDistance)
			{
				MoveToTarget();
			}
			
			prevDistance = distance;
		}

		public override void OnAttackTarget(bool force)
		{
			if (Camp != null)
				Camp = null;
			
			forceTarget = force;
			
			MoveToTarget();
		}
		
		protected void TickIdleAttacker()
		{
			if (controller.IdleTarget == null && controller.AttackTarget == null)
			{
				// Seeding prevDistance makes UpdateChase's first comparison start from the real
				// distance.
				TownObjectModel target = FindNearestTarget(character.GridPosition, float.MaxValue, 0);
				
				if (target != null)
				{
					GridPosition targetPosition;
					if (target is BuildingModel)
						targetPosition = ((BuildingModel)target).CenterPosition;
					else
						targetPosition = target.GridPosition;
					
					prevDistance = Distance(character.GridPosition, targetPosition);
					
					controller.SetAttackTarget(target, false);
				}
			}
		}
		
		/// <summary>
		/// Deployed troops defend everywhere from where they stand. Camped troops defend the camp
		/// center with its defense range plus half its width (6 and width 4 give 8). Others use
		/// their own position and chargeRange.
		/// </summary>
		protected void UpdateDefenseValues()
		{
			if (controller.Deployed)
			{
				defensePosition	= new GridPosition(character.GridPosition);
				defenseRange	= float.MaxValue;
			}
			else if (Camp != null)
			{
				float buildingSize = Camp.Data.GridSize.x * 0.5f;
				
				defensePosition = new GridPosition(Camp.CenterPosition);
				defenseRange	= Camp.LevelData.DefenseRange + buildingSize;
			}
			else
			{
				defensePosition = new GridPosition(character.GridPosition);
				defenseRange	= chargeRange;
			}
		}
		
		protected void TickIdleDefender()
		{
			if (controller.IdleTarget != null)
			{
				IdleWaitTime = GetRandom() * 3000 + 3000;
				return;
			}
			
			if (controller.WaypointMode != WaypointMode.None)
			{
				controller.MoveToWaypoint();
				return;
			}
			
			DrillModelManager manager = controller.Manager;
			// Defenders search for attackers only in the manager's Defending state; otherwise they
			// just wait 3000 plus GetRandom()*3000.
			bool isAttacking = manager.State == DrillModelManagerState.Defending;
			
			if (isAttacking)
			{
				UpdateDefenseValues();
				
				CharacterModel target = FindNearestCharacter(defensePosition, defenseRange, 0.0f, true, false);
				
				if (target != null)
				{
					prevDistance = Distance(character.GridPosition, target.GridPosition);
					controller.SetAttackTarget(target, false);
				}
				else
				{
					IdleWaitTime = GetRandom() * 3000 + 3000;
				}
			}
			else if (manager.VisitMode == VisitMode.None || manager.VisitMode == VisitMode.Visit)
			{
				IdleWaitTime = GetRandom() * 3000 + 3000;
			}
		}
		
		/// <summary>
		/// Ignored while forced or while already fighting a character, and for instigators that are
		/// buildings, garrisoned, barrels or dead. For a camped defender, only direct effects
		/// count, and all controllable non-shaman defenders of that camp, itself included, are set
		/// on the instigator. Otherwise, an attacker attacking a building alerts attackers within
		/// BattleInterruptRange first, then targets the instigator.
		/// </summary>
		protected override void OnTakeDamage(DamageInfo info)
		{
			if (forceTarget)
				return;
			
			if (controller.AttackTarget is CharacterModel)
				return;
			
			TownObjectModel instigator = info.Instigator;
			
			if (instigator != null)
			{
				if (instigator is CharacterModel)
				{
					CharacterModel ai = instigator as CharacterModel;
					
					if (ai.Building != null || ai.Type == CharacterType.Barrel || ai.HitPoints <= 0)
					{
						return;
					}
				}
				
				if (instigator is BuildingModel)
				{
					return;
				}
				
				if (!character.Attacker && Camp != null)
				{
					if (info.EffectType == EffectType.Direct)
						AlertCamp(Camp, instigator);
				}
				else
				{
					if (controller.AttackTarget is BuildingModel &&
						character.CharacterController.State == CharacterState.Attack &&
						character.Attacker)
					{
						AlertFriends(instigator, character.GridPosition, character.Manager.GameEconomyData.BattleInterruptRange);
					}
					
					controller.SetAttackTarget(instigator, false);
				}
			}
		}
		
		protected override void OnTownDamage(DamageInfo info)
		{
			// Only idle, living troops react, and only when the damaged object lies inside the
			// defense area.
			if (controller.State != CharacterState.Idle || character.HitPoints == 0)
				return;
			
			GridPosition targetPosition;
			
			if (info.Target is BuildingModel)
			{
				BuildingModel building = info.Target as BuildingModel;
				targetPosition = building.CenterPosition;
			}
			else
			{
				targetPosition = info.Target.GridPosition;
			}
			
			UpdateDefenseValues();
			
			if (Distance(targetPosition, defensePosition) <= defenseRange)
				OnTakeDamage(info);
		}
		
		protected void AlertFriends(TownObjectModel instigator, GridPosition center, float radius)
		{
			// Selects attackers; apart from self, shamans and bigfoots, each gets the instigator
			// as a forced target.
			List<CharacterModel> friends = FindCharactersWithinCircle(center, radius, true, false);
			
			for (int i = 0; i < friends.Count; i++)
			{
				CharacterModel t = friends[i];
				
				if (t != character && friends[i].Type != CharacterType.Shaman && friends[i].Type != CharacterType.Bigfoot)
					friends[i].CharacterController.SetAttackTarget(instigator, true);
			}
		}
		
		protected void AlertCamp(BuildingModel camp, TownObjectModel instigator)
		{
			controller.Debug.Log("AlertCamp " + (instigator as CharacterModel).Type);
			ModelList<CharacterModel> characters = character.Town.Characters;
			
			for (int i = 0; i < characters.Count; i++)
			{
				CharacterModel t = characters[i];
				
				if (!t.Attacker && t.Building == camp && t.CanControl && t.Type != CharacterType.Shaman)
					t.CharacterController.SetAttackTarget(instigator, false);
			}
		}
	}
}
