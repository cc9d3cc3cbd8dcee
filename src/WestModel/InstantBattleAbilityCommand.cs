/*
 * Finishes a battle ability's upgrade at once, paying with diamonds first through the
 * ConsumeCurrencyCommand helpers. If payment fails, the ability is left untouched and that result
 * is returned. The diamond spend is reported only after InstantUpgrade succeeds, labelled with the
 * ability type.
 */
using System;
using BaseModel;

namespace WestModel
{
	public class InstantBattleAbilityCommand : ConsumeCurrencyCommand
	{
		public InstantBattleAbilityCommand ()
		{

		}

		public InstantBattleAbilityCommand (BattleAbilityModel ability) : base(ability)
		{
			
		}

		public override IModelCommandRespond Execute (ModelManager manager)
		{
			DrillModelManager dmm = manager as DrillModelManager;
			DrillModelResult result = UseDiamondsIfNeeded(dmm);
			if (result != DrillModelResult.OK)
			{
				return new DrillModelCommandRespond (this, result);
			}

			BattleAbilityModel ability = manager.GetModel<BattleAbilityModel>(ModelId);
			result = ability.InstantUpgrade();
			if (result == DrillModelResult.OK)
			{
				ReportDiamondsIfUsed(dmm, ability.Type + " instant");
			}

			return new DrillModelCommandRespond (this, result);
		}
	}
}
