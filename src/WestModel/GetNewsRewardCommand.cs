/*
 * Collects the reward of one news issue for the player given by ModelId and reports it to
 * analytics. The reward's diamond value is measured as the player's diamond count after RewardNews
 * minus the count before it.
 */
using System;
using BaseModel;
using BaseModel.Utilities;
using System.Collections.Generic;

namespace WestModel
{
    /// <summary>
    /// Picks reward from old news
    /// </summary>
    [Serializable()]
    public class GetNewsRewardCommand : ModelCommand
    {
        public GetNewsRewardCommand()
        {
        }

        public GetNewsRewardCommand(PlayerModel player) : base(player)
        {
        }

        public int Issue { get; set; }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = (DrillModelManager)manager;
            PlayerModel model = manager.GetModel<PlayerModel>(ModelId);
            int diamondsBefore = drillManager.Player.Diamonds.Value;
            DrillModelResult result = model.RewardNews(Issue);
            // The event is sent whatever RewardNews returned. A failed reward that leaves diamonds
            // unchanged reports 0; for example, 120 before and 120 after gives 0.
            if (drillManager.Analytics != null)
            {
                Dictionary<string, string> eventArgs = new Dictionary<string, string>();
                eventArgs.Add("User_id", drillManager.Player.HashedId);
                eventArgs.Add("Player_xp_level", drillManager.Player.Level.ToString());
                eventArgs.Add("News_Issue", Issue.ToString());
                eventArgs.Add("Amount_of_diamonds", (drillManager.Player.Diamonds.Value - diamondsBefore).ToString());
                drillManager.Analytics.CreateEvent("collect_news_reward", eventArgs);
            }
            return new DrillModelCommandRespond(this, result);
        }
    }
}
