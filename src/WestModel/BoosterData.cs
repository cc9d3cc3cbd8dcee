/*
 * Plain record giving each booster type a price and an effect amount.
 */
namespace WestModel
{
    public class BoosterData
    {
        public BoosterType Id { get; set; }
        public int Price { get; set; }
        public int EffectAmount { get; set; }
    }
}
