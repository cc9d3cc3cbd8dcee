using Newtonsoft.Json;

namespace WestModel
{
	/// <summary>
	/// Tutorial progress. Step is 0 or more while the main tutorial runs and -1 once it is done.
	/// The flags mark the later, one-off introductions.
	/// </summary>
	public class TutorialModel : DrillModelObject
	{
		[JsonIgnore]
		public PlayerModel Player { get; protected set; }

		public int Step { get; set; }

		/// <summary>
		/// Compared as text, so it only moves forward.
		/// </summary>
		public string AnalyticsStep { get; set; }

		public int FortRemindedSession { get; set; }
		public int PonyRemindedSession { get; set; }

		public bool PVECompleted { get; set; }
		public bool DeploymentPointsCompleted { get; set; }
		public bool CampsCompleted { get; set; }
		public bool PremiumDeckCompleted { get; set; }
		public bool InPremium { get; set; }
		public bool RallyCompleted { get; set; }
		public bool PonyExpressCompleted { get; set; }
		public bool MergeWarningCompleted { get; set; }
		public bool PVPIntroduced { get; set; }
		public bool TownRaidIntroduced { get; set; }
		public bool TrainStationTeased { get; set; }
		public bool TrainStationIntroduced { get; set; }
		public bool RailRoadIntroduced { get; set; }
		public bool RaidSiteIntroduced { get; set; }
		public bool EventsIntroduced { get; set; }
		public bool PossesIntroduced { get; set; }

		/// <summary>
		/// Set by the client while its tutorial sequence runs; not saved.
		/// </summary>
		[JsonIgnore]
		public bool MergeStarted { get; set; }

		[JsonIgnore]
		public bool PonyExpressStarted { get; set; }

		public TutorialModel()
		{
		}

		public void SetPlayer(PlayerModel player)
		{
			Player = player;
		}

		public void SetStep(int step)
		{
			Step = step;
			NotifyChange("step");
		}

		/// <summary>
		/// The pony express (map reveal) tutorial follows the main tutorial and the first PVE win.
		/// </summary>
		public bool CanStartPonyExpress()
		{
			return Step < 0 && PVECompleted && !PonyExpressCompleted && !PonyExpressStarted;
		}

		/// <summary>
		/// Tops the player's steel up to the price of the first railroad connection.
		/// </summary>
		public void GiveStartSteelForRailroad()
		{
			RailroadCostDistanceData cost = GameEconomyData.RailroadCostData.GetCostData(1);
			CurrencyModel steel = Player.GetCurrency(CurrencyType.Steel);
			if (cost != null && steel != null && steel.Value < cost.CostSteel)
				steel.Add(cost.CostSteel - steel.Value, true, false);
		}
	}
}
