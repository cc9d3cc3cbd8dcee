/*
 * Uses Player.Score as progress. The achievement completes once the score is at least the
 * TargetCount integer parsed from the definition's Params.
 */
using UnityEngine;

namespace WestModel {
	public class GetStarsAchievement : Achievement {
		public int TargetCount;
		
		protected override bool Init ()
		{
			TargetCount = 0;
			// Unparseable Params leaves TargetCount at 0 and returns false.
			if (!int.TryParse(AchievementDefinition.Params, out TargetCount))
			{
				return false;
			}
			
			return true;
		}

		public override int GetProgressStep ()
		{
			return Player.Score;
		}

		public override int GetProgressTarget ()
		{
			return TargetCount;
		}
		
		#region implemented abstract members of Achievement
		
		protected override bool InternalIsCompleted {
			get {
				return Player.Score >= TargetCount;
			}
		}
		
		#endregion
	}
}
