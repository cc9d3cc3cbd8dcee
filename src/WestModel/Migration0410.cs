/*
 * Adds the BattleAbilities list to saves that lack it and calls AddBattleAbility for each ability
 * in the initial player data, at its listed level.
 */
namespace WestModel
{
    public class Migration0410 : DrillModelMigration
    {
        public Migration0410()
        {
            Version = "0.4.10";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Saves that already have the list are left untouched, so the abilities are not
            // granted a second time.
            if (player.BattleAbilities == null)
            {
				// Battle Abilities: add missing property
				InitializeProperty(player, "BattleAbilities", new BaseModel.ModelList<BattleAbilityModel>());

				// Upgrade battle abilities
				var initialPlayerData = manager.GameEconomyData.InitialPlayerData;
				for (int i = 0; i < initialPlayerData.BattleAbilityData.Count; i++)
				{
					var battleAbility = initialPlayerData.BattleAbilityData[i];
					player.AddBattleAbility(battleAbility.Type, battleAbility.Level);
				}
			}

            return base.Migrate(player, manager);
        }
    }
}
