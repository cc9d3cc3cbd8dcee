/*
 * Completes a guard character's next level for diamonds in the same order: UseDiamondsIfNeeded
 * runs first, then InstantBuild is asked for Level + 1. The spend is reported with the character
 * type only when the build returns OK.
 */
using System;
using BaseModel;

namespace WestModel
{
	public class InstantGuardCommand : ConsumeCurrencyCommand
	{
		public InstantGuardCommand ()
		{
			
		}

		public InstantGuardCommand (CharacterModel character) : base(character)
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

			CharacterModel character = manager.GetModel<CharacterModel>(ModelId);
			result = character.InstantBuild(character.Level + 1);
			if (result == DrillModelResult.OK)
			{
				ReportDiamondsIfUsed(dmm, character.Type + " instant");
			}

			return new DrillModelCommandRespond (this, result);
		}
	}
}
