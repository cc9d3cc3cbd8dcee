/*
 * Shows the details of one PVP raid in a popup, either one the player lost or one the player
 * defended. Open stores the result, the screen position and scale of the clicked icon, the icon
 * prefab and an optional callback, then calls the base Open, and OnOpen fills the view. OnOpen
 * sets the labels and elapsed time, then picks the title, buttons and currency rows from the won,
 * revenge and diamond flags. It also lays out troop cards in rows and places a copy of the icon
 * over the clicked one. OnClose marks a new result as viewed through a model command, refreshes
 * the log images and destroys the cards and icon copy. The button handlers run model commands to
 * claim diamonds or start revenge, or load a replay.
 */
using UnityEngine;
using System.Collections.Generic;
using StringExtension;

public class BattleLogPopup : GUIController
{
	public GUIEventTarget clickableClose;
	public GUIEventTarget clickableBG;
	public GUIEventTarget clickableReplay;
	public GUIEventTarget clickableRevenge;
	public GUIEventTarget clickableAlreadyRevenged;
	public GUIEventTarget ClickableClaimReward;
	public GUIEventTarget ClickableNoReward;

	public GameObject RewardClaimed;
	
	public UIGrid ButtonGrid;
	
	public UILabel Title;
	public UILabel OpponentLevel;
	public UILabel OpponentName;
	public UILabel OpponentScore;
	public UILabel TroopsLostTitle;
    /// <summary>
    /// Number of troop cards placed in a row before the layout wraps to the next row.
    /// </summary>
    public int cardPerRow = 10;

	public GameObject battleLogCardPrefab;
	public GameObject battleLogCardContainer;
	public UILabel LostCoins;
	public UILabel LostGoods;
	public UILabel LostSteel;
	public UILabel LostPoints;
	public UILabel RaidTime;
	public UISprite BackGround;
	/// <summary>
	/// The taller background is used when the attacker won and the currency row is shown; the
	/// shorter one is used for defences.
	/// </summary>
	public int BGHeightMax = 520;
	public int BGHeightMin = 420;
	public UISprite ClaimRewardButtonSprite;
	public UILabel ClaimRewardButtonLabel;
	public UISprite DefenceDiamondsIcon;
	public UILabel DefenceRewardDiamondsLabel;

	public Vector3 cardStartPosition;
	public Vector2 cardSpacing;
	
	public Vector3 cardInjuredStartPosition;
	public Vector2 cardInjuredSpacing;
	
	public GameObject CurrencyHolder;
	public Vector3 LostTitlePosition;
	public Vector3 LostTitleEmptyPosition;
	
	public GameObject IconContainer;
	
	public UISprite SteelSprite;
	public UIGrid ResourceGrid;
	
	public GameObject AnimationParent;
	public UICamera BattleLogCamera;
	
	private WestModel.RaidResultData data;
	private List<BattleLogCard> cards;
	private List<BattleLogCard> cardsInjured;
	
	private Vector3 iconPosition;
	private GameObject iconPrefab;
	private GameObject iconObject;
	private ScreenOrientation openOrientation;
	private Vector3 iconScale;
	private System.Action stateChangeCallback;
	/// <summary>
	/// Holds the grid's position as the scene set it, captured the first time steel is shown or
	/// hidden, so the offset for a hidden steel cell can be undone later.
	/// </summary>
	private Vector3? resourceGridPosition;
	
	public void OrientationChange(ScreenOrientation changed, object args)
	{
		// If the screen has turned since the popup opened, the icon copy would no longer line up
		// with the clicked icon, so it is hidden instead.
		if(openOrientation != Screen.orientation && iconObject != null)
		{
			iconObject.SetActive(false);
		}
	}

	protected override void Start()
	{
		base.Start();
		
		// Unknown until OnOpen records the real orientation.
		openOrientation = ScreenOrientation.Unknown;
		
		SetEventHandler(clickableClose, OnClickDarken);
		SetEventHandler(clickableBG, OnClickDarken);
		SetEventHandler(clickableReplay, OnClickReplay);
		SetEventHandler(clickableRevenge, OnClickRevenge);
		SetEventHandler(clickableAlreadyRevenged, OnClickAlreadyRevenged);
		SetEventHandler(ClickableClaimReward, OnClickClaimReward);
		SetEventHandler(ClickableNoReward, OnClickNoReward);
		
		if(GameManager.instance != null)
		{
			GameManager.instance.OnOrientationChange += OrientationChange;
		}

		Close(false);
	}
	
