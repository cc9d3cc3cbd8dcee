/*
 * Gives model objects typed access to a DrillModelManager and its GameEconomyData, and keeps both
 * properties out of JSON serialization.
 */
using BaseModel;

namespace WestModel
{
	public abstract class DrillModelObject : ModelObject
	{
		protected DrillModelObject()
		{
		}

		[Newtonsoft.Json.JsonIgnore]
		public new DrillModelManager Manager
		{
			get { return base.Manager as DrillModelManager; }
		}

		[Newtonsoft.Json.JsonIgnore]
		protected GameEconomyData GameEconomyData
		{
			get { return Manager.GameEconomyData; }
		}
	}
}
