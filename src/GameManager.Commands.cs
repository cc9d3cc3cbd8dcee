using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WestModel;

/// <summary>
/// Commands that cost currency, card and purchase use, the post-raid rewards, town repositioning,
/// the map toggle and the tutorial starters.
/// </summary>
public partial class GameManager
{
	public PendingReward PendingCoins { get; protected set; }
	public PendingReward PendingGoods { get; protected set; }
	public PendingReward PendingSteel { get; protected set; }
	public PendingReward PendingStars { get; protected set; }
	public PendingReward PendingDiamonds { get; protected set; }
	public PendingReward PendingRecruitTime { get; protected set; }
	public PendingReward PendingCows { get; protected set; }
	public PendingReward PendingHorses { get; protected set; }

	/// <summary>
	/// The card picked as raid reward, waiting to be shown.
	/// </summary>
	public string PendingCard { get; set; }

	/// <summary>
	/// Set while a raid reward is being handed out, so it is not handed out twice.
	/// </summary>
	public bool AlreadyRewarding { get; set; }

	public bool PlayerRewarded { get; set; }

	public bool RepositionInProgress { get; protected set; }

	public List<RepoBuilding> RepositionBuildings { get; protected set; }

	private int creditedPurchases;

	private void CreatePendingRewards()
	{
		PendingCoins = new PendingReward(RewardType.Coins);
		PendingGoods = new PendingReward(RewardType.Goods);
		PendingSteel = new PendingReward(RewardType.Steel);
		PendingStars = new PendingReward(RewardType.Star);
		PendingDiamonds = new PendingReward(RewardType.Diamonds);
		PendingRecruitTime = new PendingReward(RewardType.RecruitTime);
		PendingCows = new PendingReward(RewardType.Cow);
		PendingHorses = new PendingReward(RewardType.Horse);
		RepositionBuildings = new List<RepoBuilding>();
	}

	private DrillModelResult Execute(BaseModel.ModelCommand command)
	{
		return (modelManager.ExecuteCommand(command) as DrillModelCommandRespond).GetModelResult();
	}

	/// <summary>
	/// The diamonds that buy the coins, goods and steel the command costs beyond what the player has.
	/// </summary>
	private int GetShortfallInDiamonds(ConsumeCurrencyCommand command)
	{
		int coins = Mathf.Max(command.CostCoins - playerModel.Coins.Value, 0);
		int goods = Mathf.Max(command.CostGoods - playerModel.Goods.Value, 0);
		int steel = Mathf.Max(command.CostSteel - playerModel.Steel.Value, 0);
		int diamonds = 0;
		if (coins > 0)
			diamonds += gameEconomyData.CurrencyToDiamonds(coins);
		if (goods > 0)
			diamonds += gameEconomyData.CurrencyToDiamonds(goods);
		if (steel > 0)
			diamonds += gameEconomyData.CurrencyToDiamonds(steel, CurrencyType.Steel);
		return diamonds;
	}

