/*
 * Displays one tier segment of a posse event progress track. SetValues builds the teaser card and
 * labels and stores the tier that claiming uses. SetTrainPosition and SetPointsBadgePosition map a
 * score to an x offset within ObjectiveItemWidth. SetClaimable attaches OnClaimReward to the claim
 * button; that handler sends the claim command and, on OK, animates the pack and switches to the
 * claimed look. SetValues should precede SetUnavailable, SetCardSepia and claiming, since it
 * creates teaserCard and sets tier.
 */
using UnityEngine;
using WestModel;

public class PosseEventObjectiveView : MonoBehaviour
{
	public UILabel PosseName;
	public UISprite PosseEmblemIcon;
	public UISprite IconBackground;
	public UISprite IconOverlay;
	public UILabel PosseScoreLabel;
	public UILabel ObjectiveScoreLabel;
	public UISprite TickerIcon;
	public UISprite RewardPackIcon;
	public UILabel RewardPackNameLabel;
	public GameObject PosseScoreBadge;
	public GameObject Train;
	public GameObject RewardHeader;
	public GameObject CardTeaser;
	public UISprite MilestoneDividerIcon;
	public GameObject StartAreaDescription;
	public GameObject RewardCardContainer;
	public GameObject RewardCardPrefab;
	public UILabel RewardCardDescriptionLabel;
	public UILabel StartDescriptionLabel;
	public GUIEventTarget ClaimButton;
	public UISprite ClaimButtonSprite;
	public GameObject ClaimParent;
	public float RewardZoomTime;
	/// <summary>
	/// Pixel width of the segment, used for both icon widths and as the upper bound of the
	/// score-to-position mapping.
	/// </summary>
	public int ObjectiveItemWidth = 250;

	/// <summary>
	/// Set by SetValues and sent by OnClaimReward as the tier to claim; it stays 0 if SetValues has
	/// not run.
	/// </summary>
	private int tier;
	/// <summary>
	/// Null until CreateTeaserCard runs; SetCardSepia skips it while null.
	/// </summary>
	private RecruitCard teaserCard;

	public void SetPosseDetails(string posseName)
	{
		PosseName.gameObject.SetActive(true);
		PosseName.text = posseName;

		PosseEmblemIcon.gameObject.SetActive(true);
	}

	public void SetValues(int objectiveScore, int tier, DeckName rewardDeck)
	{
		string cardId = GetTeaserCard(tier);
		this.tier = tier;

		IconBackground.width = ObjectiveItemWidth;
		IconOverlay.width = ObjectiveItemWidth;

		CreateTeaserCard(cardId);

		// The label always shows the count 1 followed by the deck name.
		RewardPackNameLabel.text = string.Format("{0} {1}", "1", GameManager.instance.GetDeckName(rewardDeck));
		// Decks other than the three listed pairs get an empty sprite name.
		RewardPackIcon.spriteName = GetRewardPackIcon(rewardDeck);

		ObjectiveScoreLabel.text = LocalizationManager.GetText("LOC_POSSE_EVENT_REWARD_PACK_OBJECTIVE", new object[] { Helpers.FormatNumber(objectiveScore) });
		RewardCardDescriptionLabel.text = LocalizationManager.GetText("LOC_POSSE_EVENT_REWARD_DESC", GameManager.instance.GetCardName(cardId));
	}

	public void SetTrainPosition(int rangeStart, int rangeEnd, int posseScore)
	{
		Train.SetActive(true);

		float posX = GetHorizontalPositionOnRange(rangeStart, rangeEnd, posseScore);
		// Only x moves; the train keeps its current y and z.
		Train.transform.localPosition = new Vector3(posX, Train.transform.localPosition.y, Train.transform.localPosition.z);
	}

