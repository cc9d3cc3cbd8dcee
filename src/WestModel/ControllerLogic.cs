/*
 * Base behaviour for character AI: the controller calls TickIdle, TickMove or TickAttack according
 * to the character's state. Subclasses override these hooks and reuse the shared targeting,
 * movement and distance helpers. The constructor derives the attack, charge, retarget, rally and
 * chase ranges once. It also subscribes to the character's change events and, for defenders, the
 * town's, which feed OnTakeDamage and OnTownDamage. Searches that rank by path length share one
 * cached path result, and town attack slots and movement spots are released before new ones are
 * taken.
 */
using System;
using System.Collections.Generic;
using BaseModel;

namespace WestModel
{
	public abstract class ControllerLogic
	{
		protected CharacterControllerModel controller;
		protected CharacterModel character;
		/// <summary>
		/// Integer cell of the last cached path start; with lastPathFindTarget and lastPathDistance
		/// it forms the single-entry cache used by PathDistance.
		/// </summary>
		protected GridPosition lastPathFindPosition = new GridPosition();
		protected GridPosition lastPathFindTarget = new GridPosition();
		protected float chargeRange;
		protected float retargetRange;
		protected float rallyChargeRange;
		protected float chaseRange;
		/// <summary>
		/// Town attack slot reserved by this character, or null; ClearAttackPosition frees it
		/// before a new one is requested.
		/// </summary>
		protected GridPosition attackPosition;
		/// <summary>
		/// Movement spot reserved by the last MoveToRandomTarget call; released before wandering
		/// again or heading for a target.
		/// </summary>
		protected GridPosition lastRandomPosition;
		protected bool moveDirectly;
		protected float lastPathDistance;
		
		public ControllerLogic(CharacterControllerModel controller)
		{
			this.controller	= controller;
			this.character	= controller.Character;
			
			character.Changed += OnCharacterChange;
			
			if (!character.Attacker)
				character.Town.Changed += OnTownChange;
			
			CharacterLevelData levelData = character.LevelData;
			GameEconomyData economyData = character.Manager.GameEconomyData;
			
			// The controller's boost is added and the result is clamped to at least 0.5, e.g. a
			// level range of 1 with a boost of -0.8 gives 0.5 rather than 0.2.
			AttackRange		= Math.Max(levelData.AttackRange + controller.RangeBoost, 0.5f);
			MinAttackRange	= levelData.MinAttackRange;
			
			// Charge range is never shorter than the attack range, so targets already hittable are
			// always noticed.
			chargeRange		= Math.Max(AttackRange, economyData.MinTroopChargeRange);
			retargetRange	= economyData.MinTroopChargeRange;
			rallyChargeRange = economyData.RallyFlagChargeRange;
			// Attackers chase without limit; defenders give up beyond their level's chase range
			// (see TroopControllerLogic.UpdateChase).
			chaseRange		= character.Attacker ? float.MaxValue : levelData.ChaseRange;
			
			// set bandit preferred target
			if (character.Type == CharacterType.Bandit)
				controller.SetPreferredTarget(TargetType.Currency);
			
			// set big foot preferred target
			if (character.Type == CharacterType.Bigfoot)
				controller.SetPreferredTarget(TargetType.Buildings);
		}

		public float AttackRange { get; set; }
		public float MinAttackRange { get; set; }
		public bool IsPacified { get; protected set; }

		public virtual void TickIdle(long deltaTime) {}

		public virtual void TickMove(long deltaTime)
		{
			if (!controller.Moving)
				controller.SetState(CharacterState.Idle);
		}

		/// <summary>
		/// Drops the target and goes idle as soon as CanAttack fails, e.g. when pacified or when
		/// the target leaves range.
		/// </summary>
		public virtual void TickAttack(long deltaTime)
		{
			if (!CanAttack())
			{
				controller.ClearAttackTarget();
				controller.SetState(CharacterState.Idle);
			}
		}
		
		/// <summary>
		/// Frees the reserved slot in the town so others can take it; does nothing when none is
		/// held.
		/// </summary>
		public void ClearAttackPosition()
		{
			if (attackPosition != null)
			{
				character.Town.FreeAttackPosition(attackPosition);
				attackPosition = null;
			}
		}
		
