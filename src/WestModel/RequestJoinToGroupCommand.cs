/*
 * Sends the local player's request to join a posse to the server. It rejects commands whose sender
 * is anyone else. It then serializes the AddMemberToPosseCommand into a JsonCommand with its type
 * name and passes it to JoinGroup along with the group and joiner ids.
 */
using BaseModel;
using System;

namespace WestModel
{
	public class RequestJoinToGroupCommand : ModelCommand
	{
		public RequestJoinToGroupCommand ()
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
				dmm.ServerService.JoinGroup(this.Command.GroupId, this.Command.JoinerId, jsonCommand);
			}

			return new DrillModelCommandRespond (this, DrillModelResult.OK);
		}
	}
}
