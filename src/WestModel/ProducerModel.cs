/*
 * Stores a currency that builds up over ticks, up to a capacity, and moves it into a currency
 * model when collected. Tick turns Rate times deltaTime into whole units through the Cumulated
 * remainder. Loot and Looted split the stored amount by the building's hit point fraction.
 * SetCurrency must be called before Collect.
 */
using System;

namespace WestModel
{
	public class ProducerModel : DrillModelObject
	{
		protected CurrencyModel currency;

		public ProducerModel ()
		{
		}

		public ProducerModel (CurrencyType type)
		{
			Type = type;
		}

		public CurrencyType Type { get; set; }

		public int Amount { get; set; }

		public int Capacity { get; set; }

		public long Cumulated { get; set; }

		[Newtonsoft.Json.JsonIgnore]
		public int Rate { get; protected set; }

		[Newtonsoft.Json.JsonIgnore]
		public int Loot { get; protected set; }

		[Newtonsoft.Json.JsonIgnore]
		public int Looted { get; protected set; }

		[Newtonsoft.Json.JsonIgnore]
		public BuildingModel Building { get; protected set; }

		public override void Start ()
		{
			CalculateLoot ();
			base.Start ();
		}

		public override bool IsValid ()
		{
			// An amount over capacity is clamped, but validity depends only on Type.
			if (Amount > Capacity) {
				Debug.LogWarning ("Producer type " + Type + " amount " + Amount + ", capacity " + Capacity);
				Amount = Capacity;
			}
			return Type != CurrencyType.None;
		}

		public override void Tick (long deltaTime)
		{
			base.Tick (deltaTime);
			Cumulated += Rate * deltaTime;
			// Each 3,600,000 accumulated units gives one whole unit, e.g. Rate 10 with deltaTime
			// 360000 gives d = 1.
			var d = Cumulated / (1000L * 3600L);
			if (d > 0L) {
				Cumulated -= d * (1000L * 3600L);
				// When the producer is full, the whole units are still removed from Cumulated and
				// lost.
				if (Amount < Capacity) {
					Amount += (int)d;
					Amount = Math.Min (Amount, Capacity);
					CalculateLoot ();
					NotifyChange ("amount", null);
				}
			}
		}

		public void SetBuilding (BuildingModel building)
		{
			Building = building;
			building.Changed += OnBuildingChange;
		}

		public void SetCurrency (CurrencyModel currency)
		{
			this.currency = currency;
		}

		public void SetRate (int rate)
		{
			this.Rate = rate;
		}

		public void SetAmount (int amount)
		{
			Amount = amount;
			// Partial progress toward the next unit is dropped.
			Cumulated = 0L;
			CalculateLoot ();
			NotifyChange ("amount", null);
		}

		public void SetCapacity (int capacity)
		{
			this.Capacity = capacity;
		}

		public int Collect ()
		{
			// E.g. Amount 50, Max 100, Value 80: 20 is collected and 30 stays.
			var amount = Math.Min (Amount, currency.Max - currency.Value);
			if (amount > 0) {
				SetAmount (Amount - amount);
				currency.Add (amount, false, true);
				Debug.Log ("Collect " + amount + " " + Type);
				NotifyChange ("collect", amount);
			}
			return amount;
		}

		protected void OnBuildingChange (BaseModel.ModelObject m, string changed, object args)
		{
		}

		protected void CalculateLoot ()
		{
			// Without a building, all of Amount counts as loot.
			float hitPointRate = Building != null ? (float)Building.HitPoints / Building.MaxHitPoints : 1;
			Loot = (int)Math.Ceiling (Amount * hitPointRate);
			Looted = Amount - Loot;			
		}
	}
}
