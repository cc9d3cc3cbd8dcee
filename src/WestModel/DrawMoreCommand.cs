/*
 * Asks the recruit model given by ModelId to draw more cards. The diamond snapshot is taken before
 * DrawMore, so on success the virtual goods report and the diamond spend report reflect what the
 * draw consumed.
 */
using System;
using BaseModel;
using BaseModel.Utilities;

namespace WestModel
{
    /// <summary>
    /// Wants to draw more cards
    /// </summary>
    [Serializable()]
    public class DrawMoreCommand : ConsumeCurrencyCommand
    {
        public DrawMoreCommand()
        {
        }

        public DrawMoreCommand(RecruitModel recruit) : base(recruit)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager drillManager = (DrillModelManager)manager;
            InitInitialDiamonds(drillManager);
            RecruitModel model = manager.GetModel<RecruitModel>(ModelId);
            DrillModelResult result = model.DrawMore();

            if (result == DrillModelResult.OK)
            {
                ReportVirtualGoods(drillManager, "Draw More");
                ReportDiamondsIfUsed(drillManager, "Draw more");
            }
            return new DrillModelCommandRespond(this, result);
        }
    }
}
