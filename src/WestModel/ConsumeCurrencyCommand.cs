/*
 * Base class for commands whose cost may have to be covered with diamonds and that report diamond
 * spending to analytics. Subclasses set the cost and flag properties, then either call
 * UseDiamondsIfNeeded before acting or call InitInitialDiamonds themselves before an action that
 * spends diamonds. UseDiamondsIfNeeded buys any shortfall of coins, goods and steel with diamonds
 * and finishes the carpenter work or battle ability upgrade that blocks the action. In both paths
 * the diamond snapshot taken at the start is what ReportDiamondsIfUsed compares against after a
 * successful action, so that snapshot must be taken before anything is spent.
 */
using System;
using System.Collections.Generic;
using BaseModel;
using BaseModel.Utilities;

namespace WestModel
{
    /// <summary>
    /// Base class for commands that needs to check for eventual needed diamonds
    /// </summary>
    [Serializable()]
    public class ConsumeCurrencyCommand : ModelCommand
    {
        /// <summary>
        /// Diamond count and bought-diamond count captured by InitInitialDiamonds.
        /// ReportDiamondsIfUsed subtracts the current values from these to find how many diamonds
        /// this command spent.
        /// </summary>
        private int initialDiamonds = 0;
        private int initialBoughtDiamonds = 0;

        public ConsumeCurrencyCommand()
        {
        }

        public ConsumeCurrencyCommand(ModelObject model) : base(model)
        {
        }

        /// <summary>
        /// When false, UseDiamondsIfNeeded only takes the diamond snapshot and returns OK without
        /// checking or spending anything.
        /// </summary>
        public bool UseDiamonds { get; set; }

        /// <summary>
        /// When set and no carpenter is free, UseDiamondsIfNeeded adds the carpenter building's
        /// finish cost to the diamond total and finishes that building.
        /// </summary>
        public bool NeedCarpenter { get; set; }

        /// <summary>
        /// When set, UseDiamondsIfNeeded fails without a fort and also finishes, with diamonds, any
        /// battle ability that is currently upgrading.
        /// </summary>
        public bool NeedFort { get; set; }

        /// <summary>
        /// Required coins; only the part above the player's current coins is bought with diamonds,
        /// and goods and steel below work the same way.
        /// </summary>
        public int CostCoins { get; set; }

        public int CostGoods { get; set; }

        public int CostSteel { get; set; }

        /// <summary>
        /// Diamonds the action itself needs. UseDiamondsIfNeeded fails at once if the wallet holds
        /// fewer, and counts this amount in the total it checks against the wallet.
        /// </summary>
        public int CostDiamonds { get; set; }

        /// <summary>
        /// Checks if a guard/fortupgrade is being built and if so calculates the cost of fast forwarding to completion
        /// handles the amounts of diamonds taken and finishes the building or guard if requirements are met
        /// </summary>
        protected DrillModelResult UseDiamondsIfNeeded(DrillModelManager manager)
        {
            // The snapshot is taken first, even when UseDiamonds is false, so callers can always
            // report diamond use afterwards.
            InitInitialDiamonds(manager);
            if (UseDiamonds)
            {
                var ts = manager.Player.Steel;

                var cd = manager.Player.Coins;
                var gd = manager.Player.Goods;
                var dd = manager.Player.Diamonds;

                // Only shortfalls are computed: CostCoins 500 with 300 coins gives coinCost 200,
                // while 800 coins gives 0 because of Math.Max.
                int coinCost = Math.Max(CostCoins - cd.Value, 0);
                int goodCost = Math.Max(CostGoods - gd.Value, 0);
                int steelCost = Math.Max(CostSteel - ts.Value, 0);
                int diamondCost = Math.Max(CostDiamonds - dd.Value, 0);
                int diamondConversionCost = 0;
                // Each shortfall is priced in diamonds separately and the prices are summed. Steel
                // is passed with its own currency type, while coins and goods use the call's
                // default.
                if (coinCost > 0) {
                    diamondConversionCost = manager.GameEconomyData.CurrencyToDiamonds(coinCost);
                }
                if (goodCost > 0) {
                    diamondConversionCost += manager.GameEconomyData.CurrencyToDiamonds(goodCost);
                }
                if (steelCost > 0) {
                    diamondConversionCost += manager.GameEconomyData.CurrencyToDiamonds(steelCost, CurrencyType.Steel);
                }
                // A diamond shortfall cannot be covered by other currency, so it fails before
                // anything is spent.
                if (diamondCost > 0)
                {
                    return DrillModelResult.NotEnoughCurrency;
                }

                // Cost finishing a carpenter (upgrade/create guard) or fort (battle ability)
                BuildingModel model = null;
                int finishCost = 0;
                // A carpenter blocks the action only when none is free; the busy carpenter
                // building's finish cost then joins the diamond total.
                if (NeedCarpenter && manager.Player.Town.NumFreeCarpenters == 0)
                {
                    model = manager.Player.Town.GetCarpenterBuilding();
                    finishCost = model.GetFinishCost();
                }

                // Cost finishing weapon upgrade
                BattleAbilityModel ability = null;
                int finishCostAbility = 0;
                if (NeedFort)
                {
                    // A missing fort fails the whole command before any currency is spent.
                    BuildingModel fort = manager.Player.Town.GetBuilding(BuildingType.Fort);
                    if (fort == null)
                    {
                        return DrillModelResult.FortLevelTooLow;
                    }
                    if (fort.IsBuilding())
                    {
                        model = manager.Player.Town.GetCarpenterBuilding();
                        finishCost = model.GetFinishCost();
                    }

                    // Any battle ability that is currently upgrading is finished as well, and its
                    // finish cost joins the total.
                    ability = manager.Player.GetBattleAbilityUpgrading();
                    if (ability != null)
                    {
                        finishCostAbility = ability.GetFinishCost();
                    }
                }

                // Make sure total diamond cost fits in the current wallet
                if (CostDiamonds + diamondConversionCost + finishCost + finishCostAbility > dd.Value)
                {
                    return DrillModelResult.NotEnoughCurrency;
                }

                // Spend currency to get to needed limit
                if (coinCost > 0 ||
                    goodCost > 0 ||
                    steelCost > 0)
                {
                    // This runs only after the total check has passed, so the conversion is never
                    // attempted when the later finishes could not be paid. A non-OK result from it
                    // is returned unchanged.
                    DrillModelResult result = manager.GameEconomyData.GetCurrencyWithDiamonds(
                        coinCost, goodCost, steelCost, cd, gd, ts, dd);
                    if (result != DrillModelResult.OK)
                    {
                        return result;
                    }
                }

                // Finish any building using remaining diamonds
                if (model != null)
                {
                    // Finishing happens after the currency conversion. A failure is returned as
                    // is, and the building's push notification is cancelled only on success.
                    DrillModelResult result = model.FinishBuild();
                    if (result != DrillModelResult.OK)
                    {
                        return result;
                    }
                    manager.PushNotificationHelper.CancelBuildingUpgraded(model);
                }

                if (ability != null)
                {
                    DrillModelResult result = ability.FinishUpgrade();
                    if (result != DrillModelResult.OK)
                    {
                        return result;
                    }
                    manager.PushNotificationHelper.CancelBattleAbilityUpgraded(ability);
                }
            }
            return DrillModelResult.OK;
        }

