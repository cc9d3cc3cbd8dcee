using System.Reflection;
using BaseModel;

namespace WestModel
{
	/// <summary>
	/// One step of save upgrading. The manager runs every migration whose Version is newer than the
	/// save's, oldest first: all Migrate calls, then all PostMigrate calls. The player has its
	/// manager and has been initialized, but not started.
	/// </summary>
	public abstract class DrillModelMigration
	{
		public string Version { get; set; }

		public virtual bool Migrate(PlayerModel player, DrillModelManager manager)
		{
			return true;
		}

		public virtual bool PostMigrate(PlayerModel player, DrillModelManager manager)
		{
			return true;
		}

		/// <summary>
		/// Fills a property that old saves lack, through reflection since such properties have no
		/// public setter. A value that is already there is kept. A new model gets the target's
		/// manager and is initialized.
		/// </summary>
		protected void InitializeProperty(object target, string propertyName, object value)
		{
			PropertyInfo property = target.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (property == null || property.GetValue(target, null) != null)
				return;
			property.SetValue(target, value, null);
			ModelObject owner = target as ModelObject;
			if (owner == null || owner.Manager == null)
				return;
			ModelObject model = value as ModelObject;
			if (model != null)
			{
				model.SetManager(owner.Manager);
				model.Initialize();
				return;
			}
			MethodInfo setManager = value.GetType().GetMethod("SetManager", new System.Type[] { typeof(ModelManager) });
			if (setManager != null)
				setManager.Invoke(value, new object[] { owner.Manager });
		}
	}
}
