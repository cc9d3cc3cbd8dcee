/*
 * Fills one contributor row with the position followed by a period (3 becomes "3."), the player
 * name and the formatted contributed score.
 */
using UnityEngine;

public class PosseEventContributorLine : MonoBehaviour
{
	public UILabel PositionLabel;
	public UILabel PlayerNameLabel;
	public UILabel ScoreContributedLabel;

	public void SetValues(int position, string playerName, int scoreContributed)
	{
		PositionLabel.text = position + ".";
		PlayerNameLabel.text = playerName;
		ScoreContributedLabel.text = Helpers.FormatNumber(scoreContributed);
	}
}
