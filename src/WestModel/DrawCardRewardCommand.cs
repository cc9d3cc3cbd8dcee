using System;
using BaseModel;

namespace WestModel
{
    /// <summary>
    /// Draws card rewards to visiting player.
    /// Must be done server-side so that clients don't have to share full decks before raids etc.
    /// </summary>
    [Serializable()]
    public class DrawCardRewardCommand : ModelCommand
    {
        /// <summary>
        /// A public field, defaulting to 0, passed to DrawCardRewards as the number of draws.
        /// </summary>
        public int DrawCount = 0;

        public DrawCardRewardCommand()
        {
        }

        public DrawCardRewardCommand(RecruitModel recruit) : base(recruit)
        {
        }

        public RecruitModel.DrawDeckType DeckType { get; set; }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            RecruitModel recruit = manager.GetModel<RecruitModel>(ModelId);
            // The result of DrawCardRewards is returned unchanged.
            DrillModelResult result = recruit.DrawCardRewards(DeckType, DrawCount);
            return new DrillModelCommandRespond(this, result);
        }
    }
}
