/*
 * Holds a player's balance of one currency type plus the part of it counted as bought, capped by
 * the owning player's capacity. Until SetPlayer is called, Max is int.MaxValue and no cap applies.
 * Add, AddBought and Subtract change Value and raise a "value" change notification, and Add can
 * also raise the player's per-currency collected counters.
 */
using System;

namespace WestModel
{
	public class CurrencyModel : DrillModelObject
	{
		protected PlayerModel Player;
		
		[Newtonsoft.Json.JsonIgnore]
		public int Max { 
			get {
				// Capacity is looked up for Type on every read, so a change in the player's
				// capacity takes effect at once.
				return Player != null ? Player.GetCapacity(Type) : int.MaxValue;
			}
		}

		public CurrencyModel() {
		}

		public CurrencyModel(CurrencyType type) {
			Type = type;
		}

		public CurrencyType Type { get; set; }

		public int Value { get; set; }

		public int Bought { get; set; }

		/// <summary>
		/// An overflowing balance is clamped to capacity with a warning, not rejected: a saved
		/// Value of 120 against capacity 100 becomes 100 and still counts as valid. Only a negative
		/// Value or Bought makes it invalid.
		/// </summary>
		public override bool IsValid() {
			int max = Max;
			if (Value > max) {
				Debug.LogWarning("Currency overflow type " + Type + ", amount " + Value + ", capacity " + max);
				Value = max;
			}

			return Value >= 0 && Bought >= 0;
		}

		public void SetPlayer(PlayerModel player) {
			Player = player;
		}

		/// <summary>
		/// For Jukebox commands only!
		/// </summary>
		public void SetValue(int value) {
			Value = value;
			NotifyChange("value");
		}

		public void Add(int amount, bool allowOverflow, bool countsAsAchievement) {
			if (amount < 0) {
				Debug.LogError("Currency.Add invalid amount " + amount);
				return;
			}

			Value += amount;
			// With allowOverflow the balance may stay above capacity: Value 90, Max 100 and amount
			// 20 gives 110, or 100 when false. The counters below still get the full amount, not
			// the clamped increase.
			if (Value > Max && !allowOverflow) {
				Value = Max;
			}
			if (Type == CurrencyType.Coins && countsAsAchievement) {
				Player.Blackboard.IncreaseCounter("Counter.Coins.Collected", amount);
			}
			if (Type == CurrencyType.Goods && countsAsAchievement) {
				Player.Blackboard.IncreaseCounter("Counter.Goods.Collected", amount);
			}
			if (Type == CurrencyType.Steel && countsAsAchievement) {
				Player.Blackboard.IncreaseCounter("Counter.Steel.Collected", amount);
			}
			if (Type == CurrencyType.Diamonds && countsAsAchievement) {
				Player.Blackboard.IncreaseCounter("Counter.Diamonds.Collected", amount);
			}
			NotifyChange("value");
		}

		public void AddBought(int amount, bool countsAsAchievement) {
			// Bought grows by the full amount even when Add then clamps Value to capacity.
			Bought += amount;
			Add(amount, false, countsAsAchievement);
		}

		public void Subtract(int amount) {
			if (amount < 0) {
				Debug.LogError("Currency.Subtract invalid amount " + amount);
				return;
			}

			// Update the bought amount accordingly
			Bought = Math.Max(Bought - amount, 0);

			// Bought has already been reduced and floored at zero (Bought 5, amount 8 gives 0).
			// Taking more than the balance logs an error and leaves zero instead of refusing.
			Value -= amount;
			if (Value < 0) {
				Debug.LogError("Currency.Subtract out of bounds " + Value + " - " + amount);
				Value = 0;
			}
			NotifyChange("value");
		}

	}
}