	public void SetPointsBadgePosition(int rangeStart, int rangeEnd, int posseScore)
	{
		PosseScoreBadge.SetActive(true);

		float posX = GetHorizontalPositionOnRange(rangeStart, rangeEnd, posseScore);
		// The badge shows the formatted score even when the position is clamped to an end of the
		// segment.
		PosseScoreLabel.text = Helpers.FormatNumber(posseScore);
		PosseScoreBadge.transform.localPosition = new Vector3(posX, PosseScoreBadge.transform.localPosition.y, PosseScoreBadge.transform.localPosition.z);
	}

	public void HideObjectiveDetails()
	{
		// hide all objective details for LastTier
		ObjectiveScoreLabel.gameObject.SetActive(false);
		RewardHeader.SetActive(false);
		CardTeaser.SetActive(false);
		MilestoneDividerIcon.gameObject.SetActive(false);
		StartAreaDescription.SetActive(true);

		// set different text for different posse event types
		GameEconomyData gameEconomyData = GameManager.instance.gameEconomyData;
		long timeStamp = GameManager.instance.UtcTimeStamp;
		// The text depends on the raid site type of the latest event at the current UTC time:
		// CattleBattle gets the default text, and every other type gets the gold rush text.
		PosseEventInfo info = gameEconomyData.PosseEventData.GetLatestEvent(timeStamp);
		RaidSiteType type = info.RaidSiteType;
		if (type == RaidSiteType.CattleBattle)
		{
			StartDescriptionLabel.text = LocalizationManager.GetText("LOC_POSSE_EVENT_START_DESCRIPTION");
		}
		else
		{
			StartDescriptionLabel.text = LocalizationManager.GetText("LOC_POSSE_EVENT_START_DESCRIPTION_GOLDRUSH");
		}
	}

	protected void OnClaimReward(GUIEventTarget target, string eventType)
	{
		Debug.Log("send claim command");
		GameManager gameManager = GameManager.instance;
		ClaimPosseEventRewardCommand claimCommand = new ClaimPosseEventRewardCommand(gameManager.playerModel);
		claimCommand.EventName = GameManager.instance.playerModel.GetPosseModelActuallyIn().LatestPosseEventName;
		claimCommand.Tier = this.tier;

		// The command runs at once, and its result is read from the response right away.
		DrillModelCommandRespond respond = GameManager.instance.modelManager.ExecuteCommand(claimCommand) as DrillModelCommandRespond;
		DrillModelResult result = respond.GetModelResult();

		// A failure only shows a notification. Success animates the pack icon into the dialog,
		// switches to the claimed look and refreshes the dialog's notification.
		if (result != DrillModelResult.OK)
		{
			TownView townView = TownManager.instance.townView;
			townView.hud.SetNotification("LOC_POSSE_EVENT_CANNOT_REWARD", 4f);
		}
		else
		{
			MapManager.instance.hud.PosseEventDialog.AnimatePack(RewardPackIcon.gameObject, RewardZoomTime);
			SetRewardClaimed();
			MapManager.instance.hud.PosseEventDialog.SetPosseEventNotification();
		}
	}

	public void SetClaimable()
	{
		ClaimParent.SetActive(true);
		TickerIcon.gameObject.SetActive(true);
		RewardCardDescriptionLabel.gameObject.SetActive(false);
		// Claiming is enabled by attaching this handler; SetRewardClaimed removes it by passing
		// null.
		ClaimButton.SetEventHandler(this.OnClaimReward, null);
	}

	public void SetUnavailable()
	{
		// Each icon gets the atlas ResolveUIAtlasForSprite returns for its current sprite name,
		// then SetCardSepia runs on the teaser.
		PosseEmblemIcon.atlas = MapManager.instance.hud.ResolveUIAtlasForSprite(PosseEmblemIcon.spriteName, true, false);
		IconBackground.atlas = MapManager.instance.hud.ResolveUIAtlasForSprite(IconBackground.spriteName, true, false);
		IconOverlay.atlas = MapManager.instance.hud.ResolveUIAtlasForSprite(IconOverlay.spriteName, true, false);
		TickerIcon.atlas = MapManager.instance.hud.ResolveUIAtlasForSprite(TickerIcon.spriteName, true, false);
		MilestoneDividerIcon.atlas = MapManager.instance.hud.ResolveUIAtlasForSprite(MilestoneDividerIcon.spriteName, true, false);
		RewardPackIcon.atlas = MapManager.instance.hud.ResolveUIAtlasForSprite(RewardPackIcon.spriteName, true, false);

		SetCardSepia();
	}

