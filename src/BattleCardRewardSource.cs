/*
 * Supplies the card reward shown after a raid. It captures the player's raid result when it is
 * constructed and uses it to decide whether a reward exists and which deck it is drawn from. It
 * builds the reward command from the player's recruit model and, when a card is clicked, hands
 * goods, gold and time plus the chosen card to the game manager.
 */
using UnityEngine;
using WestModel;
using WestModel.Battle;

public class BattleCardRewardSource : ICardRewardSource {

	private bool setPendingAnimation;
	private RaidResultData resultData;
	private PlayerModel playerModel;

	public BattleCardRewardSource(bool setPendingAnimation, PlayerModel playerModel, int tileX, int tileY) {
		this.setPendingAnimation = setPendingAnimation;
		// The result is read once here, so later changes to the player's RaidResultData are not
		// seen by this instance.
		resultData = playerModel.RaidResultData;
		this.playerModel = playerModel;
		TileX = tileX;
		TileY = tileY;
	}

	public bool SetPendingAnimation { get { return setPendingAnimation; } }

	/// <summary>
	/// Only a raid the attacker won yields a card.
	/// </summary>
	public bool IsRewardAvailable { get { return resultData.AttackerWon; } }

	/// <summary>
	/// PVE raids draw from the PVE deck, the others from the PVP deck.
	/// </summary>
	public RecruitModel.DrawDeckType DeckType { get { return resultData.IsPVE ? RecruitModel.DrawDeckType.PVE : RecruitModel.DrawDeckType.PVP; } }

	public string AnalyticsIdentifier { get { return "BattleReward"; } }

	public int TileX { get; protected set; }
	public int TileY { get; protected set; }

	public void OnDrawCommandFailed(DrillModelResult result) {
		TownManager.instance.townView.hud.FinishRaidResults();
	}

	public void OnCardClicked(RecruitCard card) {
		// The pending-animation flag given at construction is passed on here.
		GameManager.instance.RewardGoodsAndGoldAndTime(setPendingAnimation);
		// The card is only recorded as pending here; nothing in this class shows it.
		GameManager.instance.PendingCard = card.CardId;
	}

	public void OnClose() {}

	public GetCardRewardCommand CreateRewardCommand() {
		return new GetCardRewardCommand(this.playerModel.Recruit);
	}
}