	/// <summary>
	/// Optional arguments allow a call without an icon copy or a state callback; a default scale of
	/// zero would make the copy invisible.
	/// </summary>
	public void Open(WestModel.RaidResultData data, Vector3 iconPosition, GameObject iconPrefab = null, Vector3 currentScale = default(Vector3), System.Action stateChangeCallback = null)
	{
		this.data = data;
		this.iconPosition = iconPosition;
		this.iconScale = currentScale;
		this.iconPrefab = iconPrefab;
		this.stateChangeCallback = stateChangeCallback;
		
		Open();
	}
	
	public void OnDestroy()
	{
		if(GameManager.instance != null)
		{
			// Unsubscribes so the orientation event does not keep calling into a destroyed popup.
			GameManager.instance.OnOrientationChange -= OrientationChange;
		}
	}
	
	protected override void OnOpen()
	{
		openOrientation = Screen.orientation;
		// Refreshing the slider's log images before reading data keeps the list icons in step
		// while the popup is open.
		TownManager.instance.townView.hud.battleLogSlider.RefreshLogImages();
		
		OpponentLevel.text = data.AttackerLevel.ToString();
		OpponentName.text = data.AttackerName;
		OpponentScore.text = Helpers.FormatNumber(data.AttackerScore);
		
		long lifetime = GameManager.instance.playerModel.LifeTime;
		
		// Both times are in milliseconds and are converted to ticks. For example, 90,060,000 ms
		// elapsed gives 1 day, 1 hour and 1 minute, shown as day, hour and minute parts. Seconds
		// are dropped, and any zero part is skipped.
		System.TimeSpan diff = new System.DateTime(lifetime * System.TimeSpan.TicksPerMillisecond)
			- new System.DateTime(data.RaidTargetStartTime * System.TimeSpan.TicksPerMillisecond);
		
		string timeString = string.Empty;
		
		if (diff.Days > 0)
		{
			timeString = diff.Days + LocalizationManager.GetText("LOC_UNIT_DAY") + " ";
		}
		if (diff.Hours > 0)
		{
			timeString = timeString + diff.Hours + LocalizationManager.GetText("LOC_UNIT_HOUR") + " ";
		}
		if (diff.Minutes > 0)
		{
			timeString = timeString + diff.Minutes + LocalizationManager.GetText("LOC_UNIT_MINUTE");
		}
		// Anything under a minute comes out empty here and is shown as zero minutes.
		if (string.IsNullOrEmpty(timeString))
		{
			timeString = "0" + LocalizationManager.GetText("LOC_UNIT_MINUTE");
		}
		
		RaidTime.text = LocalizationManager.GetText("LOC_RAIDED_TIME", timeString);
		
		// Damage dealt
		if (data.AttackerWon)
		{
			// Revenge?
			if (data.IsRevenge)
			{
				// A revenge raid that was lost cannot be revenged again, so both revenge buttons
				// are hidden.
				Title.text = LocalizationManager.GetText("LOC_RAIDED_TITLE_REVENGE");
				
				clickableRevenge.gameObject.SetActive(false);
				clickableAlreadyRevenged.gameObject.SetActive(false);
			}
			else
			{
				Title.text = LocalizationManager.GetText("LOC_RAIDED_TITLE");

				// When revenge is no longer possible, the already-revenged button is shown so a
				// click explains why.
				if (data.CanRevenge)
				{
					clickableRevenge.gameObject.SetActive(true);
					clickableAlreadyRevenged.gameObject.SetActive(false);
				}
				else
				{
					clickableRevenge.gameObject.SetActive(false);
					clickableAlreadyRevenged.gameObject.SetActive(true);
				}
			}
			
			ClickableClaimReward.gameObject.SetActive(false);
			ClickableNoReward.gameObject.SetActive(false);
			RewardClaimed.SetActive(false);
			CurrencyHolder.SetActive(true);
						
			BackGround.height = BGHeightMax;
			
			// The minus sign is added only for a positive loss, so a zero loss shows as plain 0.
			LostCoins.text = (data.DefenderLostCoins > 0 ? "-" : string.Empty) + data.DefenderLostCoins;
			LostGoods.text = (data.DefenderLostGoods > 0 ? "-" : string.Empty) + data.DefenderLostGoods;
			ShowSteelIfNeeded();
			LostPoints.text = (data.BonusScoreLost > 0 ? "-" : string.Empty) + data.BonusScoreLost;
			
			// Pending raid rewards are cleared for every currency, and then the HUD is redrawn so
			// its totals match.
			GameManager.instance.PendingCoins.Clear(RewardSource.Raid);
			GameManager.instance.PendingGoods.Clear(RewardSource.Raid);
			GameManager.instance.PendingSteel.Clear(RewardSource.Raid);
			GameManager.instance.PendingStars.Clear(RewardSource.Raid);
			GameManager.instance.PendingRecruitTime.Clear(RewardSource.Raid);
			
			TownManager.instance.townView.hud.UpdateHUD();
		}
		// Defence
		else
		{
			if (data.IsRevenge)
			{
				Title.text = LocalizationManager.GetText("LOC_RAIDED_TITLE_REVENGE_DEFEND");

				ClickableClaimReward.gameObject.SetActive(false);
				ClickableNoReward.gameObject.SetActive(false);
				RewardClaimed.SetActive(false);
			}
			else
			{
				Title.text = LocalizationManager.GetText("LOC_RAIDED_TITLE_DEFEND");
				
				// A defence is in one of three reward states: claimable diamonds, already claimed,
				// or no reward at all.
				if (!data.DefenceDiamondsClaimed && data.BonusDiamondsForDefence > 0)
				{
					ClickableClaimReward.gameObject.SetActive(true);
					ClickableNoReward.gameObject.SetActive(false);
					RewardClaimed.SetActive(false);
					DefenceRewardDiamondsLabel.text = "x" + data.BonusDiamondsForDefence.ToString();
				}
				else if (data.DefenceDiamondsClaimed && data.BonusDiamondsForDefence > 0)
				{
					ClickableClaimReward.gameObject.SetActive(false);
					ClickableNoReward.gameObject.SetActive(false);
					RewardClaimed.SetActive(true);
				}
				else
				{
					ClickableClaimReward.gameObject.SetActive(false);
					RewardClaimed.SetActive(false);
					ClickableNoReward.gameObject.SetActive(true);
				}
			}
			
			clickableRevenge.gameObject.SetActive(false);
			clickableAlreadyRevenged.gameObject.SetActive(false);

			CurrencyHolder.SetActive(false);
			BackGround.height = BGHeightMin;
		}
		
		// Cards are laid out in a grid. For example, with cardPerRow 10, i = 13 falls in row 1,
		// column 3, at x = 3 * spacing.x and y = -spacing.y from the start position.
		cards = new List<BattleLogCard>();
		int currentRow = -1;
		List<WestModel.CharacterType> types = data.GetUsedTroopTypes();
		// Sorting the types gives the cards a fixed order no matter what order the result lists
		// them in.
		types.Sort();
		
		for (int i = 0; i < types.Count; ++i)
		{
			// New row
			if (i % cardPerRow == 0)
			{
				currentRow++;
			}
			
			GameObject cardObject = Helpers.InstantiateToParent(battleLogCardPrefab, battleLogCardContainer);
			
			cardObject.transform.localPosition = cardStartPosition + new Vector3((i - cardPerRow * currentRow) * cardSpacing.x, -(currentRow * cardSpacing.y), 0.0f);
			BattleLogCard card = cardObject.GetComponent<BattleLogCard>();

			string typeName = Helpers.GetSmallSpriteName(types[i]);
			card.SetType(typeName, data.GetUsedTroopAmount(types[i]));
			
			cards.Add(card);
		}
		
		cardsInjured = new List<BattleLogCard>();
		// Injured cards use their own start position and spacing, but share the container and the
		// cardPerRow wrapping.
		int injredCurrentRow = -1;
		List<WestModel.CharacterType> typesInjured = data.GetInjuredTroopTypes();
		typesInjured.Sort();
		
		for (int i = 0; i < typesInjured.Count; ++i)
		{
			// New row
			if (i % cardPerRow == 0)
			{
				injredCurrentRow++;
			}
			
			GameObject cardObject = Helpers.InstantiateToParent(battleLogCardPrefab, battleLogCardContainer);
			
			cardObject.transform.localPosition = cardInjuredStartPosition + new Vector3((i - cardPerRow * injredCurrentRow) * cardInjuredSpacing.x, -(injredCurrentRow * cardInjuredSpacing.y), 0.0f);
			BattleLogCard card = cardObject.GetComponent<BattleLogCard>();

			string typeName = Helpers.GetSmallSpriteName(typesInjured[i]);
			card.SetType(typeName, data.GetInjuredTroopAmount(typesInjured[i]));
			
			cardsInjured.Add(card);
		}
		
		// Both the title text and its position change, depending on whether any injured cards were
		// placed.
		if (typesInjured.Count > 0)
		{
			TroopsLostTitle.text = LocalizationManager.GetText("LOC_TROOPS_LOST");
			TroopsLostTitle.transform.localPosition = LostTitlePosition;
		}
		else
		{
			TroopsLostTitle.text = LocalizationManager.GetText("LOC_NO_TROOPS_LOST");
			TroopsLostTitle.transform.localPosition = LostTitleEmptyPosition;
		}
		
		// Create the icon
		if (iconPrefab != null)
		{
			iconObject = Helpers.InstantiateToParent(iconPrefab, IconContainer);
			BattleLogItem logItem = iconObject.GetComponent<BattleLogItem>();
			// A null view and parent give a passive copy, one that is not clickable and not
			// rescaled every frame.
			logItem.SetValues(data, null, iconPrefab, null);
			iconObject.transform.localPosition = iconPosition;
			iconObject.transform.localScale = iconScale;
			// The icon is drawn at depth 0, the glow at 1 and the revenge icon at 2, so the
			// revenge icon sits on top.
			logItem.icon.depth = 0;
			logItem.RevengeIcon.depth = 2;
			logItem.RevengeIconGlow.depth = 1;
		}
		
		// The replay button is shown only when the result has a replay id that is not null and not
		// empty.
		if (data.ReplayGuid != null && data.ReplayGuid != string.Empty)
		{
			clickableReplay.gameObject.SetActive(true);
		}
		else
		{
			clickableReplay.gameObject.SetActive(false);
		}
		
		ButtonGrid.enabled = true;
	}
	