	/// <summary>
	/// Runs a command that costs currency. When coins, goods or steel are short the player is asked
	/// (TownHUD.buyResources) to pay the shortfall in diamonds: yes runs the command with UseDiamonds,
	/// no reports Cancelled. Too few diamonds offers the diamond shop. hidePopup hides the calling
	/// popup while the question is up.
	/// </summary>
	public void ExecuteConsumeCurrencyCommand(ConsumeCurrencyCommand command, ConfirmationHandler onResult = null, GUIController popup = null, bool hidePopup = false)
	{
		int shortfall = command.UseDiamonds ? 0 : GetShortfallInDiamonds(command);
		TownHUD hud = GetHUD();
		if (shortfall == 0 || hud == null || hud.buyResources == null)
		{
			RunConsumeCurrencyCommand(command, onResult);
			return;
		}

		if (shortfall + command.CostDiamonds > playerModel.Diamonds.Value)
		{
			hud.ShowBuyDiamondsDialog();
			if (onResult != null)
				onResult(DrillModelResult.NotEnoughCurrency);
			return;
		}

		if (hidePopup && popup != null)
			popup.HideIfOpen();
		hud.buyResources.SetContent(LocalizationManager.GetText("LOC_BUY_RESOURCES_TITLE"), LocalizationManager.GetText("LOC_BUY_RESOURCES_INFO", shortfall), shortfall);
		hud.buyResources.SetListeners(delegate(GUIEventTarget target, string eventType) {
			if (hidePopup && popup != null)
				popup.ShowIfOpen();
			command.UseDiamonds = true;
			RunConsumeCurrencyCommand(command, onResult);
		}, delegate(GUIEventTarget target, string eventType) {
			if (hidePopup && popup != null)
				popup.ShowIfOpen();
			if (onResult != null)
				onResult(DrillModelResult.Cancelled);
		});
		hud.buyResources.Open(true);
	}

	private void RunConsumeCurrencyCommand(ConsumeCurrencyCommand command, ConfirmationHandler onResult)
	{
		DrillModelResult result = Execute(command);
		if (result == DrillModelResult.OK)
			playerModel.ForceUpdate();
		else if (result == DrillModelResult.NotEnoughCurrency && command.CostDiamonds > playerModel.Diamonds.Value && GetHUD() != null)
			GetHUD().ShowBuyDiamondsDialog();
		if (onResult != null)
			onResult(result);
	}

	/// <summary>
	/// Uses a town card from the player's troops; its effect is told to the player as a push
	/// notification where it shortens a timer.
	/// </summary>
	public DrillModelResult UseTownCard(CardData card)
	{
		UseInstantCardCommand command = new UseInstantCardCommand(playerModel);
		command.CardId = card.Id;
		switch (card.EffectType)
		{
			case CardEffectType.BuildingUpgradeBoost:
				BuildingModel building = CardEffects.GetBuildingUpgradeBoostTarget(playerModel.Town);
				if (building != null)
					command.MessageTranslations = GetUpgradeNotificationMessage(building);
				break;
			case CardEffectType.GuardUpgradeBoost:
				BuildingModel guarded = CardEffects.GetGuardUpgradeBoostTarget(playerModel.Town);
				if (guarded != null)
					command.MessageTranslations = GetUpgradeNotificationMessage(guarded.Guard);
				break;
			case CardEffectType.AbilityUpgradeBoost:
				BattleAbilityModel ability = CardEffects.GetAbilityUpgradeBoostTarget(playerModel);
				if (ability != null)
					command.MessageTranslations = GetUpgradeNotificationMessage(ability);
				break;
			case CardEffectType.PartyBoost:
				command.MessageTranslations = LocalizationManager.GetTextForNotification("LOC_NOTIFICATION_TROOPS_HEALED");
				break;
			case CardEffectType.RecruitCooldownBoost:
				command.MessageTranslations = LocalizationManager.GetTextForNotification("LOC_NEW_CARDS_AVAILABLE");
				break;
		}
		DrillModelResult result = Execute(command);
		if (result == DrillModelResult.OK)
			playerModel.ForceUpdate();
		return result;
	}

	/// <summary>
	/// Credits the store purchases completed since the last check; a failed one is told to the
	/// player.
	/// </summary>
	public void CheckPurchaseStatus()
	{
		List<IAPPurchase> purchases = IAPManager.purchases;
		for (; creditedPurchases < purchases.Count; creditedPurchases++)
		{
			IAPPurchase purchase = purchases[creditedPurchases];
			TownHUD hud = GetHUD();
			if (purchase.Completed)
			{
				BuyDiamondsCommand command = new BuyDiamondsCommand(playerModel);
				command.Purchase = purchase;
				DrillModelResult result = Execute(command);
				DrillLog.Log("Purchase " + purchase.Product.ProductIdentifier + ": " + result);
				if (result == DrillModelResult.OK)
				{
					playerModel.ForceUpdate();
					if (hud != null)
						hud.PurchaseSuccessful.Open(purchase);
				}
			}
			else if (purchase.Failed)
			{
				DrillLog.Log("Purchase " + purchase.Product.ProductIdentifier + " failed: " + purchase.FailReason);
				if (hud != null)
					hud.SetNotification("LOC_IAP_PURCHASE_FAILED", 4f);
			}
		}
	}

