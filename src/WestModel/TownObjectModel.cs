using Newtonsoft.Json;

namespace WestModel
{
	/// <summary>
	/// Data structure class used to convey damage information.
	/// </summary>
	public class DamageInfo
	{
		/// <summary>
		/// The town object that receives the damage.
		/// </summary>
		public TownObjectModel Target;
		
		/// <summary>
		/// The amount of damage or toolbox damage.
		/// </summary>
		public int Damage;
		
		/// <summary>
		/// The town object that gave the damage by hitting the target.
		/// </summary>
		public TownObjectModel Instigator;
		public EffectType EffectType;
		
		public DamageInfo(TownObjectModel target, int damage, TownObjectModel instigator, EffectType effectType = EffectType.Direct)
		{
			this.Target = target;
			this.Damage = damage;
			this.Instigator = instigator;
			this.EffectType = effectType;
		}
	}

	
	/// <summary>
	/// Model for any object that can appear in the town.
	/// </summary>
	public class TownObjectModel : DrillModelObject
	{
		/// <summary>
		/// Position of the object in town grid.
		/// </summary>
		public GridPosition GridPosition { get; set; }
		
		/// <summary>
		/// Number of hit point of this object.
		/// </summary>
		public int HitPoints { get; set; }

		/// <summary>
		/// Max hit points of this object. Not implemented.
		/// </summary>
		[JsonIgnore]
		public virtual int MaxHitPoints
		{
			get{ return 0; }
		}
		
		protected int HpBoost = 0;
		
		/// <summary>
		/// Size of the object.
		/// </summary>
		[JsonIgnore]
		public GridSize GridSize { get; protected set; }
		
		/// <summary>
		/// Reference of the Town model.
		/// </summary>
		[JsonIgnore]
		public TownModel Town { get; protected set; }
		
		/// <summary>
		/// Has the object been requested to destroy by calling ToolBox or DestroyImmediate, but not yet destroyed.
		/// </summary>
		[JsonIgnore]
		public bool DestroyPending { get; protected set; }

		/// <summary>
		/// Initialize the town object; sets grid position.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			
			GridPosition = new GridPosition();
		}
		
		/// <summary>
		/// Check if the object is still attached to a valid town model.
		/// </summary>
		public override bool IsValid()
		{
			return (Town != null);
		}
		
		/// <summary>
		/// Should only be used by town model to set the reference.
		/// </summary>
		public void SetTown(TownModel town)
		{
			Town = town;
		}
		
		/// <summary>
		/// Sets grid position and notifies controller about this change.
		/// </summary>
		public void SetGridPosition(GridPosition gridPosition)
		{
			SetGridPosition(gridPosition.x, gridPosition.y);
		}
		
		/// <summary>
		/// Sets grid position and notifies controller about this change.
		/// </summary>
		public void SetGridPosition(float x, float y)
		{
			GridPosition = new GridPosition(x, y);
			NotifyChange("position");
		}
		
		/// <summary>
		/// Notifies the view if this object becomes the target of a building damage.
		/// </summary>
		public void NotifyTargeted()
		{
			NotifyChange("targeted");
		}
		
		/// <summary>
		/// Apply damage to this object.
		/// </summary>
		public void TakeDamage(int damage, TownObjectModel instigator, EffectType effectType)
		{
			// Dodge only applies while the character is in the Move state, as an integer percent
			// taken off, rounded toward zero. Example: damage 25 with DamageDodge 30 becomes 25 -
			// 750/100 = 25 - 7 = 18.
			if (this is CharacterModel)
			{
				var character = this as CharacterModel;
				if (character.CharacterController.State == CharacterState.Move)
				{
					// moving characters get reduced damage
					damage = damage - ((damage * character.DamageDodge) / 100);
				}
			}

			if (this is BuildingModel)
			{
				var building = this as BuildingModel;
				// A building that cannot be attacked takes no damage at all, so no hitpoints
				// change is notified for it.
				if (!building.CanBeAttacked)
				{
					damage = 0;
				}
			}
			
			// Zero damage sends no notification, so views never see an empty hit. Hit points are
			// clamped at zero, but the DamageInfo still carries the full requested damage, not the
			// amount actually removed.
			if(damage != 0)
			{
				HitPoints = System.Math.Max(HitPoints -damage,0);
				NotifyChange("hitpoints", new DamageInfo(this, damage,instigator, effectType));
			}
			
		}
		
		public void ForceDestroy()
		{
			// Sends the removed amount as damage with a null instigator, and does nothing if the
			// object is already at zero.
			if (HitPoints != 0)
			{
				int deltaHP = HitPoints;
				HitPoints = 0;
				NotifyChange("hitpoints", new DamageInfo(this, deltaHP, null,EffectType.Direct));
			}
		}
		
		/// <summary>
		/// Apply heal to this object.
		/// </summary>
		public void ReceiveHeal(int heal, TownObjectModel instigator, EffectType effectType)
		{
			// Heal is capped at MaxHitPoints, which is 0 in this class, so a subclass must
			// override it or a heal drops hit points to 0. The notified damage is the negated
			// requested heal, even when the cap absorbs part of it.
			HitPoints = System.Math.Min(HitPoints + heal, MaxHitPoints);
			NotifyChange("hitpoints", new DamageInfo(this, -heal,instigator, effectType));
		}
		
		/// <summary>
		/// Sets the hit points. Should only be used by the town model when loading.
		/// </summary>
		public void SetHitPoints(int hitPoints)
		{
			HitPoints = hitPoints;
			NotifyChange("hitpoints");
		}

		public void SetHPBoost(int hpBoost)
		{
			// Only the difference from the previous boost is applied, so calling this again with
			// the same value leaves hit points unchanged. Example: boost 10 then 25 adds 10 and
			// then 15. No clamp is applied, so lowering the boost can push hit points below zero.
			HitPoints += hpBoost - HpBoost;
			HpBoost = hpBoost;
			NotifyChange("hitpoints");
		}

		/// <summary>
		/// Immediately hides this object without notifying the controller.
		/// </summary>
		public void DestroyImmediate()
		{
			// Hit points drop to zero with no notification. A building that cannot be attacked is
			// never marked pending, so it stays in place with zero hit points.
			HitPoints = 0;

			if (this is BuildingModel)
			{
				var building = this as BuildingModel;
				if (building.CanBeAttacked)
				{
					DestroyPending = true;
				}
			}
			else
			{
				DestroyPending = true;
			}
		}
	}

}
