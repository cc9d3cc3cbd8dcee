/*
 * Maps the score gap between two players to win and loss scores through five offset bands, ordered
 * from very easy to very hard. GetWinScore uses defender minus attacker, and GetLossScore uses
 * attacker minus defender. Both scan every band in that order and take the last one whose Matches
 * accepts the gap. A band is a closed upper limit, a closed lower limit, or a range whose ends are
 * exclusive unless flagged.
 */
namespace WestModel
{
	public class WantedScoreCategory
	{
		public WantedScoreCategory ()
		{
		}
		
		public int WantedScore { get; set; }
		
		public MaxScoreOffset VeryEasyScoreOffset { get; set; }
		public RangeScoreOffset EasyScoreOffset { get; set; }
		public RangeScoreOffset ScoreInPar { get; set; }
		public RangeScoreOffset HardScoreOffset { get; set; }
		public MinScoreOffset VeryHardScoreOffset { get; set; }
		
		public int GetWinScore(int attackerScore, int defenderScore) {
			ScoreOffset match = GetMatchingOffset(defenderScore - attackerScore, VeryEasyScoreOffset, EasyScoreOffset, ScoreInPar, HardScoreOffset, VeryHardScoreOffset);
			return match.WinScore;
		}
		/// <summary>
		/// Parameters come in defender, attacker order, the reverse of GetWinScore.
		/// </summary>
		public int GetLossScore(int defenderScore, int attackerScore) {
			ScoreOffset match = GetMatchingOffset(attackerScore - defenderScore, VeryEasyScoreOffset, EasyScoreOffset, ScoreInPar, HardScoreOffset, VeryHardScoreOffset);
			return match.LossScore;
		}
		
		/// <summary>
		/// A later matching band overrides an earlier one, so overlaps resolve toward the hard end.
		/// Unset bands are skipped, and no match returns null.
		/// </summary>
		private ScoreOffset GetMatchingOffset(int offset, params ScoreOffset[] offsets) {
			ScoreOffset matchingOffset = null;
			for(int i = 0; i < (offsets == null ? 0 : offsets.Length); i++) {
				if(offsets[i] != null && offsets[i].Matches(offset)) {
					matchingOffset = offsets[i];
				}
			}
			return matchingOffset;
		}
	}
	
	public abstract class ScoreOffset {
		
		public int WinScore;
		public int LossScore;
		
		public abstract bool Matches(int offset);
	}
	
	public class RangeScoreOffset : ScoreOffset {
		public int MinBound;
		public int MaxBound;
		public bool IncludeMinBound;
		public bool IncludeMaxBound;
		
		public RangeScoreOffset(int min, int max, bool includeMinBound = false, bool includeMaxBound = false)
		{
			this.MinBound =  min;
			this.MaxBound = max;
			this.IncludeMinBound = includeMinBound;
			this.IncludeMaxBound = includeMaxBound;
		}
		
		public override bool Matches(int offset)
		{
			// With default flags both ends are excluded, e.g. a range of -5 to 5 accepts -4
			// through 4. Flagging both ends makes it accept -5 through 5.
			bool greaterCheck = IncludeMinBound ? offset >= MinBound : offset > MinBound;
			bool lessCheck = IncludeMaxBound ? offset <= MaxBound : offset < MaxBound;
			return greaterCheck && lessCheck;
		}
	}
	
	public class MaxScoreOffset : ScoreOffset {
		public int MaxBound;
		
		public MaxScoreOffset(int max)
		{
			this.MaxBound = max;
		}
		
		public override bool Matches(int offset)
		{
			// Accepts every gap at or below MaxBound, e.g. MaxBound -10 takes -10 and -50.
			return offset <= MaxBound;
		}
	}

	public class MinScoreOffset : ScoreOffset {
		public int MinBound;
		
		public MinScoreOffset(int min)
		{
			this.MinBound = min;
		}
		
		public override bool Matches(int offset)
		{
			// Accepts every gap at or above MinBound.
			return offset >= MinBound;
		}
	}
}
