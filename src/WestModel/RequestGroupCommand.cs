/*
 * Checks a serialized group command before relaying it to the server for a posse. The JSON is
 * deserialized by its type name so that its sender and group can be read. An unknown type gives
 * InvalidType, a sender other than the local player gives NotSender, and an unloaded group gives
 * NoPosse. The original JsonCommand, not a re-serialized copy, is what gets sent.
 */
using BaseModel;
using System;

namespace WestModel
{
	public class RequestGroupCommand : ModelCommand
	{
		public RequestGroupCommand ()
		{
			
		}


		/// <summary>
		/// Gets or sets the serialized group command.
		/// </summary>
		/// <value>The command.</value>
		public JsonCommand Command { get; set; }

		public override IModelCommandRespond Execute (ModelManager manager)
		{
			DrillModelManager dmm = manager as DrillModelManager;
			GroupCommandBase groupCommand = dmm.DeserializeGroupCommand(this.Command.Type, this.Command.Command);
			if (groupCommand == null)
			{
				return new DrillModelCommandRespond (this, DrillModelResult.InvalidType);
			}

			if (groupCommand.SenderId != dmm.Player.HashedId)
			{
				return new DrillModelCommandRespond (this, DrillModelResult.NotSender);
			}

			if (dmm.GetGroupModel(groupCommand.GroupId) == null)
			{
				return new DrillModelCommandRespond (this, DrillModelResult.NoPosse);
			}

			if (dmm.ServerService != null)
			{
				dmm.ServerService.SendGroupCommand(groupCommand.GroupId, this.Command);
			}

			return new DrillModelCommandRespond (this, DrillModelResult.OK);
		}
	}
}
