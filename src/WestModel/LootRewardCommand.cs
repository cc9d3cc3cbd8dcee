/*
 * Claims a loot reward of the chosen currency type from the map model named by ModelId and returns
 * the map's result code unchanged.
 */
using BaseModel;

namespace WestModel
{
	public class LootRewardCommand : ModelCommand
	{
		public LootRewardCommand ()
		{
			
		}

		public LootRewardCommand (MapModel map) : base(map)
		{
			
		}

		public CurrencyType CurrencyType { get; set; }

		public override IModelCommandRespond Execute (ModelManager manager)
		{
			MapModel map = manager.GetModel<MapModel>(this.ModelId);
			DrillModelResult result = map.LootReward(this.CurrencyType);
			return new DrillModelCommandRespond(this, result);
		}
	}
}
