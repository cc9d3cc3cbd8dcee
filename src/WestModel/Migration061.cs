/*
 * Reloads each troop card's CardData from the economy data by its CardId, then rebuilds the troop
 * list through AddCardToList.
 */
using System.Collections.Generic;

namespace WestModel
{
    public class Migration061 : DrillModelMigration
    {
        public Migration061()
        {
            Version = "0.6.1";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Reset card datas
            var tempCards = new List<TroopCard>(player.Troops.Cards);
            var gameEconomyData = manager.GameEconomyData;
            for (int i = 0; i < tempCards.Count; i++)
                tempCards[i].CardData = gameEconomyData.GetCardData(tempCards[i].CardId);

            // Reapply cards
            player.Troops.Cards.Clear();
            for (int i = 0; i < tempCards.Count; i++)
                player.Troops.AddCardToList(tempCards[i]);

            return base.Migrate(player, manager);
        }
    }
}