	/// <summary>
	/// Hands out the reward of the raid just ended: the card reward when the raid was won and one
	/// can be drawn (the card pick then pays out the rest), otherwise goods, gold and time at once.
	/// From the map the amounts are left pending for the map's reward animation.
	/// </summary>
	public void RewardPlayer(bool fromMap)
	{
		if (playerModel.RaidResultData != null)
		{
			BattleCardRewardSource source = new BattleCardRewardSource(fromMap, playerModel, LastAttackTargetX, LastAttackTargetY);
			TownHUD hud = GetHUD();
			if (source.IsRewardAvailable && hud != null && hud.CardReward != null)
				hud.CardReward.Open(source);
			else
				RewardGoodsAndGoldAndTime(fromMap);
		}
		PlayerRewarded = true;
		AlreadyRewarding = false;
	}

	/// <summary>
	/// Pays out the raid's goods, gold, steel, stars, draw time and livestock. With
	/// setPendingAnimation the amounts gained wait as pending rewards until the map animates them.
	/// </summary>
	public void RewardGoodsAndGoldAndTime(bool setPendingAnimation)
	{
		if (playerModel.RaidResultData == null)
			return;

		int coins = playerModel.Coins.Value;
		int goods = playerModel.Goods.Value;
		int steel = playerModel.Steel.Value;
		int stars = playerModel.Score;
		long cooldown = playerModel.Recruit.CooldownTime;
		int cows = playerModel.DailyEventModel.GetLivestock(LivestockType.Cow);
		int horses = playerModel.DailyEventModel.GetLivestock(LivestockType.Horse);

		GetRaidRewardCommand command = new GetRaidRewardCommand(playerModel);
		command.DailyEventTrainFullMessageTranslations = LocalizationManager.GetTextForNotification("LOC_DAILY_EVENT_TRAIN_FULL_NOTIFICATION");
		DrillModelResult result = Execute(command);
		if (result != DrillModelResult.OK)
		{
			DrillLog.Log("GetRaidRewardCommand failed: " + result);
			return;
		}

		if (setPendingAnimation)
		{
			AddPending(PendingCoins, playerModel.Coins.Value - coins);
			AddPending(PendingGoods, playerModel.Goods.Value - goods);
			AddPending(PendingSteel, playerModel.Steel.Value - steel);
			AddPending(PendingStars, playerModel.Score - stars);
			AddPending(PendingRecruitTime, (int)(cooldown - playerModel.Recruit.CooldownTime));
			AddPending(PendingCows, playerModel.DailyEventModel.GetLivestock(LivestockType.Cow) - cows);
			AddPending(PendingHorses, playerModel.DailyEventModel.GetLivestock(LivestockType.Horse) - horses);
		}
		playerModel.ForceUpdate();
	}

	private static void AddPending(PendingReward pending, int amount)
	{
		if (amount > 0)
			pending.Add(RewardSource.Raid, amount);
	}

	/// <summary>
	/// Takes every building that does not fit the town's layout off the grid and opens the
	/// reposition menu, where the player places them again.
	/// </summary>
	private void StartRepositionTown()
	{
		RepositionBuildings.Clear();
		TownModel town = playerModel.Town;
		for (int i = 0; i < town.Buildings.Count; i++)
		{
			BuildingModel building = town.Buildings[i];
			if (!building.CanBeMoved || !building.CanBeSelected || town.CanPlace(building))
				continue;
			RepoBuilding repo = new RepoBuilding();
			repo.Type = building.Type;
			repo.Level = building.Level;
			repo.ModelId = building.ModelId;
			RepositionBuildings.Add(repo);
			building.StartReposition();
		}
		if (RepositionBuildings.Count == 0)
			return;

		RepositionInProgress = true;
		TownHUD hud = GetHUD();
		if (hud != null)
			hud.RepositionMenu.Open(true);
	}