	public void SetRewardClaimed()
	{
		ClaimParent.SetActive(true);
		TickerIcon.gameObject.SetActive(true);
		RewardCardDescriptionLabel.gameObject.SetActive(false);
		// The grey button sprite plus a null handler leave the claim button inert after a claim.
		ClaimButtonSprite.spriteName = "ui_btn_bg_gray";
		ClaimButton.SetEventHandler(null, null);
		RewardPackIcon.atlas = MapManager.instance.hud.ResolveUIAtlasForSprite(RewardPackIcon.spriteName, true, false);
	}

	/// <summary>
	/// Linear mapping: x = width * (score - start) / (end - start), clamped to [0, width]. For
	/// range 1000 to 2000, width 250 and score 1400, x is 100; a score past the end gives 250. A
	/// zero or negative range length returns 0.
	/// </summary>
	private float GetHorizontalPositionOnRange(int rangeStart, int rangeEnd, int posseScore)
	{
		int length = rangeEnd - rangeStart;
		if (length > 0)
		{
			float divisor = ObjectiveItemWidth / (float)length;
			return Mathf.Clamp(divisor * (posseScore - rangeStart), 0, ObjectiveItemWidth);
		}
		return 0;
	}

	private string GetRewardPackIcon(DeckName rewardDeck)
	{
		// Each pair of train pack decks shares one icon per tier.
		if (rewardDeck == DeckName.TrainPack1 || rewardDeck == DeckName.TrainPackGR1) return "ui_icon_event_pack1";
		if (rewardDeck == DeckName.TrainPack2 || rewardDeck == DeckName.TrainPackGR2) return "ui_icon_event_pack2";
		if (rewardDeck == DeckName.TrainPack3 || rewardDeck == DeckName.TrainPackGR3) return "ui_icon_event_pack3";

		return string.Empty;
	}

	private string GetTeaserCard(int tier)
	{
		PlayerModel playerModel = GameManager.instance.playerModel;
		PosseModel posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();

		// if we cannot get card from the server, we use gunslinger
		string cardId = CardData.GetId(CardName.Gunslinger, 1);
		// The fallback is replaced only when the player, the posse and the latest event model all
		// exist.
		if (playerModel != null && posseModel != null && playerModel.GetPosseEvent(posseModel.LatestPosseEventName) != null)
		{
			cardId = playerModel.GetPosseEvent(posseModel.LatestPosseEventName).GetCardRewardForTier(tier);
		}

		return cardId;
	}

	private void CreateTeaserCard(string cardId)
	{
		GameObject card = Helpers.InstantiateToParent(RewardCardPrefab, RewardCardContainer.gameObject);

		// initialize card script type to card id
		teaserCard = card.GetComponent<RecruitCard>();
		teaserCard.SetType(cardId, 1);
		// The teaser is set to depth 20, with effects off and the front face showing.
		teaserCard.SetDepth(20);
		teaserCard.DisableFX();
		teaserCard.SetBackface(false);

		// enable the card
		teaserCard.characterSprite.gameObject.SetActive(true);
		teaserCard.FrontFaceRoot.SetActive(true);

		// hide name and star information
		teaserCard.infoHolder.SetActive(false);

		// transform just the picture, not the numbers!
		teaserCard.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
	}

	public void SetCardSepia()
	{
		if (teaserCard != null)
		{
			// Its only effect is UpdateAmount(0) on the teaser card, and it does nothing before a
			// teaser exists.
			teaserCard.UpdateAmount(0);
		}
	}

	public void SetBackgroundOverlay(string spriteName)
	{
		IconOverlay.spriteName = spriteName;
	}
}