		public virtual void OnAttackTarget(bool force) {}
		
		protected virtual void OnTakeDamage(DamageInfo info) {}
		
		protected virtual void OnTownDamage(DamageInfo info) {}
		
		/// <summary>
		/// Candidates are attackable buildings plus all vegetation. Up to 16 random picks are tried
		/// until the town returns a free movement spot near one. The spot is remembered so the next
		/// call can release it, shifted by GetRandom() on x and 0.25 on y, and clamped to the
		/// unlocked area's maximum bounds. If every pick fails, no move is issued.
		/// </summary>
		public void MoveToRandomTarget()
		{
			if (lastRandomPosition != null)
				character.Town.ReleaseTownMovementPosition(lastRandomPosition);
			
			List<TownObjectModel> objects = new List<TownObjectModel>();
			
			for (int i = 0; i < character.Town.Buildings.Count; i++)
			{
				if (character.Town.Buildings[i].CanBeAttacked)
				{
					BuildingModel b = character.Town.Buildings[i];
					objects.Add(b);
				}
			}
			
			for (int i = 0; i < character.Town.Vegetations.Count; i++)
			{
				VegetationModel v = character.Town.Vegetations[i];
				objects.Add(v);
			}
			
			GridPosition target = null;
			// random position around random town object
			for (int i = 0, l = 16; i < l; i++)
			{
				int ri = character.Random.Next(objects.Count);
				TownObjectModel o = objects[ri];
				GridPosition p = character.Town.FindTownMovementPosition(o.GridPosition);
				
				if (p != null)
				{
					target = p;
					break;
				}
			}
			
			if (target != null)
			{
				lastRandomPosition = target;
				float toX = Math.Min(target.x + GetRandom(), character.Town.unlockedTownAreaBounds.MaxX);
				float toY = Math.Min(target.y + 0.25f, character.Town.unlockedTownAreaBounds.MaxY);
				
				controller.MoveTo(new GridPosition(toX, toY), moveDirectly);
			}
		}
		
		public void SetPacified(bool isPacified)
		{
			IsPacified = isPacified;
		}
		
		/// <summary>
		/// When already in range it switches to Attack instead of moving. Otherwise it releases any
		/// held slot and random spot and reserves a new attack slot around the target for the
		/// current AttackRange.
		/// </summary>
		protected void MoveToTarget()
		{
			if (IsInRange())
			{
				controller.SetState(CharacterState.Attack);
				return;
			}
			
			TownObjectModel target = controller.AttackTarget;
			
			ClearAttackPosition();
			
			if (lastRandomPosition != null)
				character.Town.ReleaseTownMovementPosition(lastRandomPosition);
			
			if (target != null)
			{
				attackPosition = character.Town.GetAttackPosition(character.GridPosition, target, AttackRange);
				
				// Offsets the goal by GetRandom()*0.5 on each axis, so the move target differs
				// from the slot's exact point.
				attackPosition.x += GetRandom() * 0.5f;
				attackPosition.y += GetRandom() * 0.5f;
			}
			
			controller.MoveTo(attackPosition, moveDirectly);
		}
		
		/// <summary>
		/// The position is floored to whole cell coordinates and GetRandom() is added on each axis;
		/// the move is always direct.
		/// </summary>
		protected void MoveInCurrentPosition()
		{
			GridPosition p = new GridPosition(character.GridPosition);
			p.x = (float)Math.Floor(p.x) + GetRandom();
			p.y = (float)Math.Floor(p.y) + GetRandom();
			
			controller.MoveTo(p, true);
		}
		
		/// <summary>
		/// Takes the nearest living character of the opposite side within range, ranked by path
		/// length, and switches only when it differs from the current target.
		/// </summary>
		protected virtual void CheckEnemy(float range)
		{
			CharacterModel character = FindNearestCharacter(this.character.GridPosition, range, 0.0f, !this.character.Attacker, false);
			
			if (character != null && character != controller.AttackTarget)
				controller.SetAttackTarget(character);
		}
		