	/// <summary>
	/// Hides the steel cell and re-centres the remaining cells, unless steel was lost and the
	/// currency is unlocked for the player.
	/// </summary>
	private void ShowSteelIfNeeded()
	{
		WestModel.PlayerModel player = GameManager.instance.playerModel;
		
		if (!resourceGridPosition.HasValue)
		{
			resourceGridPosition = ResourceGrid.transform.localPosition;
		}
		
		if (data.DefenderLostSteel > 0 && player.IsCurrencyUnlocked(WestModel.CurrencyType.Steel))
		{
			LostSteel.text = (data.DefenderLostSteel > 0 ? "-" : string.Empty) + data.DefenderLostSteel;
			SteelSprite.gameObject.SetActive(true);
			ResourceGrid.repositionNow = true;
			ResourceGrid.transform.localPosition = resourceGridPosition.Value;
		}
		else
		{
			SteelSprite.gameObject.SetActive(false);
			ResourceGrid.repositionNow = true;
			// The grid is shifted left by half of its children's total width, then right by half a
			// cell. For example, with 3 children and cellWidth 100, the offset is -150 + 50 =
			// -100.
			float xOffset = ResourceGrid.transform.childCount * ResourceGrid.cellWidth * 0.5f;
			xOffset = -xOffset + ResourceGrid.cellWidth * 0.5f;
			ResourceGrid.transform.localPosition = new Vector3(xOffset, 
				ResourceGrid.transform.localPosition.y, ResourceGrid.transform.localPosition.z);
		}
	}
	
