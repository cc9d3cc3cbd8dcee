using System;

namespace WestModel
{
	/// <summary>
	/// A character's gun. Each shot raises "fire", then lands DamageDelay ms later ("damage"): the
	/// first after FirstDamageInterval, the next ones DamageInterval apart (both in seconds in the
	/// level data). A shot already fired still lands if the owner stops or dies. A shot at a friendly
	/// character heals it instead.
	/// </summary>
	public class Weapon
	{
		protected CharacterModel owner;
		protected int boost;
		protected int buildingBoost;
		protected int troopBoost;
		protected bool firing;
		protected bool shotPending;
		protected long timeToDamage;
		protected TownObjectModel shotTarget;

		public event WeaponEventHandler EventHandler;

		public Weapon(CharacterModel owner)
		{
			this.owner = owner;
		}

		public TownObjectModel Target { get; protected set; }

		public GridPosition TargetPosition { get; protected set; }

		public bool IsBallistic
		{
			get { return owner.LevelData.IsBallistic; }
		}

		public float DamageInterval
		{
			get { return owner.LevelData.DamageInterval; }
		}

		/// <summary>
		/// Time in ms from the last "fire" to its "damage".
		/// </summary>
		public long DamageDelay { get; protected set; }

		public int DamagePerSecond
		{
			get { return Math.Max(owner.LevelData.DamagePerSecond + boost, 0); }
		}

		/// <summary>
		/// Damage per second added to the level data's value; it replaces any earlier boost.
		/// </summary>
		public void SetBoost(int boost)
		{
			this.boost = boost;
		}

		public void SetBuildingBoost(int boost)
		{
			buildingBoost = boost;
		}

		public void SetTroopBoost(int boost)
		{
			troopBoost = boost;
		}

		public void StartFiring(TownObjectModel target)
		{
			if (target == null)
				return;
			bool wasFiring = firing;
			Target = target;
			firing = true;
			if (!wasFiring && !shotPending)
				Fire(owner.LevelData.FirstDamageInterval > 0 ? owner.LevelData.FirstDamageInterval : owner.LevelData.DamageInterval);
		}

		public void StopFiring()
		{
			firing = false;
			Target = null;
		}

		public void Tick(long deltaTime)
		{
			if (!shotPending)
				return;
			timeToDamage -= deltaTime;
			while (shotPending && timeToDamage <= 0)
			{
				shotPending = false;
				Hit(shotTarget);
				if (firing && owner.HitPoints > 0 && Target != null && Target.HitPoints > 0)
				{
					long carry = timeToDamage;
					Fire(owner.LevelData.DamageInterval);
					timeToDamage += carry;
				}
			}
		}

		protected void Fire(float interval)
		{
			shotTarget = Target;
			TargetPosition = Target is BuildingModel ? new GridPosition((Target as BuildingModel).CenterPosition) : new GridPosition(Target.GridPosition);
			DamageDelay = (long)((interval > 0 ? interval : 1f) * 1000f);
			timeToDamage = DamageDelay;
			shotPending = true;
			Raise("fire");
		}

		protected void Hit(TownObjectModel target)
		{
			if (target == null || target.HitPoints <= 0)
				return;
			int dps = DamagePerSecond + (target is BuildingModel ? buildingBoost : troopBoost);
			int amount = (int)(Math.Max(dps, 0) * DamageDelay / 1000);
			CharacterModel character = target as CharacterModel;
			if (character != null && character.Attacker == owner.Attacker)
			{
				target.ReceiveHeal(amount, owner, EffectType.Direct);
			}
			else
			{
				target.TakeDamage(amount, owner, EffectType.Direct);
				if (owner.LevelData.DamageRadius > 0 && owner.Town != null)
					Splash(target, amount);
			}
			Raise("damage");
		}

		/// <summary>
		/// Enemy characters within DamageRadius of the target take the same damage.
		/// </summary>
		protected void Splash(TownObjectModel target, int amount)
		{
			float radius = owner.LevelData.DamageRadius;
			var characters = owner.Town.Characters;
			for (int i = characters.Count - 1; i >= 0; i--)
			{
				if (i >= characters.Count)
					continue;
				CharacterModel other = characters[i];
				if (other == target || other.HitPoints <= 0 || other.Attacker == owner.Attacker)
					continue;
				if (GridPosition.Distance(other.GridPosition, TargetPosition) <= radius)
					other.TakeDamage(amount, owner, EffectType.Direct);
			}
		}

		protected void Raise(string eventType)
		{
			WeaponEventHandler handler = EventHandler;
			if (handler != null)
				handler(this, eventType);
		}
	}
}