        /// <summary>
        /// Must be called before the command spends anything. Calling it again later moves the
        /// baseline and hides earlier spending from ReportDiamondsIfUsed.
        /// </summary>
        protected void InitInitialDiamonds(DrillModelManager manager)
        {
            initialDiamonds = manager.Player.Diamonds.Value;
            initialBoughtDiamonds = manager.Player.Diamonds.Bought;
        }

        /// <summary>
        /// Sends a "virtualgoods" event only when an analytics service is present.
        /// </summary>
        protected void ReportVirtualGoods(DrillModelManager manager, string message)
        {
            if (manager.Analytics != null)
            {
                Dictionary<string, string> eventArgs = new Dictionary<string, string>();
                eventArgs.Add("message", message);
                // "amount" is the largest of CostCoins, CostGoods and CostDiamonds; for example,
                // 200 coins, 0 goods and 15 diamonds give 200.
                eventArgs.Add("amount", Math.Max(Math.Max(CostCoins, CostGoods), CostDiamonds).ToString());
                eventArgs.Add("amount_coins", CostCoins.ToString());
                eventArgs.Add("amount_goods", CostGoods.ToString());
                eventArgs.Add("amount_diamonds", CostDiamonds.ToString());
                eventArgs.Add("player_xp_level", manager.Player.Level.ToString());
                manager.Analytics.CreateEvent("virtualgoods", eventArgs);
            }
        }

        protected void ReportDiamondsIfUsed(DrillModelManager manager, string categoryString)
        {
            if (manager.Analytics != null)
            {
                // Positive values mean diamonds went down since InitInitialDiamonds. Gains give
                // zero or negative values, and no event is sent.
                int usedDiamonds = initialDiamonds - manager.Player.Diamonds.Value;
                int usedBoughtDiamonds = initialBoughtDiamonds - manager.Player.Diamonds.Bought;

                if (usedDiamonds > 0)
                {
                    // These are the lower bounds of the reporting tiers; each tier runs up to one
                    // less than the next bound.
                    int[] diamondTierTreshold = {
                        1, 6, 21, 51, 101, 201, 401, 601, 801, 1001, 1501, 2001, 3001
                    };
                    // The scan stops at the first bound above the amount spent. For 30 used it
                    // passes 6 and 21 and stops at 51, giving tier "21-50"; 1 used gives "1-5".
                    int tierDiamondStartIndex = 1;
                    while (tierDiamondStartIndex < diamondTierTreshold.Length &&
                        usedDiamonds >= diamondTierTreshold[tierDiamondStartIndex])
                    {
                        tierDiamondStartIndex += 1;
                    }

                    // Spends of 3001 or more run past the last bound, so the upper part is empty
                    // and the tier reads "3001-".
                    string tierString = string.Format("{0}-{1}",
                        diamondTierTreshold[tierDiamondStartIndex - 1],
                        tierDiamondStartIndex < diamondTierTreshold.Length ?
                            (diamondTierTreshold[tierDiamondStartIndex] - 1).ToString() :
                            string.Empty);

                    Dictionary<string, string> eventArgs = new Dictionary<string, string>();
                    eventArgs.Add("usage", categoryString);
                    eventArgs.Add("diamonds_tier", tierString);
                    eventArgs.Add("diamonds_amount", usedDiamonds.ToString());
                    eventArgs.Add("player_xp_level", manager.Player.Level.ToString());
                    // Any drop in bought diamonds marks the whole spend as bought; otherwise it is
                    // reported as free.
                    manager.Analytics.CreateEvent(
                        usedBoughtDiamonds > 0 ? "bought_diamonds_spent" : "free_diamonds_spent", eventArgs);
                }
            }
        }
    }
}