	protected override void OnClose()
	{
		// Only a result still flagged as new is marked viewed, so the log icon switches from the
		// new sprite to the normal one.
		if (data != null && data.IsNew && GameManager.instance != null 
			&& GameManager.instance.playerModel != null)
		{
			WestModel.SetRaidResultAsViewedCommand command = new WestModel.SetRaidResultAsViewedCommand(GameManager.instance.playerModel);
			command.resultData = data;
			WestModel.DrillModelCommandRespond response = GameManager.instance.modelManager.ExecuteCommand(command) as WestModel.DrillModelCommandRespond;
			 
			WestModel.DrillModelResult modelResult = response.GetModelResult();
			
			if (TownManager.instance != null && TownManager.instance.townView != null &&
				TownManager.instance.townView.hud != null && TownManager.instance.townView.hud.battleLogSlider != null)
			{
				TownManager.instance.townView.hud.battleLogSlider.RefreshLogImages();
			}
		}
		
		if (cards != null)
		{
			for (int i = 0; i < cards.Count; ++i)
			{
				if (cards[i] != null)
				{
					GameObject.Destroy(cards[i].gameObject);
				}
			}
			
			// The lists are set to null after the cards are destroyed, so a later close skips this
			// block.
			cards = null;
		}
		
		if (cardsInjured != null)
		{
			for (int i = 0; i < cardsInjured.Count; ++i)
			{
				if (cardsInjured[i] != null)
				{
					GameObject.Destroy(cardsInjured[i].gameObject);
				}
			}
			
			cardsInjured = null;
		}
		
		if (iconObject != null)
		{
			GameObject.Destroy(iconObject);
		}
	}
	
