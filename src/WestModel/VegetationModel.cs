/*
 * Tracks a removable town obstacle through three stages: idle, Removing while a countdown runs,
 * and Removed once the bonus is paid. StartRemove needs no removal under way and a free carpenter,
 * charges the cost when it is above zero, and loads the countdown from the economy data. Tick
 * counts the countdown down and calls FinishRemove at zero, which pays the bonus and raises the
 * vegetation-removal counter on the player's blackboard. Initialize and Start both take the
 * footprint from the economy data.
 */
using Newtonsoft.Json;

namespace WestModel
{
	/// <summary>
	/// A tree, cactus or rock in town. Removing it costs Cost of CostType up front, takes the data's
	/// RemoveTime (seconds), and then pays Bonus of BonusType.
	/// </summary>
	public class VegetationModel : TownObjectModel
	{
		public VegetationType Type { get; set; }

		public CurrencyType CostType { get; set; }

		public int Cost { get; set; }

		public CurrencyType BonusType { get; set; }

		public int Bonus { get; set; }

		public bool Removing { get; set; }

		/// <summary>
		/// Removal time left in ms.
		/// </summary>
		public long RemoveTime { get; set; }

		/// <summary>
		/// Only FinishRemove sets this, so it stays false for the whole countdown.
		/// </summary>
		[JsonIgnore]
		public bool Removed { get; protected set; }

		[JsonIgnore]
		public bool IsSelectable { get { return !Removed; } }

		public VegetationModel()
		{
		}

		public VegetationModel(VegetationType type)
		{
			Type = type;
		}

		[JsonIgnore]
		public VegetationData Data
		{
			get { return GameEconomyData.GetVegetationData(Type); }
		}

		public override void Initialize()
		{
			base.Initialize();
			SetSize();
		}

		public override void Start()
		{
			SetSize();
			base.Start();
		}

		protected void SetSize()
		{
			VegetationData data = Data;
			// A type with no data falls back to a 1x1 footprint.
			GridSize = data != null ? new GridSize(data.GridSize.x, data.GridSize.y) : new GridSize(1, 1);
		}

		public void SetPrices(GameEconomyData gameEconomyData)
		{
			// Reads from the economy data passed in, not the static lookup used by Data; when the
			// type has no entry, the earlier prices stay.
			VegetationData data = gameEconomyData.GetVegetationData(Type);
			if (data == null)
				return;
			CostType = data.CostType;
			Cost = data.Cost;
			BonusType = data.BonusType;
			Bonus = data.Bonus;
		}

		public DrillModelResult StartRemove()
		{
			// A second call during or after removal neither charges again nor restarts the
			// countdown.
			if (Removing || Removed)
				return DrillModelResult.AlreadyRemoving;
			if (Town.NumFreeCarpenters == 0)
				return DrillModelResult.NoFreeCarpenters;
			CurrencyModel currency = Town.Player.GetCurrency(CostType);
			// A free removal never looks at the currency, so a missing currency only blocks paid
			// removals.
			if (Cost > 0)
			{
				if (currency == null || currency.Value < Cost)
					return DrillModelResult.NotEnoughCurrency;
				currency.Subtract(Cost);
			}
			VegetationData data = Data;
			// Seconds become ms: a RemoveTime of 5 in the data gives 5000. With no data it is 0,
			// and the removal finishes right away below.
			RemoveTime = data != null ? data.RemoveTime * 1000L : 0;
			Removing = true;
			NotifyChange("removing");
			if (RemoveTime == 0)
				FinishRemove();
			return DrillModelResult.OK;
		}

		public override void Tick(long deltaTime)
		{
			base.Tick(deltaTime);
			if (!Removing)
				return;
			// Clamped at zero. With 300 ms left and a 1000 ms tick, it lands on 0 and finishes
			// once instead of going negative.
			RemoveTime = System.Math.Max(RemoveTime - deltaTime, 0);
			if (RemoveTime == 0)
				FinishRemove();
		}

		protected void FinishRemove()
		{
			Removing = false;
			Removed = true;
			CurrencyModel bonus = Town.Player.GetCurrency(BonusType);
			if (bonus != null && Bonus > 0)
				bonus.Add(Bonus, false, true);
			Town.Player.Blackboard.IncreaseCounter(BlackboardModel.CounterRemoveVegetation);
			NotifyChange("removed");
		}
	}
}