		/// <summary>
		/// Requires a non-null AttackTarget. Buildings are measured from their center with half
		/// their width added: AttackRange 2 and width 3 give 3.5. A character target gets one extra
		/// unit while in Attack, so an ongoing attack lasts until the target is beyond
		/// AttackRange+1. Distances at or below MinAttackRange fail.
		/// </summary>
		protected bool IsInRange()
		{
			GridPosition targetPosition;
			float range;
			
			if (controller.AttackTarget is BuildingModel)
			{
				BuildingModel building = controller.AttackTarget as BuildingModel;
				targetPosition = building.CenterPosition;
				range = AttackRange + building.GridSize.x * 0.5f;
			}
			else
			{
				targetPosition = controller.AttackTarget.GridPosition;
				range = AttackRange;
				
				if (controller.State == CharacterState.Attack)
					range += 1;
			}
			
			float distance = Distance(this.character.GridPosition, targetPosition);
			
			if (distance <= range && distance > MinAttackRange)
				return true;
			
			return false;
		}

		/// <summary>
		/// A building counts as attackable once the Attack state is entered, regardless of
		/// distance, and never before. Callers such as TroopControllerLogic.TickMove therefore do
		/// not switch early for buildings. Character targets go through IsInRange.
		/// </summary>
		protected bool CanAttack()
		{
			TownObjectModel target = controller.AttackTarget;
			
			if (target == null || IsPacified)
				return false;
			
			// allow troops attack buildings from sides
			if (target is BuildingModel && controller.State == CharacterState.Attack)
				return true;
			
			if (target is CharacterModel)
				return IsInRange();

			return false;
		}

		protected float GetRandom()
		{
			return controller.GetRandom();
		}

		/// <summary>
		/// Each path node counts as half a unit, e.g. 10 nodes give 5. Results are cached by the
		/// integer cells of both ends, so repeat queries between the same cells skip FindPath.
		/// Paths of one node or fewer use straight-line distance and are not cached.
		/// </summary>
		protected float PathDistance(GridPosition from, GridPosition to)
		{
			if (lastPathFindPosition != null && (int)from.x == lastPathFindPosition.x && (int)from.y == lastPathFindPosition.y &&
				(int)to.x == lastPathFindTarget.x && (int)to.y == lastPathFindTarget.y)
				return lastPathDistance;
			
			List<GridPosition> path = character.Town.FindPath(from, to);
			
			float pd = path.Count * 0.5f;
			
			if (path.Count <= 1)
			{
				pd = Distance(from, to);
			}
			else
			{
				lastPathFindPosition.x = (int)from.x;
				lastPathFindPosition.y = (int)from.y;
				
				lastPathFindTarget.x = (int)to.x;
				lastPathFindTarget.y = (int)to.y;
				
				lastPathDistance = pd;
			}
			
			return pd;
		}
		
		/// <summary>
		/// Straight-line distance is a lower bound. If it already reaches currentMin the building
		/// cannot win, so pathfinding is skipped. A path shorter than the straight line, or of one
		/// node or fewer, is replaced by the straight-line distance.
		/// </summary>
		protected float PathDistanceToBuilding(GridPosition from, BuildingModel to, float currentMin)
		{
			float distance = Distance(from, to.CenterPosition);
			if (distance >= currentMin)
				return distance;
			
			List<GridPosition> path = character.Town.FindPathToBuilding(from, to);
			
			float pathDistance = path.Count * 0.5f;
			if (path.Count <= 1 || pathDistance < distance)
				pathDistance = distance;
			
			return pathDistance;
		}
		
		protected float Distance(GridPosition from, GridPosition to)
		{
			FixedPoint xd = from.x - to.x;
			FixedPoint yd = from.y - to.y;
			
			return (float)FixedPoint.Sqrt(xd * xd + yd * yd);
		}
		