	protected void OnClickReplay(GUIEventTarget target, string eventType)
	{
		// If this is the first time they click on this
		if (GameManager.instance.CurrentRaidResultData == null)
		{
			GameManager.instance.CurrentRaidResultData = data;
			GameManager.instance.LoadReplay(data.ReplayGuid);
		}
		else // This is needed to skip a full replay load
		{
			GameManager.instance.RestartReplay();
		}
	}
	
	protected void OnClickAlreadyRevenged(GUIEventTarget target, string eventType)
	{
		TownManager.instance.townView.hud.SetNotification("LOC_REVENGE_ONLY_ONCE", 4f);
	}
	
	/// <summary>
	/// Claims the diamonds by the result's Guid. On success it plays a diamond animation from the
	/// icon's screen position, moves the claimed marker to where the button was, and runs the state
	/// callback.
	/// </summary>
	protected void OnClickClaimReward(GUIEventTarget target, string eventType)
	{
		WestModel.ClaimDefenceRewardCommand command = new WestModel.ClaimDefenceRewardCommand(GameManager.instance.playerModel);
		command.Guid = data.Guid;
		
		WestModel.DrillModelCommandRespond response = GameManager.instance.modelManager.ExecuteCommand(command) as WestModel.DrillModelCommandRespond;
		 
		WestModel.DrillModelResult modelResult = response.GetModelResult();
		if (modelResult != WestModel.DrillModelResult.OK)
		{
			TownManager.instance.townView.hud.SetNotification("LOC_UNABLE_TO_CLAIM_PRICE", 4f);
		}
		else
		{
			CollectAnim animation = MapManager.instance.hud.CreateCollectAnim(RewardType.Diamonds);
			animation.gameObject.transform.parent = AnimationParent.gameObject.transform;
			animation.gameObject.transform.localPosition = Vector3.zero;
			Vector3 startPos = CameraController.GetScreenPosition(BattleLogCamera.GetComponent<Camera>(), 
				DefenceDiamondsIcon.transform.position);
			animation.StartAnimation(startPos, data.BonusDiamondsForDefence, null, RewardType.Diamonds, 1);
			RewardClaimed.transform.localPosition = ClickableClaimReward.transform.localPosition;
			RewardClaimed.SetActive(true);
			ClickableClaimReward.gameObject.SetActive(false);
			
			if (stateChangeCallback != null)
			{
				stateChangeCallback();
			}
		}
	}
	
	protected void OnClickNoReward(GUIEventTarget target, string eventType)
	{
		TownManager.instance.townView.hud.SetNotification("LOC_DEFENCE_REWARD_CAUSE_INJURIES", 4f);
	}
	
	protected void OnClickRevenge(GUIEventTarget target, string eventType)
	{
		// This guard stops the command from running if the result can no longer be revenged.
		if (!data.CanRevenge)
		{
			return;
		}
		
		WestModel.RevengeCommand command = new WestModel.RevengeCommand();
		// The command identifies the raid by its position in the player's RaidResults list.
		command.RevengeIndex = GameManager.instance.playerModel.RaidResults.IndexOf(data);
		
		WestModel.DrillModelCommandRespond response = GameManager.instance.modelManager.ExecuteCommand(command) as WestModel.DrillModelCommandRespond;
		 
		WestModel.DrillModelResult modelResult = response.GetModelResult();
		if (modelResult == WestModel.DrillModelResult.OK)
		{
			GameManager.instance.LoadVisitModel(BaseModel.VisitMode.ScoutPVP, new WestModel.GridPosition(-1f, -1f), null);
		}
		else
		{
			TownManager.instance.townView.hud.SetNotification("LOC_UNABLE_TO_REVENGE", 4f);
		}
	}
	
	protected void OnClickDarken(GUIEventTarget target, string eventType)
	{
		// Clearing the current raid result means the next replay click does a full load, not a
		// restart.
		GameManager.instance.CurrentRaidResultData = null;
		
		Close();
	}
}
