/*
 * Defines a card by name and rank with unlock levels, rarity, deck weights, combine costs and a
 * string-to-string effect parameter map. The typed getters parse that map's text on every call,
 * and Id joins name and rank into one key.
 */
using System;
using System.Collections.Generic;

namespace WestModel
{
    public class CardData
    {
        public CardName Name { get; set; }
        public int Rank { get; set; }
        public int SaloonLevelUnlock { get; set; }
        public int SaloonLevelLock { get; set; }
        public int ManagementOrder { get; set; }
        public CardRarityRange RarityRange { get; set; }
        public float RarityControl { get; set; }
        public CharacterType CharacterType { get; set; }
        public CardEffectType EffectType { get; set; }
        public Dictionary<string, string> EffectParams { get; set; }
        public int HousingSpace { get; set; }
        public int DeploymentCost { get; set; }
        public int CombineCount { get; set; }
        public int CombineCostCoins { get; set; }
        public int CombineCostGoods { get; set; }
        public int CombineCostSteel { get; set; }
        public int CommonDeck { get; set; }
        public int RareDeck { get; set; }
        public int EpicDeck { get; set; }
        public int LegendaryDeck { get; set; }
        public int PVPDeck { get; set; }
        public int PVEDeck { get; set; }
        public int CampFullDeck { get; set; }
        public int AdDeck { get; set; }
        public int CardValue { get; set; }
        public List<DeckName> ExcludeFromDecks { get; set; }
        protected string id = null;

        /// <summary>
        /// Built on first read and then cached in id, so changing Name or Rank afterwards leaves Id
        /// unchanged.
        /// </summary>
        public string Id
        {
            get { if (id == null) id = GetId(Name, Rank); return id; }
        }

        /// <summary>
        /// An absent key gives 0; a present value goes through int.Parse, which throws on
        /// non-integer text.
        /// </summary>
        public int GetEffectParamInt(string key)
        {
            if (EffectParams.ContainsKey(key))
            {
                string value = EffectParams[key];
                return int.Parse(value);
            }

            return 0;
        }

        /// <summary>
        /// The value is pipe-separated, so "4|8|12" yields {4, 8, 12}; an absent key yields a
        /// one-element array holding 0, not an empty one.
        /// </summary>
        public int[] GetEffectParamIntArray(string key)
        {
            if (EffectParams.ContainsKey(key))
            {
                string[] split = EffectParams[key].Split('|');
                int[] values = new int[split.Length];
                for (int i = 0; i < split.Length; ++i)
                {
                    values[i] = int.Parse(split[i]);
                }
                return values;
            }
            else
            {
                return new int[1];
            }
        }

        public float GetEffectParamFloat(string key)
        {
            if (EffectParams.ContainsKey(key))
            {
                string value = EffectParams[key];
                return float.Parse(value);
            }

            return 0f;
        }

        /// <summary>
        /// Enum.Parse matches the text to a member name of T and throws if none fits; an absent key
        /// gives default(T).
        /// </summary>
        public T GetEffectParamEnum<T>(string key)
        {
            if (EffectParams.ContainsKey(key))
            {
                return (T)Enum.Parse(typeof(T), EffectParams[key]);
            }

            return default(T);
        }

        /// <summary>
        /// Returns false for a null map, a missing key or text that bool.TryParse rejects; that
        /// parse accepts "true" in any letter case.
        /// </summary>
        public bool IsInstantCard()
        {
            string value;
            if (EffectParams != null && EffectParams.TryGetValue("instant", out value))
            {
                bool isInstant = false;
                if (bool.TryParse(value, out isInstant))
                {
                    return isInstant;
                }
            }

            return false;
        }

        /// <summary>
        /// Joins the name text and the rank with an underscore, so rank 2 gives the name followed
        /// by "_2".
        /// </summary>
        public static string GetId(CardName name, int rank)
        {
            return name.ToString() + "_" + rank.ToString();
        }
    }
}
