/*
 * Plain records for purchasable products and their schedules. A product has a string Id, quantity,
 * price data, and optional booster, card and fill flags. A schedule holds an IAPId string with
 * long start, end and ending-soon times and an available amount.
 */
using System;

namespace WestModel
{
    public class InAppPurchaseProduct
    {
        public string Id { get; set; }
        public int Quantity { get; set; }
        public int PriceTier { get; set; }
        public CurrencyType Type { get; set; }
        public float PriceUSD { get; set; }
        public bool Active { get; set; }
        public int ShopOrder { get; set; }
        public BoosterType BoosterType { get; set; }
        public CardName CardName { get; set; }
        public int CardRank { get; set; }

        public bool FillCoins { get; set; }
        public bool FillGoods { get; set; }
        public bool FillSteel { get; set; }
    }

    public class InAppPurchaseSchedule
    {
        public int Id { get; set; }
        public string IAPId { get; set; }
        public bool TimeLimited { get; set; }
        public long StartTime { get; set; }
        public long EndTime { get; set; }
        public int AvailableAmount { get; set; }
        public long EndingSoonTime { get; set; }
    }
}
