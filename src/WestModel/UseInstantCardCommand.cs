/*
 * Command that uses an instant card on a model, then sends the push notification matching the
 * card's effect. The boost targets are looked up before UseInstantCard is called, so they reflect
 * the town and player as they were just before the card was used.
 */
using System.Collections.Generic;

namespace WestModel
{
    using BaseModel;

    public class UseInstantCardCommand : ModelCommand
    {
        public string CardId { get; set; }
        public Dictionary<string, string> MessageTranslations { set; get; }

        public UseInstantCardCommand()
        {
        }

        public UseInstantCardCommand(DrillModelObject model)
            : base(model)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = manager as DrillModelManager;
            TownModel town = drillManager.Player.Town;
            TroopsModel troops = drillManager.Player.Troops;
            RecruitModel recruit = drillManager.Player.Recruit;
            DrillModelObject drillModel = drillManager.GetModel(this.ModelId) as DrillModelObject;

            CardData cardData = troops.GetCardData(this.CardId);
            // An unknown CardId fails with InvalidType before any target lookup or card use.
            if (cardData == null)
            {
                return new DrillModelCommandRespond(this, DrillModelResult.InvalidType);
            }

            BuildingModel buildingTarget = CardEffects.GetBuildingUpgradeBoostTarget(town);
            BuildingModel guardTarget = CardEffects.GetGuardUpgradeBoostTarget(town);
            BattleAbilityModel abilityTarget = CardEffects.GetAbilityUpgradeBoostTarget(drillManager.Player);

            // If the card cannot be used, its error is returned and no notification is sent.
            DrillModelResult error = troops.UseInstantCard(this.CardId, drillModel);
            if (error != DrillModelResult.OK)
            {
                return new DrillModelCommandRespond(this, error);
            }

            PushNotificationHelper pushHelper = drillManager.PushNotificationHelper;
            // Effect types without a case send no notification and still return OK.
            switch (cardData.EffectType)
            {
                case CardEffectType.BuildingUpgradeBoost:
                    pushHelper.NotifyBuildingUpgraded(this.MessageTranslations, buildingTarget);
                    break;

                case CardEffectType.GuardUpgradeBoost:
                    // The guard boost target is a building, and its Guard is what the notification
                    // reports.
                    pushHelper.NotifyGuardUpgraded(this.MessageTranslations, guardTarget.Guard);
                    break;

                case CardEffectType.AbilityUpgradeBoost:
                    pushHelper.NotifyBattleAbilityUpgraded(this.MessageTranslations, abilityTarget);
                    break;

                case CardEffectType.PartyBoost:
                    // The healing and cooldown times are cast to int before being passed to the
                    // notification helper.
                    pushHelper.NotifyTroopsHealed(this.MessageTranslations, (int)troops.TotalHealingTime);
                    break;

                case CardEffectType.RecruitCooldownBoost:
                    pushHelper.NotifyRecruitAvailable(this.MessageTranslations, (int)recruit.CooldownTime);
                    break;
            }

            return new DrillModelCommandRespond(this, error);
        }
    }
}
