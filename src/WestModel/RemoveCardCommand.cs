/*
 * Removes Amount of the card CardId from the troops model named by ModelId. Checks on the card and
 * amount are left to RemoveCards, whose result is returned.
 */
using BaseModel;

namespace WestModel
{
	public class RemoveCardCommand : ModelCommand
	{
		public RemoveCardCommand ()
		{
			
		}

		public RemoveCardCommand (TroopsModel troop) : base(troop)
		{
			
		}

        public string CardId { get; set; }
        public int Amount { get; set; }

		public override IModelCommandRespond Execute (ModelManager manager)
		{
			TroopsModel troop = manager.GetModel<TroopsModel>(this.ModelId);
            DrillModelResult result = troop.RemoveCards(this.CardId, this.Amount);
			return new DrillModelCommandRespond(this, result);
		}
	}
}