		/// <summary>
		/// Takes the nearest living character on the side given by attacker, excluding own and
		/// shamans. Candidates outside range, inside minRange, or whose straight distance already
		/// exceeds the best are skipped before pathfinding. Guard mode ranks by straight distance
		/// only, and the ranking value is never below it.
		/// </summary>
		protected CharacterModel FindNearestFriendly(CharacterModel own, float range, float minRange, bool attacker, bool guard)
		{
			ModelList<CharacterModel> characters = character.Town.Characters;
			
			if (characters == null || IsPacified)
				return null;
			
			CharacterModel target = null;
			float minDistance = float.MaxValue;
			
			for (int i = 0; i < characters.Count; i++)
			{
				CharacterModel t = characters[i];
				
				if (own == t || t.Attacker != attacker || t.HitPoints == 0 || t.Type == CharacterType.Shaman)
					continue;
				
				float d = Distance(own.GridPosition, t.GridPosition);
				
				if (d > range || d > minDistance || d < minRange)
					continue;
				
				float pd = (guard ? d : PathDistance(own.GridPosition, t.GridPosition));
				if (pd < d)
					pd = d;
				if (pd < minDistance)
				{
					minDistance = pd;
					target = t;
				}
			}
			
			return target;
		}

		/// <summary>
		/// Same ranking as FindNearestFriendly, measured from an arbitrary position and without
		/// excluding anyone by type.
		/// </summary>
		protected CharacterModel FindNearestCharacter(GridPosition position, float range, float minRange, bool attacker, bool guard)
		{
			ModelList<CharacterModel> characters = character.Town.Characters;
			
			if (characters == null || IsPacified)
				return null;
			
			CharacterModel target = null;
			float minDistance = float.MaxValue;
			
			for (int i = 0; i < characters.Count; i++)
			{
				CharacterModel t = characters[i];
				
				if (t.Attacker != attacker || t.HitPoints == 0)
					continue;
				
				float d = Distance(position, t.GridPosition);
				
				if (d > range || d > minDistance || d < minRange)
					continue;
				
				float pd = (guard ? d : PathDistance(position, t.GridPosition));
				if (pd < d)
					pd = d;
				if (pd < minDistance)
				{
					minDistance = pd;
					target = t;
				}
			}
			
			return target;
		}
		
		/// <summary>
		/// A candidate must lie within range of both center and position; there is no minimum
		/// range.
		/// </summary>
		protected CharacterModel FindNearestCharacterWithinCircle(GridPosition position, GridPosition center, float range, bool attacker, bool guard)
		{
			ModelList<CharacterModel> characters = character.Town.Characters;
			
			if (characters == null || IsPacified)
				return null;
			
			CharacterModel target = null;
			float minDistance = float.MaxValue;
			
			for (int i = 0; i < characters.Count; i++)
			{
				CharacterModel t = characters[i];
				
				if (t.Attacker != attacker || t.HitPoints == 0 || Distance(center, t.GridPosition) > range)
					continue;
				
				float d = Distance(position, t.GridPosition);
				
				if (d > range || d > minDistance)
					continue;
				
				float pd = (guard ? d : PathDistance(position, t.GridPosition));
				if (pd < d)
					pd = d;
				if (pd < minDistance)
				{
					minDistance = pd;
					target = t;
				}
			}
			
			return target;
		}
		
		/// <summary>
		/// Returns every living character of the given side within range, unsorted. Returns null,
		/// not an empty list, when pacified or when the town has no character list.
		/// </summary>
		protected List<CharacterModel> FindCharactersWithinCircle(GridPosition position, float range, bool attacker, bool guard)
		{
			ModelList<CharacterModel> characters = character.Town.Characters;
			
			if (characters == null || IsPacified)
				return null;
			
			List<CharacterModel> result = new List<CharacterModel>();
			
			for (int i = 0; i < characters.Count; i++)
			{
				CharacterModel t = characters[i];
				
				if (t.Attacker != attacker || t.HitPoints == 0 || Distance(position, t.GridPosition) > range)
					continue;
				
				result.Add(t);
			}
			
			return result;
		}

		/// <summary>
		/// Healable means alive and below max hit points. With rejectOwnType the first pass skips
		/// own's type; if it finds nothing, the search is repeated once allowing it. Ranking always
		/// uses path distance.
		/// </summary>
		protected CharacterModel FindNearestHealable(CharacterModel own, float range, bool attacker, bool rejectOwnType)
		{
			ModelList<CharacterModel> characters = character.Town.Characters;
			
			if (characters == null || IsPacified)
				return null;
			
			CharacterModel target = null;
			float minDistance = float.MaxValue;
			
			for (int i = 0; i < characters.Count; i++)
			{
				CharacterModel t = characters[i];
				
				if (own == t || t.Attacker != attacker || t.HitPoints == 0 ||
					t.HitPoints == t.MaxHitPoints || (rejectOwnType && t.Type == own.Type))
					continue;
				
				float d = Distance(own.GridPosition, t.GridPosition);
				
				if (d > range || d > minDistance)
					continue;
				
				float pd = PathDistance(own.GridPosition, t.GridPosition);
				
				if (pd < d)
					pd = d;
				
				if (pd < minDistance)
				{
					minDistance = pd;
					target = t;
				}
			}
			
			if (target == null && rejectOwnType)
				return FindNearestHealable(own, range, attacker, false);
			
			return target;
		}

