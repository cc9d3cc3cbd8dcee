/*
 * Tracks collected silver packs. Progress is the Counter.SilverPacks.Collected blackboard counter,
 * and completion comes when it reaches the integer target parsed from Params.
 */
using UnityEngine;

namespace WestModel {
	public class CollectSilverPacksAchievement : Achievement {

		public int TargetValue;

		protected override bool Init ()
		{
			TargetValue = 0;
			// TryParse fills the target directly; a failure leaves it at 0 and Init returns false.
			if (!int.TryParse(AchievementDefinition.Params, out TargetValue))
			{
				return false;
			}

			return true;
		}

		public override int GetProgressStep ()
		{
			int count = Blackboard.GetCounter ("Counter.SilverPacks.Collected", 0);
			return count;
		}

		public override int GetProgressTarget ()
		{
			return TargetValue;
		}

		#region implemented abstract members of Achievement

		protected override bool InternalIsCompleted {
			get {
				int count = Blackboard.GetCounter ("Counter.SilverPacks.Collected", 0);

				return count >= TargetValue;
			}
		}

		#endregion
	}
}
