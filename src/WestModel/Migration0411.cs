/*
 * Recomputes vegetation prices in the town wherever the stored cost data looks unset or invalid.
 */
namespace WestModel
{
    public class Migration0411 : DrillModelMigration
    {
        public Migration0411()
        {
            Version = "0.4.11";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Initialize all vegetation costs
            for (int i = 0; i < player.Town.Vegetations.Count; i++)
            {
                var vegetation = player.Town.Vegetations[i];
                // A vegetation is repriced when Cost and Bonus are both 0, or when either currency
                // type is Invalid; a zero cost with a nonzero bonus is kept.
                if ((vegetation.Cost == 0 && vegetation.Bonus == 0) || vegetation.CostType == CurrencyType.Invalid || vegetation.BonusType == CurrencyType.Invalid)
                    vegetation.SetPrices(manager.GameEconomyData);
            }

			return base.Migrate(player, manager);
        }
    }
}
