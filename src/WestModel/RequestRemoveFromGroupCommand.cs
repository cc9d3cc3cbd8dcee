/*
 * Returns NoPosse unless the posse is loaded locally. It then passes the posse id, the leaver id
 * and the already serialized command to the server's RemoveGroupMember. Without a server service
 * it still returns OK.
 */
using BaseModel;

namespace WestModel
{
	/// <summary>
	/// Sends a leave or kick command for a posse member to the server.
	/// </summary>
	public class RequestRemoveFromGroupCommand : ModelCommand
	{
		public RequestRemoveFromGroupCommand ()
		{
			
		}

		public string PosseId { get; set; }
		public string LeaverId { get; set; }
		public JsonCommand Command { get; set; }

		public override IModelCommandRespond Execute (ModelManager manager)
		{
			DrillModelManager dmm = manager as DrillModelManager;
			if (dmm.GetGroupModel(this.PosseId) == null)
			{
				return new DrillModelCommandRespond (this, DrillModelResult.NoPosse);
			}

			if (dmm.ServerService != null)
			{
				dmm.ServerService.RemoveGroupMember(this.PosseId, this.LeaverId, this.Command);
			}

			return new DrillModelCommandRespond (this, DrillModelResult.OK);
		}
	}
}
