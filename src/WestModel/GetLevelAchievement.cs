/*
 * Uses the player's level instead of a blackboard counter. The step is Player.Level, and the
 * achievement completes when that level is at least the integer parsed from Params.
 */
using UnityEngine;

namespace WestModel {
	public class GetLevelAchievement : Achievement {
		public int TargetValue;
		
		protected override bool Init ()
		{
			TargetValue = 0;
			if (!int.TryParse(AchievementDefinition.Params, out TargetValue))
			{
				return false;
			}
			
			return true;
		}

		public override int GetProgressStep ()
		{
			return Player.Level;
		}
		
		public override int GetProgressTarget ()
		{
			return TargetValue;
		}
		
		#region implemented abstract members of Achievement
		
		protected override bool InternalIsCompleted {
			get {
				// For example, a target of 10 completes at level 10 and above.
				return Player.Level >= TargetValue;
			}
		}
		
		#endregion
	}
}
