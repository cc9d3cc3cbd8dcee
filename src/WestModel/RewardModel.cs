namespace WestModel {
	using BaseModel;

	public class RewardModel : DrillModelObject {

		public RewardModel() {
		}

		public RewardModel(CurrencyType cType, int rewardAmount, int locX, int locY) {
			Currency = cType;
			RewardAmount = rewardAmount;
			LocX = locX;
			LocY = locY;
		}

		public CurrencyType Currency { get; set; }
		/// <summary>
		/// How many credits is generated every hour
		/// </summary>
		public int RewardAmount { get; set; }
		/// <summary>
		/// How many credits can be collected at the moment
		/// </summary>
		public int Amount { get; set; }
		/// <summary>
		/// Helper value to calculate each hour reward from interval time.
		/// </summary>
		public long AmountCumulated { get; set; }
		public int LocX { get; set; }
		public int LocY { get; set; }
		[Newtonsoft.Json.JsonIgnore]
		public MapModel Map { get; set; }

		/// <summary>
		/// Calculate the reward generated during the last deltaTime period.
		/// </summary>
		/// <param name="deltaTime"></param>
		public override void Tick(long deltaTime) {
			//We accumulate to calculate the exact amount if deltaTime is smaller than 1 hour (1h = 3.600.000 millisecons)
			AmountCumulated += RewardAmount * deltaTime;
			// The remainder is carried over, so fractional hours are not lost. For example,
			// RewardAmount 10 and deltaTime 900000 (15 min) add 9000000: t = 2, and 1800000 is
			// kept.
			long t = AmountCumulated / 3600000;
			if (t > 0) {
				AmountCumulated -= t * 3600000;
				Amount += (int)t;
				// Listeners are notified only when at least one whole unit was added.
				NotifyChange("reward");
			}
			base.Tick(deltaTime);
		}

		/// <summary>
		/// Transfer rewards to playerModel.
		/// </summary>
		/// <returns></returns>
		public DrillModelResult AddReward() {
			// For Coins and Goods the transfer is capped at Max - Value. The part that does not
			// fit stays in Amount for a later collection.
			int reward = Amount;
			if (Currency == CurrencyType.Coins)
			{
				if (Manager.Player.Coins.Max < Manager.Player.Coins.Value + Amount)
				{
					reward = Manager.Player.Coins.Max - Manager.Player.Coins.Value;
				}
				Manager.Player.Coins.Add(reward, false, true);
			}
			else if (Currency == CurrencyType.Goods)
			{
				if (Manager.Player.Goods.Max < Manager.Player.Goods.Value + Amount)
				{
					reward = Manager.Player.Goods.Max - Manager.Player.Goods.Value;
				}
				Manager.Player.Goods.Add(reward, false, true);
			}
			Amount -= reward;
			NotifyChange("reward");
			return DrillModelResult.OK;
		}

		/// <summary>
		/// Use this method to remove especific amount of a reward, use always together with AddReward method.
		/// </summary>
		/// <param name="discardAmount">Amount to be discarded.</param>
		public void DiscardReward(int discardAmount)
		{
			Amount -= discardAmount;
            NotifyChange("reward");
        }

		public void SetMapModel(MapModel map) {
			Map = map;
		}

		/// <summary>
		/// Valid only after SetMapModel has supplied a map.
		/// </summary>
		public override bool IsValid() {
			if (Map != null) {
				return true;
			}
			return false;
		}
	}
}
