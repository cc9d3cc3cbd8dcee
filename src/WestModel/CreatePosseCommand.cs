/*
 * Creates a posse in the group model given by GroupId from the name, description, join rule, level
 * requirement, leader and notification that the command carries. The member limit comes from game
 * economy data. Execute returns the command itself, carrying the error code in Error whenever the
 * posse was not saved.
 */
using System;
using BaseModel;
using BaseModel.Utilities;
using System.Collections.Generic;

namespace WestModel
{
    /// <summary>
    /// Creates a new posse
    /// </summary>
    [Serializable()]
    public class CreatePosseCommand : GroupCommandBase
    {
        public CreatePosseCommand()
        {
        }

        public string Description { get; set; }

        public PosseJoinType JoinType { get; set; }

        public string PosseName { get; set; }

        public int LevelRequired { get; set; }

        public PosseMemberInfo Leader { get; set; }

        public string Notification { get; set; }

        public long ModificationTime { get; set; }

        public override GroupCommandBase Execute(ModelManager manager)
        {
            PosseModel posseModel = (PosseModel)manager.GetGroupModel(GroupId);

            // A zero ModificationTime means none was supplied. The command's Time is used instead,
            // and the value stays on the command.
            if (ModificationTime == 0)
            {
                ModificationTime = Time;
            }

            DrillModelManager drillManager = (DrillModelManager)manager;
            int maxMembers = drillManager.GameEconomyData.MaxMembersInPosse;
            int error = posseModel.CreatePosse(
                SenderId, Description, JoinType, maxMembers, PosseName, Leader, LevelRequired, Notification, ModificationTime);
            // CreatePosse returns 0 on success. Saving and the analytics event happen only on an
            // instance that has a server service and whose player sent the command.
            if (error == 0 
                && drillManager.ServerService != null
                && drillManager.Player.HashedId == SenderId)
            {
                drillManager.ServerService.SaveGroupModel(posseModel.Id);

                if (drillManager.Analytics != null)
                {
                    PlayerModel player = drillManager.Player;
                    Dictionary<string, string> eventArgs = new Dictionary<string, string>();
                    eventArgs.Add("player_xp_level", player.Level.ToString());
                    eventArgs.Add("wanted_score", player.Score.ToString());
                    eventArgs.Add("posse_id", GroupId);
                    drillManager.Analytics.CreateEvent("posse_created", eventArgs);
                }
            }
            else
            {
                // This is also reached when creation succeeded but saving was skipped, in which
                // case Error becomes 0.
                Error = error;
            }
            return this;
        }
    }
}
