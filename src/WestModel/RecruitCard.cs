/*
 * Holds a card id and count alongside the card's data. JSON skips the data, so a loaded card has
 * only its id and count until CardData is set.
 */
using System;

using Newtonsoft.Json;

namespace WestModel
{
    using UnityEngine;

    public class RecruitCard : IComparable<RecruitCard>
    {
        public RecruitCard() { }

        public RecruitCard(CardData cardData)
        {
            CardData = cardData;
            // The id is copied from the data, so a null cardData throws here.
            CardId = CardData.Id;
        }

        /// <summary>
        ///     Card especification
        /// </summary>
        public string CardId { get; set; }

        /// <summary>
        ///     Card amount
        /// </summary>
        public int Count { get; set; }

        [JsonIgnore]
        public CardData CardData { get; set; }

        public int CompareTo(RecruitCard other)
        {
            // Sorts by ascending rarity range, then descending rarity control, then by id.
            // CardData must be set on both cards.
            if (CardData.RarityRange < other.CardData.RarityRange)
                return -1;

            if (CardData.RarityRange > other.CardData.RarityRange)
                return 1;

            if (CardData.RarityControl > other.CardData.RarityControl)
                return -1;

            if (CardData.RarityControl < other.CardData.RarityControl)
                return 1;

            return CardId.CompareTo(other.CardId);
        }
    }
}
