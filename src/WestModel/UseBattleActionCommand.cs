/*
 * Command that places a battle ability at a grid position during a raid. Outside replay it checks
 * that the player has built the ability and, when a raid is running, has uses left, and it takes
 * level data from the player. In replay those checks are skipped and level data comes from the
 * visited economy data at the recorded AbilityLevel. Only Rally passes the type check, and a
 * successful live use consumes one charge and is logged as a battle action.
 */
using BaseModel;

namespace WestModel
{
    public class UseBattleActionCommand : ModelCommand
    {
        public GridPosition GridPosition { get; set; }
        public BattleAbilityType AbilityType { get; set; }
        /// <summary>
        /// Read only in replay mode, to pick the level data the other player used.
        /// </summary>
        public int AbilityLevel { get; set; }

        public UseBattleActionCommand()
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = manager as DrillModelManager;

            if (drillManager.VisitMode != VisitMode.Replay)
            {
                if (!drillManager.Player.GetBattleAbility(this.AbilityType).IsBuilt)
                {
                    return new DrillModelCommandRespond(this, DrillModelResult.Error);
                }

                // With no raid logic the amount check is skipped entirely.
                if (drillManager.RaidLogic != null &&
                    drillManager.RaidLogic.GetBattleAbilityAmountLeft(this.AbilityType) < 1)
                {
                    return new DrillModelCommandRespond(this, DrillModelResult.NotEnoughPoints);
                }
            }

            // The ability is placed in the visited player's town, not the local player's.
            TownModel town = drillManager.VisitManager.Player.Town;
            BattleAbilityLevelData abilityData = null;
            if (drillManager.VisitMode != VisitMode.Replay)
            {
                abilityData = drillManager.Player.GetBattleAbility(this.AbilityType).LevelData;
            }
            else
            {
                // have to reuse the data that the other player has
                abilityData = drillManager.VisitManager.GameEconomyData.GetBattleAbilityData(
                    this.AbilityType).GetLevelData(this.AbilityLevel);
            }

            // A blocked position is rejected before anything is placed.
            if (town.IsBlocked(this.GridPosition))
            {
                return new DrillModelCommandRespond(this, DrillModelResult.InvalidPosition);
            }

            // The ability starts at the current time and lasts for the level's Duration.
            town.SetBattleAbility(this.GridPosition, drillManager.Time, abilityData.Duration, this.AbilityType);
            if (this.AbilityType == BattleAbilityType.Rally)
            {
                // A failed rally check is returned as is, which also skips consuming the charge
                // below.
                DrillModelResult result = town.CheckRallyFlag(null);
                if (result != DrillModelResult.OK)
                {
                    return new DrillModelCommandRespond(this, result);
                }
            }
            else
            {
                return new DrillModelCommandRespond(this, DrillModelResult.InvalidType);
            }

            if (drillManager.VisitMode != VisitMode.Replay && drillManager.RaidLogic != null)
            {
                drillManager.RaidLogic.UseBattleAbility(this.AbilityType);
                // The action time is relative to raid start. For example, Time 12000 with
                // RaidStartTickTime 7000 records 5000.
                drillManager.RaidLogic.AddBattleAction(drillManager.Time - drillManager.RaidLogic.RaidStartTickTime, BattleAction.BattleActionType.Action, this, null);
            }

            return new DrillModelCommandRespond(this, DrillModelResult.OK);
        }
    }
}
