/*
 * Places one troop card on a grid position during a raid. It checks that the card is available,
 * lets the town deploy it, then consumes the card and records the deployment as a battle action.
 * In replay mode only the deployment itself runs, so replayed commands neither need nor consume
 * cards and are not recorded again.
 */
using System;
using BaseModel;
using BaseModel.Utilities;

namespace WestModel
{
    /// <summary>
    /// Deploy a new troops to a grid in raid
    /// </summary>
    [Serializable()]
    public class DeployTroopsCommand : ModelCommand
    {
        public DeployTroopsCommand()
        {
        }

        public DeployTroopsCommand(TownModel town) : base(town)
        {
        }

        /// <summary>
        /// The wanted deployment position
        /// </summary>
        public GridPosition GridPosition { get; set; }

        /// <summary>
        /// The identifier of the deployed card
        /// </summary>
        public string CardId { get; set; }

        /// <summary>
        /// Selects the town: true targets the visited player's town from VisitManager, false the
        /// player's own town.
        /// </summary>
        public bool Attacker { get; set; }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = (DrillModelManager)manager;

            TroopsModel playerTroops = drillManager.Player.Troops;
            TownModel defenderTown = Attacker ? drillManager.VisitManager.Player.Town : drillManager.Player.Town;

            if (drillManager.VisitMode != VisitMode.Replay)
            {
                // A count of zero rejects the card with InvalidType before the town is changed.
                int count = playerTroops.GetAvailableTroopAmount(CardId);
                if (count == 0)
                {
                    return new DrillModelCommandRespond(this, DrillModelResult.InvalidType);
                }
            }

            DrillModelResult result = defenderTown.DeployTroop(CardId, GridPosition, Attacker);
            if (result != DrillModelResult.OK)
            {
                return new DrillModelCommandRespond(this, result);
            }

            if (drillManager.VisitMode != VisitMode.Replay)
            {
                // The card is consumed only after a successful deployment, so a rejected position
                // leaves the player's cards untouched.
                result = playerTroops.UseCard(CardId);
                if (result != DrillModelResult.OK)
                {
                    return new DrillModelCommandRespond(this, result);
                }

                if (drillManager.RaidLogic != null)
                {
                    // The action time is the offset from the raid start: manager Time 1250 with a
                    // start of 1000 records 250.
                    drillManager.RaidLogic.AddBattleAction(
                        drillManager.Time - drillManager.RaidLogic.RaidStartTickTime,
                        BattleAction.BattleActionType.Deploy,
                        null,
                        this);
                }
            }

            return new DrillModelCommandRespond(this, result);
        }
    }
}
