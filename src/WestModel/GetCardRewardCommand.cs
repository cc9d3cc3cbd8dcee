/*
 * Collects a card reward from the recruit model given by ModelId. It passes the card identifier,
 * the DiamondsAsBought flag and the card source to GetCardReward and returns that result
 * unchanged.
 */
using System;
using BaseModel;

namespace WestModel
{
    /// <summary>
    /// Card reward can be picked up
    /// </summary>
    [Serializable()]
    public class GetCardRewardCommand : ModelCommand
    {
        public GetCardRewardCommand()
        {
        }

        public GetCardRewardCommand(RecruitModel recruit) : base(recruit)
        {
        }

        /// <summary>
        /// Identifier of the reward.
        /// </summary>
        public string CardId { get; set; }

        public bool DiamondsAsBought { get; set; }

        public CardSource CardSource { get; set; }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            RecruitModel recruit = manager.GetModel<RecruitModel>(ModelId);
            DrillModelResult result = recruit.GetCardReward(CardId, DiamondsAsBought, CardSource);
            return new DrillModelCommandRespond(this, result);
        }
    }
}
