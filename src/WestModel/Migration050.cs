/*
 * For players with a courthouse, rebuilds battle abilities from the courthouse level, marks the
 * premium deck done when the saloon level has one, and flags the fort for a later refund; replays
 * are reset for every player.
 */
namespace WestModel
{
	public class Migration050 : DrillModelMigration
	{
        public Migration050()
        {
            Version = "0.5.0";
        }

		public override bool Migrate(PlayerModel player, DrillModelManager manager)
		{
			// Reset replays
			player.ResetReplays();

			// Refund battle abilities
			var court = player.Town.GetBuilding(BuildingType.Courthouse);

			if (court != null)
			{
				// Initialize collection
				InitializeProperty(player, "BattleAbilities", new BaseModel.ModelList<BattleAbilityModel>());
				// Clearing after InitializeProperty leaves the list empty, whether it was just
				// created or already held abilities.
				player.BattleAbilities.Clear();

				// Add ability levels according to courthouse level
				var gameEconomyData = manager.GameEconomyData;
				
				// Deployment
				int deploymentLevel = 0;
				var deploymentLevels = gameEconomyData.GetBattleAbilityData(BattleAbilityType.Deployment).LevelData;
				// Keeps the Level of the last entry in list order whose courthouse requirement is
				// met; with requirements 1, 3 and 5 for levels 1, 2 and 3 and a courthouse at
				// level 4, this yields 2.
				for (int i = 0; i < deploymentLevels.Count; i++)
				{
					if (deploymentLevels[i].CourthouseLevelRequired <= court.Level)
						deploymentLevel = deploymentLevels[i].Level;
				}
				// Zero means no entry qualified, and then no ability is added.
				if (deploymentLevel > 0)
					player.AddBattleAbility(BattleAbilityType.Deployment, deploymentLevel);

				// Rally
				int rallyLevel = 0;
				var rallyLevels = gameEconomyData.GetBattleAbilityData(BattleAbilityType.Rally).LevelData;
				for (int i = 0; i < rallyLevels.Count; i++)
				{
					if (rallyLevels[i].CourthouseLevelRequired <= court.Level)
						rallyLevel = rallyLevels[i].Level;
				}
				if (rallyLevel > 0)
					player.AddBattleAbility(BattleAbilityType.Rally, rallyLevel);

				// Debug
				manager.Debug.Log("Granted abilities: Deployment " + deploymentLevel + " Rally " + rallyLevel);

				// Premium completed, if the saloon level has a premium deck
				var saloon = player.Town.GetBuilding(BuildingType.Saloon);
				if (saloon != null && manager.GameEconomyData.GetDeckData(DeckName.Premium1, saloon.Level) != null)
				{
					player.Tutorial.PremiumDeckCompleted = true;
					player.Tutorial.InPremium = false;
				}

				// Prepare to refund fort
				player.MigrateFort = true;
			}

			return base.Migrate(player, manager);
		}
	}
}
