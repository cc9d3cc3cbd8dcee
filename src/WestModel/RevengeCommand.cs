/*
 * Sets revenge for the entry at RevengeIndex on the local player through SetRevenge and returns
 * its result. The player comes from the manager, not from ModelId.
 */
using BaseModel;

namespace WestModel
{
	public class RevengeCommand : ModelCommand
	{
		public RevengeCommand ()
		{
			
		}

        public int RevengeIndex { get; set; }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager dmm = manager as DrillModelManager;
            DrillModelResult result = dmm.Player.SetRevenge(this.RevengeIndex);
            return new DrillModelCommandRespond(this, result);
		}
	}
}
