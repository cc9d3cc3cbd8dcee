/*
 * Forwards a request to add a member to a posse to the server, after checking that the wrapped
 * command was sent by the local player. The inner command is serialized into a JsonCommand whose
 * Type names AddMemberToPosseCommand, so the receiver knows what to deserialize. Without a server
 * service, it returns OK without sending anything.
 */
using BaseModel;
using System;

namespace WestModel
{
	public class RequestAddToGroupCommand : ModelCommand
	{
		public RequestAddToGroupCommand ()
		{
			
		}


		public AddMemberToPosseCommand Command { get; set; }

		public override IModelCommandRespond Execute (ModelManager manager)
		{
			DrillModelManager dmm = manager as DrillModelManager;
			if (this.Command.SenderId != dmm.Player.HashedId)
			{
				return new DrillModelCommandRespond (this, DrillModelResult.NotSender);
			}

			if (dmm.ServerService != null)
			{
				JsonCommand jsonCommand = new JsonCommand();
				jsonCommand.Command = dmm.GetMessageSerializer().SerializeObject(this.Command);
				jsonCommand.Type = "WestModel.AddMemberToPosseCommand";
				dmm.ServerService.AddGroupMember(this.Command.GroupId, this.Command.JoinerId, jsonCommand);
			}

			return new DrillModelCommandRespond (this, DrillModelResult.OK);
		}
	}
}
