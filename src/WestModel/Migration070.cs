/*
 * Converts GangOfBuckaroos cards of levels 1 to 4. Troop copies become diamonds equal to their
 * level, and gang ids in the recruit and instant-deck lists become Gunslinger ids at the same
 * level.
 */
using System.Collections.Generic;

namespace WestModel
{
    public class Migration070 : DrillModelMigration
    {
        public Migration070()
        {
            Version = "0.7.0";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Migrate gangs to diamonds
            int diamonds = 0;

            // Walking backwards lets Remove drop the current card without shifting the entries
            // still to be checked.
            for (int i = player.Troops.Cards.Count - 1; i >= 0; i--)
            {
                var card = player.Troops.Cards[i];

                // Each level is worth its number in diamonds: two level-1 gangs and one level-3
                // gang give 1 + 1 + 3 = 5.
                if (card.CardId == CardData.GetId(CardName.GangOfBuckaroos, 1))
                {
                    diamonds += 1;
                    player.Troops.Cards.Remove(card);
                    continue;
                }

                if (card.CardId == CardData.GetId(CardName.GangOfBuckaroos, 2))
                {
                    diamonds += 2;
                    player.Troops.Cards.Remove(card);
                    continue;
                }

                if (card.CardId == CardData.GetId(CardName.GangOfBuckaroos, 3))
                {
                    diamonds += 3;
                    player.Troops.Cards.Remove(card);
                    continue;
                }

                if (card.CardId == CardData.GetId(CardName.GangOfBuckaroos, 4))
                {
                    diamonds += 4;
                    player.Troops.Cards.Remove(card);
                    continue;
                }
            }

            // Diamonds are added once, as a total, and only when at least one gang was removed.
            if (diamonds > 0)
                player.Diamonds.Add(diamonds, false, false);

            // Migrate gangs from recruits and instant decks to gunslingers.
            var recruitCards = player.Recruit.Cards;
            // A null list gives a length of zero; matching entries are replaced in place by index,
            // so the list keeps its order and size.
            for (int i = 0, length = recruitCards?.Count ?? 0; i < length; i++)
            {
                if (IsCardOfType(recruitCards[i], CardName.GangOfBuckaroos))
                    recruitCards[i] = CardData.GetId(CardName.Gunslinger, GetCardLevel(recruitCards[i], CardName.GangOfBuckaroos));
            }

            var recruitInstantDecks = player.Recruit.InstantDeckCards;
            for (int i = 0, length = recruitInstantDecks?.Count ?? 0; i < length; i++)
            {
                if (IsCardOfType(recruitInstantDecks[i], CardName.GangOfBuckaroos))
                    recruitInstantDecks[i] = CardData.GetId(CardName.Gunslinger, GetCardLevel(recruitInstantDecks[i], CardName.GangOfBuckaroos));
            }

            return base.Migrate(player, manager);
        }

        /// <summary>
        /// True only when the id equals the id of cardName at level 1, 2, 3 or 4.
        /// </summary>
        private bool IsCardOfType(string cardId, CardName cardName)
        {
            return   cardId == CardData.GetId(cardName, 1) ||
                     cardId == CardData.GetId(cardName, 2) ||
                     cardId == CardData.GetId(cardName, 3) ||
                     cardId == CardData.GetId(cardName, 4);
        }

        /// <summary>
        /// Returns the matching level from 1 to 4, or 1 if none matches; here it is only called
        /// after IsCardOfType succeeded, so that fallback is not reached.
        /// </summary>
        private int GetCardLevel(string cardId, CardName cardName)
        {
            if (cardId == CardData.GetId(cardName, 1)) return 1;
            if (cardId == CardData.GetId(cardName, 2)) return 2;
            if (cardId == CardData.GetId(cardName, 3)) return 3;
            if (cardId == CardData.GetId(cardName, 4)) return 4;
            return 1;
        }
    }
}
