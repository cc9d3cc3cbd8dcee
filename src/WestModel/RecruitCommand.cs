/*
 * Recruits the card named by CardId through the recruit model selected by ModelId, returning that
 * model's result code without further checks.
 */
using BaseModel;

namespace WestModel
{
	public class RecruitCommand : ModelCommand
	{
		public RecruitCommand ()
		{
			
		}

		public RecruitCommand (RecruitModel recruit) : base(recruit)
		{
			
		}

		public string CardId { get; set; }

		public override IModelCommandRespond Execute (ModelManager manager)
		{
			RecruitModel recruit = manager.GetModel<RecruitModel>(this.ModelId);

			DrillModelResult result = recruit.Recruit(this.CardId);
			return new DrillModelCommandRespond(this, result);
		}
	}
}