	public RepoBuilding GetRepositionBuildingById(int modelId)
	{
		return RepositionBuildings.Find(r => r.ModelId == modelId);
	}

	/// <summary>
	/// How many buildings of this type and level still wait for a place.
	/// </summary>
	public int GetRepositionBuildingAmount(BuildingType type, int level)
	{
		return RepositionBuildings.FindAll(r => r.Type == type && r.Level == level && r.NewPosition == null).Count;
	}

	/// <summary>
	/// The view of a building of this type and level that still waits for a place, put on the free
	/// cell nearest the camera's centre and shown there.
	/// </summary>
	public BuildingView GetRepositionBuilding(BuildingType type, int level)
	{
		RepoBuilding repo = RepositionBuildings.Find(r => r.Type == type && r.Level == level && r.NewPosition == null);
		if (repo == null || TownManager.instance == null)
			return null;
		TownView townView = TownManager.instance.townView;
		BuildingView view = townView.buildings.Find(b => b.model.ModelId == repo.ModelId);
		if (view == null)
			return null;
		townView.SetRepobuilding(view);
		townView.MoveBuilding(view);
		view.CreateVisualization();
		return view;
	}

	/// <summary>
	/// The reposition command has placed every building.
	/// </summary>
	public void FinishRepositionTown()
	{
		RepositionBuildings.Clear();
		RepositionInProgress = false;
	}

	/// <summary>
	/// Puts the buildings back where they were; the next town load asks again.
	/// </summary>
	public void CancelRepositionTown()
	{
		for (int i = 0; i < RepositionBuildings.Count; i++)
		{
			BuildingModel building = playerModel.Town.Buildings.Models.Find(b => b.ModelId == RepositionBuildings[i].ModelId);
			if (building != null && building.RepositionInProgress)
				building.StopReposition();
		}
		RepositionBuildings.Clear();
		RepositionInProgress = false;
	}

	/// <summary>
	/// Switches between the town and the map.
	/// </summary>
	public void ToggleMap()
	{
		if (MapManager.instance == null || TownManager.instance == null)
			return;
		bool toMap = !MapManager.instance.mapActive;
		MapManager.instance.SetEnabled(toMap);
		TownManager.instance.SetEnabled(!toMap);
		TownHUD hud = GetHUD();
		if (hud != null)
			hud.SetUsingMap(toMap);
	}

	private bool CanStartTutorial()
	{
		return TutorialLogic.instance != null && !TutorialLogic.instance.Running && TownManager.instance != null && TownManager.instance.Loaded
			&& modelManager.VisitMode == BaseModel.VisitMode.None;
	}

	/// <summary>
	/// The premium deck tutorial checks its own conditions when run.
	/// </summary>
	public void TryStartPremiumTutorial()
	{
		if (CanStartTutorial() && playerModel.Tutorial.PVECompleted && !playerModel.Tutorial.PremiumDeckCompleted)
			TutorialLogic.instance.Run("IntroducePremiumDeck");
	}

	/// <summary>
	/// Once the courthouse allows it the rail station is upgraded for free in a tutorial, which
	/// then introduces it.
	/// </summary>
	public void TryStartTrainStationUpgrade()
	{
		if (CanStartTutorial() && playerModel.Town.CanUpgradeRailStation(2))
			TutorialLogic.instance.Run("UpgradeTrainStation");
	}

