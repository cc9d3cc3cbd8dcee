/*
 * Asks the map named by ModelId to pick a new opponent for the tile at X and Y through
 * GetNewOpponent, returning the map's result code directly.
 */
using BaseModel;

namespace WestModel
{
	public class ResetOpponentCommand : ModelCommand
	{
		public ResetOpponentCommand ()
		{
			
		}

		public ResetOpponentCommand (MapModel map) : base(map)
		{
			
		}

        public int X { get; set; }
        public int Y { get; set; }

		public override IModelCommandRespond Execute (ModelManager manager)
		{
            MapModel map = manager.GetModel<MapModel>(this.ModelId);

            DrillModelResult result = map.GetNewOpponent(this.X, this.Y);
			return new DrillModelCommandRespond(this, result);
		}
	}
}
