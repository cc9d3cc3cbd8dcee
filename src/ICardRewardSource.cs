using WestModel;

/// <summary>
/// Where a free card draw comes from; the CardReward popup asks it for the command and reports back to it.
/// </summary>
public interface ICardRewardSource
{
	bool SetPendingAnimation { get; }
	bool IsRewardAvailable { get; }
	RecruitModel.DrawDeckType DeckType { get; }
	string AnalyticsIdentifier { get; }
	int TileX { get; }
	int TileY { get; }
	void OnDrawCommandFailed(DrillModelResult result);
	void OnCardClicked(RecruitCard card);
	void OnClose();
	GetCardRewardCommand CreateRewardCommand();
}