	public void TryStartTrainStationIntro()
	{
		if (CanStartTutorial() && playerModel.Town.IsRailStationUpgraded() && !playerModel.Tutorial.TrainStationIntroduced)
			TutorialLogic.instance.Run("IntroduceTrainStation");
	}

	public void TryStartPosseIntro()
	{
		if (CanStartTutorial() && !playerModel.Tutorial.PossesIntroduced)
			TutorialLogic.instance.Run("IntroducePosses");
	}

	public void TryStartTownRaidedTutorial()
	{
		if (CanStartTutorial())
			TutorialLogic.instance.Run("IntroduceTownRaided");
	}

	/// <summary>
	/// Warns when the running daily event has less than an hour left.
	/// </summary>
	public void TryShowEventEndingMessage()
	{
		DailyEventModel dailyEvent = playerModel.DailyEventModel;
		TownHUD hud = GetHUD();
		if (hud == null || dailyEvent == null || !dailyEvent.Running || dailyEvent.TimeAvailable > 3600000L)
			return;
		hud.SetNotificationText(LocalizationManager.GetText("LOC_EVENT_ENDING_IN") + " " + Helpers.FormatTime2ofDHMS(System.TimeSpan.FromMilliseconds(dailyEvent.TimeAvailable)));
	}

	/// <summary>
	/// Waits a frame for the commands just run, saves, and starts the game over with the stored player.
	/// </summary>
	public IEnumerator WaitCommandQueueAndReload()
	{
		yield return null;
		SavePlayer();
		StartModel();
		LoadTownScene();
	}

	/// <summary>
	/// Events are only recorded, so sending at once (sendNow) makes no difference.
	/// </summary>
	public void SendProgressToAnalytics(Dictionary<string, string> properties, bool sendNow)
	{
		AnalyticsManager.instance.CreateEvent("progress", properties);
	}

	private bool newsLocalizationsAdded;

	public bool NewsLocalizationsAdded
	{
		get { return newsLocalizationsAdded; }
	}

	public void SetNewsLocalizationsAdded(bool added)
	{
		newsLocalizationsAdded = added;
	}

	/// <summary>
	/// True when a news article shown in the newspaper has not been read yet.
	/// </summary>
	public bool HasUnreadUpdatedArticles()
	{
		NewsItem[] items = FindObjectsOfType<NewsItem>();
		for (int i = 0; i < items.Length; i++)
		{
			if (!playerModel.HasReadArticle(items[i].ArticleNumber))
				return true;
		}
		return false;
	}

	public bool HasRatedApp
	{
		get { return DrillPlayerPrefs.GetInt("HasRatedApp", 0) == 1; }
		set { DrillPlayerPrefs.SetInt("HasRatedApp", value ? 1 : 0); }
	}

	public bool HasSeenInviteFBConnect
	{
		get { return DrillPlayerPrefs.GetInt("HasSeenInviteFBConnect", 0) == 1; }
		set { DrillPlayerPrefs.SetInt("HasSeenInviteFBConnect", value ? 1 : 0); }
	}

	public bool HasDeclinedGameCenter
	{
		get { return DrillPlayerPrefs.GetInt("HasDeclinedGameCenter", 0) == 1; }
		set { DrillPlayerPrefs.SetInt("HasDeclinedGameCenter", value ? 1 : 0); }
	}

	/// <summary>
	/// End time (UTC ms) of the last special offer shown.
	/// </summary>
	public long LastOfferEndTime
	{
		get { return long.Parse(DrillPlayerPrefs.GetString("LastOfferEndTime", "0")); }
		set { DrillPlayerPrefs.SetString("LastOfferEndTime", value.ToString()); }
	}

	public int SpecialOfferHudClicked
	{
		get { return DrillPlayerPrefs.GetInt("SpecialOfferHudClicked", 0); }
		set { DrillPlayerPrefs.SetInt("SpecialOfferHudClicked", value); }
	}

	public long OfferEndingSoonTimeSpan { get; set; }
}
