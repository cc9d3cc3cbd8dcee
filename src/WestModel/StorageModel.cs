/*
 * Holds one currency's stored amount and capacity, and splits the amount into loot and looted
 * according to the linked building's remaining health. Loot is recomputed on Start and on
 * SetAmount, but not when the capacity or the building changes. Storages compare by capacity
 * alone.
 */
namespace WestModel {
	using System;
	using BaseModel;
	using Newtonsoft.Json;

	public class StorageModel : DrillModelObject, IComparable<StorageModel> {

		public StorageModel() {
		}

		public StorageModel(CurrencyType type) {
			Type = type;
		}

		public CurrencyType Type { get; set; }
		public int Amount { get; set; }
		public int Capacity { get; set; }
		[JsonIgnore]
		public int Loot { get; protected set; }
		[JsonIgnore]
		public int Looted { get; protected set; }
		[JsonIgnore]
		public BuildingModel Building { get; protected set; }

		public override void Start() {
			base.Start();
			CalculateLoot();
		}

		public override bool IsValid() {
			if (Amount > Capacity) {
				Debug.LogWarning("Storage amount " + Amount + ", capacity " + Capacity);
			}
			return Type != CurrencyType.None;
		}

		public void SetBuilding(BuildingModel building) {
			Building = building;
		}

		public void SetAmount(int amount) {
			Amount = amount;
			CalculateLoot();
			NotifyChange("amount");
		}

		public void SetCapacity(int capacity) {
			Capacity = capacity;
		}

		public int CompareTo(StorageModel other) {
			if (Capacity < other.Capacity) {
				return -1;
			}

			if (Capacity > other.Capacity) {
				return 1;
			}
			return 0;
		}

		protected void OnBuildingChange(BaseModel.ModelObject m, string changed, object args) {
			
		}

		/// <summary>
		/// Loot rounds up: 100 stored at 250 of 1000 hit points gives 25 loot and 75 looted. With
		/// no building, all of the amount is loot and Looted keeps its previous value.
		/// </summary>
		protected void CalculateLoot() {
			if (Building != null) {
				float f = Building.HitPoints / (float)Building.MaxHitPoints;
				Loot = (int)Math.Ceiling(Amount * f);
				Looted = Amount - Loot;
			} else {
				Loot = Amount;
			}
		}
	}
}