		/// <summary>
		/// Skips destroyed buildings, roadblocks, buildings that cannot be attacked and, when
		/// guarded is set, unguarded ones. Passing minDistance lets buildings that cannot beat the
		/// best skip pathfinding.
		/// </summary>
		protected BuildingModel FindNearestBuilding(GridPosition position, float range, bool guarded = false)
		{
			BuildingModel target = null;
			float minDistance = float.MaxValue;
			ModelList<BuildingModel> buildings = character.Town.Buildings;
			
			for (int i = 0; i < buildings.Count; i++)
			{
				BuildingModel building = buildings[i];
				
				if (building.HitPoints == 0 || building.Type == BuildingType.Roadblock || !building.CanBeAttacked || (guarded && building.Guard == null))
					continue;
				
				float d = PathDistanceToBuilding(position, building, minDistance);
				
				if (d <= range && d < minDistance)
				{
					minDistance = d;
					target = building;
				}
			}
			
			return target;
		}
		
		/// <summary>
		/// Building centers must lie within range of center; the distance from position only ranks
		/// candidates and is not bounded.
		/// </summary>
		protected BuildingModel FindNearestBuildingWithinCircle(GridPosition position, GridPosition center, float range, bool guarded = false)
		{
			BuildingModel target = null;
			float minDistance = float.MaxValue;
			ModelList<BuildingModel> buildings = character.Town.Buildings;
			
			for (int i = 0; i < buildings.Count; i++)
			{
				BuildingModel building = buildings[i];
				
				if (building.HitPoints == 0 || building.Type == BuildingType.Roadblock || !building.CanBeAttacked || (guarded && building.Guard == null) ||
					Distance(center, building.CenterPosition) > range)
					continue;
				
				float d = PathDistanceToBuilding(position, building, minDistance);
				
				if (d < minDistance)
				{
					minDistance = d;
					target = building;
				}
			}
			
			return target;
		}

		/// <summary>
		/// Considers living buildings in range that have a producer or storage, in tiers: a storage
		/// of the preferred currency, then any producer or storage of it, then any storage, then
		/// anything else. The nearer building wins within a tier, and once a higher tier is found,
		/// lower-tier buildings are skipped. Example: A with a matching storage at 10 and B with
		/// only a matching producer at 3 yield A in either order.
		/// </summary>
		protected BuildingModel FindCurrencyBuilding(GridPosition position, float range, CurrencyType preferredCurrency)
		{
			BuildingModel target = null;
			float minDistance = float.MaxValue;
			bool hasStorage = false;
			bool hasCurrency = false;
			bool hasAnyStorage = false;
			ModelList<BuildingModel> buildings = character.Town.Buildings;
			
			for (int i = 0; i < buildings.Count; i++)
			{
				BuildingModel building = buildings[i];
				
				if (building.HitPoints == 0)
					continue;
				
				if (building.Producer == null && building.Storages.Count == 0)
					continue;
				
				float d = PathDistanceToBuilding(position, building, minDistance);
				
				if (d > range)
					continue;
				
				if (HasStorage(building, preferredCurrency) && (!HasStorage(target, preferredCurrency) || d < minDistance))
				{
					controller.Debug.Log("building has preferred storage and nearest doesn't or is further");
					
					target = building;
					minDistance = d;
					hasStorage = true;
					continue;
				}
				
				if (hasStorage)
					continue;
				
				if (HasCurrency(building, preferredCurrency) && (!HasCurrency(target, preferredCurrency) || d < minDistance))
				{
					controller.Debug.Log("building has preferred currency and nearest doesn't or is further");
					
					target = building;
					minDistance = d;
					hasCurrency = true;
					continue;
				}
				
				if (hasCurrency)
					continue;
				
				if (HasStorage(building, CurrencyType.None) && (!HasStorage(target, CurrencyType.None) || d < minDistance))
				{
					controller.Debug.Log("building has any storage and nearest doesn't or is further");
					target = building;
					minDistance = d;
					hasAnyStorage = true;
					continue;
				}
				
				if (hasAnyStorage)
					continue;
				
				if (d < minDistance)
				{
					controller.Debug.Log("nearest is further");
					
					target = building;
					minDistance = d;
				}
			}
			
			return target;
		}

