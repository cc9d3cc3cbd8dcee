/*
 * Grants a card reward earned by watching a video ad, reusing GetCardRewardCommand for the grant
 * itself. Execute first requires that a reward is available and that one is pending; otherwise it
 * logs a possible-cheating analytics event and fails with Error. On success it logs the reward,
 * clears the pending flag, counts the ad and then hands over to the base command.
 */
using System.Collections.Generic;
using BaseModel;

namespace WestModel
{
	public class GetVideoAdCardRewardCommand : GetCardRewardCommand
	{
		public GetVideoAdCardRewardCommand ()
		{

		}

		public GetVideoAdCardRewardCommand (RecruitModel recruit) : base(recruit)
		{
			
		}

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            // Set before any check, so the base grant treats the diamonds as bought and records
            // the card as coming from an ad.
            this.DiamondsAsBought = true;
            this.CardSource = WestModel.CardSource.Ad;
            RecruitModel recruit = manager.GetModel<RecruitModel>(ModelId);
            PlayerModel player = recruit.Player;
            DrillModelManager dmm = manager as DrillModelManager;

            if (!player.IsVideoAdRewardAvailable() || !player.PendingVideoAdReward)
            {
                if (dmm.Analytics != null)
                {
                    Dictionary<string, string> analytics = new Dictionary<string, string>();
                    // Both times are divided by 1000 before the interval is added; for example,
                    // reward time 100000, interval 300 and lifetime 250000 give 100 + 300 - 250 =
                    // 150.
                    analytics.Add("timeleft", ((player.VideoAdRewardTime / 1000L + dmm.GameEconomyData.VideoAdTimeInterval) - player.LifeTime / 1000L).ToString());
                    analytics.Add("waspending", player.PendingVideoAdReward.ToString());
                    dmm.Analytics.CreateEvent("videoads_possiblecheating", analytics);
                }

                return new DrillModelCommandRespond(this, DrillModelResult.Error);
            }

            if (dmm.Analytics != null)
            {
                Dictionary<string, string> analytics = new Dictionary<string, string>();
                analytics.Add("cardid", this.CardId);
                dmm.Analytics.CreateEvent("videoads_rewarded", analytics);                
            }


            // The reward timestamp is set only when no ad has been served yet; later ads keep it.
            if (player.VideoAdsServed == 0)
            {
                player.VideoAdRewardTime = player.LifeTime;
            }
            // Clearing the pending flag makes a repeat of this command fail the check above until
            // the flag is set again.
            player.PendingVideoAdReward = false;
            player.VideoAdsServed++;

            return base.Execute(manager);
		}
    }
}