		/// <summary>
		/// CurrencyType.None matches any producer or storage.
		/// </summary>
		protected bool HasCurrency(BuildingModel building, CurrencyType currency)
		{
			if (building == null)
				return false;
			
			if (building.Producer != null)
			{
				if (currency == CurrencyType.None || building.Producer.Type == currency)
					return true;
			}
			
			return HasStorage(building, currency);
		}

		protected bool HasStorage(BuildingModel building, CurrencyType currency)
		{
			if (building != null)
			{
				for (int i = 0; i < building.Storages.Count; i++)
				{
					if (currency == CurrencyType.None || building.Storages[i].Type == currency)
						return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// A Currency or Buildings preference is tried first and falls through when nothing is
		/// found. A Troops preference returns the nearest enemy character if any. Otherwise the
		/// nearer of the nearest enemy character and nearest building wins by straight-line
		/// distance, with ties going to the character.
		/// </summary>
		protected TownObjectModel FindNearestTarget(GridPosition position, float range, float minRange)
		{
			if (controller.PreferredTarget == TargetType.Currency)
			{
				BuildingModel currencyTarget = FindCurrencyBuilding(position, range, controller.PreferredCurrency);
				if (currencyTarget != null)
					return currencyTarget;
			}
			
			if (controller.PreferredTarget == TargetType.Buildings)
			{
				BuildingModel building = FindNearestBuilding(position, range);
				if (building != null)
					return building;
			}
			
			CharacterModel ch = FindNearestCharacter(position, range, minRange, !character.Attacker, false);
			
			if (controller.PreferredTarget == TargetType.Troops && ch != null)
				return ch;
			
			BuildingModel b = FindNearestBuilding(position, range);
			
			if (ch == null)
				return b;
			if (b == null)
				return ch;
			
			float chd = Distance(position, ch.GridPosition);
			float bd = Distance(position, b.CenterPosition);
			
			return chd <= bd ? ch : b;
		}
		
		/// <summary>
		/// Enemy characters in the circle always beat buildings, and only guarded buildings are
		/// considered.
		/// </summary>
		protected TownObjectModel FindNearestPrioritizedTarget(GridPosition position, GridPosition center, float range)
		{
			CharacterModel character = FindNearestCharacterWithinCircle(position, center, range, !this.character.Attacker, false);
			
			if (character != null)
				return character;
			
			BuildingModel building = FindNearestBuildingWithinCircle(position, center, range, true);
			
			return building;
		}
		
		/// <summary>
		/// Positive damage reaches OnTakeDamage. At zero hit points both subscriptions are dropped
		/// and the target is cleared, so a dead character stops reacting.
		/// </summary>
		protected virtual void OnCharacterChange(BaseModel.ModelObject m, string changed, object args)
		{
			if (changed == "hitpoints")
			{
				DamageInfo info = args as DamageInfo;
				
				if (info != null && info.Damage > 0)
					OnTakeDamage(info);
				
				if (character.HitPoints == 0)
				{
					character.Changed -= OnCharacterChange;
					character.Town.Changed -= OnTownChange;
					controller.ClearAttackTarget();
				}
			}
		}
		
		/// <summary>
		/// Attackers ignore town events; positive "damage" events go to OnTownDamage.
		/// </summary>
		protected void OnTownChange(BaseModel.ModelObject m, string changed, object args)
		{
			if (character.Attacker)
				return;
			
			if (changed == "damage")
			{
				DamageInfo info = args as DamageInfo;
				
				if (info != null && info.Damage > 0)
					OnTownDamage(info);
			}
		}
	}
}
