/*
 * End-to-end tests of the saloon, cards, shop, achievements, newspaper, settings and tutorial on a
 * started game with the shipped economy data. A test builds only the view parts its path reaches
 * and fills in fields such as prefabs, clips and scroll views. It calls handlers by name through
 * Handle or Click, steps FrameLoop so coroutines and tweens advance, and then checks the player
 * model. Fields that have no public setter, such as CardId and InTransition, are set through
 * SetProperty and SetField. Several tests first call FinishTutorial so the tutorial does not hold
 * back the clicks they make.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WestModel;
using Xunit;
using static Scene;

/// <summary>
/// The saloon, card, shop and progression jobs, each from the view's handler (or the call it makes)
/// to the model, on the started game with the shipped economy data.
/// </summary>
public class SaloonShopJobsTests : GameTest
{
	/// <summary>
	/// Lets the saloon's card animations (which need the scene's deck prefabs) end.
	/// </summary>
	protected static void Settle(RecruitChoose saloon)
	{
		// Three frames let pending coroutine steps run. InTransition is then cleared directly so
		// the next saloon click is handled as if the animation had finished.
		FrameLoop.Run(3);
		SetProperty(saloon, typeof(RecruitChoose), "InTransition", false);
	}

	protected TownHUD CreateTownWithTutorial()
	{
		TownView townView;
		TownHUD hud = CreateTown(out townView);
		// The tutorial object is added after the town exists, and one frame step lets it start
		// before the test clicks anything.
		new GameObject("TutorialLogic").AddComponent<TutorialLogic>();
		FrameLoop.Step();
		return hud;
	}

	/// <summary>
	/// The player past the tutorial.
	/// </summary>
	protected void FinishTutorial()
	{
		SetTutorialStepCommand command = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		// -1 is the step the tutorial ends on, as the last test in this class checks.
		command.Step = -1;
		gm.modelManager.ExecuteCommand(command);
	}

	protected static RecruitCard CardOf(string cardId)
	{
		// Saloon handlers receive the Clickable, so the card needs one. The card id is set by
		// reflection because the property has no public setter.
		RecruitCard card = new GameObject("Card " + cardId).AddComponent<RecruitCard>();
		card.gameObject.AddComponent<Clickable>();
		SetProperty(card, typeof(RecruitCard), "CardId", cardId);
		return card;
	}

	[Fact]
	public void RecruitAtSaloon()
	{
		TownHUD hud = CreateTownWithTutorial();
		RecruitChoose saloon = hud.recruitChoose = StartedView<RecruitChoose>();
		GameObject box = View<CardBox>().gameObject;
		// Every deck name gets a prefab, because the saloon looks up a deck's prefab by name when
		// it shows that deck.
		foreach (DeckName deck in Enum.GetValues(typeof(DeckName)))
			saloon.DeckPrefabs.Add(new DeckPrefab { DeckName = deck, Prefab = box });
		saloon.DeckIdleAnim = saloon.DeckReadyAnim = new AnimationClip();
		saloon.RecruitCardPrefab = StartedView<RecruitCard>().gameObject;
		saloon.RecruitCardPrefab.AddComponent<Clickable>();
		FinishTutorial();
		PlayerModel player = gm.playerModel;
		RecruitModel recruit = player.Recruit;
		// 2000 coins is enough for the silver deck bought further down, and the coin check there
		// subtracts its GoldCost from 2000.
		player.Coins.Value = 2000;
		int diamonds = player.Diamonds.Value;

		// Opening the saloon shows the silver deck holder and hides the top container.
		Handle(hud, "OnClickSaloonDrawTimer");
		Assert.True(saloon.DeckSilverHolder.activeSelf);
		Assert.False(saloon.TopContainer.activeSelf);

		// The premium deck is refused with a notification: no diamonds are spent and no instant
		// deck starts.
		Handle(saloon, "OnClickPremium");
		Assert.Equal(LocalizationManager.GetText("LOC_DECK_NOT_AVAILABLE"), hud.labelNotification.text);
		Assert.Equal(diamonds, player.Diamonds.Value);
		Assert.Equal(DeckName.None, recruit.CurrentInstantDeckType);

		Handle(saloon, "OnClickStandard");
		// Twenty frames let the basic deck open, and the dealt cards then match the recruit
		// model's hand.
		FrameLoop.Run(20);
		Assert.True(saloon.DeckOpened);
		int hands = saloon.GetDrawHands(DeckName.Basic);
		Assert.Equal(recruit.Cards.Count, GetField<List<RecruitCard>>(saloon, "drawCards").Count);
		// The new player's first hand, dealt in the tutorial, comes with the extra card.
		Assert.Equal(LocalizationManager.GetText("LOC_TM_DRAWCOUNT", 1, hands + 1), saloon.DrawCount.text);
		Settle(saloon);
		// CurrentDrawCount counts hands from 1 and moves up by one with each pick of the first
		// card shown.
		for (int hand = 1; hand <= hands; hand++)
		{
			Assert.Equal(hand, recruit.CurrentDrawCount);
			Handle(saloon, "OnClickCard", CardOf(recruit.Cards[0]).GetComponent<Clickable>());
			Settle(saloon);
		}
		// Drawing one more card sets ExtraCardBought and costs DrawOneMorePrice diamonds. The pick
		// after it makes hands + 1 troop cards.
		Handle(saloon, "OnClickDrawMore");
		Settle(saloon);
		Assert.True(recruit.ExtraCardBought);
		Assert.Equal(diamonds - gm.gameEconomyData.DrawOneMorePrice, player.Diamonds.Value);
		Handle(saloon, "OnClickCard", CardOf(recruit.Cards[0]).GetComponent<Clickable>());
		Settle(saloon);
		Assert.Equal(hands + 1, player.Troops.Cards.Count);
		Handle(saloon, "OnClickDone");
		// Closing the draw starts the cooldown in milliseconds: DrawTime from the level 1 basic
		// deck data times 1000.
		Assert.Equal(gm.gameEconomyData.GetDeckData(DeckName.Basic, 1).DrawTime * 1000L, recruit.CooldownTime);
		Settle(saloon);
		Assert.False(saloon.DeckOpened);

		// Buying the silver deck makes it the current deck and takes its level 1 GoldCost from the
		// 2000 coins.
		Handle(saloon, "OnClickSilver");
		Assert.Equal(DeckName.Silver, recruit.CurrentDeckType);
		Assert.Equal(2000 - gm.gameEconomyData.GetDeckData(DeckName.Silver, 1).GoldCost, player.Coins.Value);
		Settle(saloon);

		// A train pack delivered by the daily event opens before the saloon's own deck.
		recruit.AddRewardPack(DeckName.TrainPack1);
		Handle(saloon, "OnClickStandard");
		Settle(saloon);
		Assert.True(saloon.DeckOpened);
		Handle(saloon, "OnClickCard", CardOf(recruit.InstantDeckCards[0]).GetComponent<Clickable>());
		Settle(saloon);
		Assert.Equal(hands + 2, player.Troops.Cards.Count);
		Handle(saloon, "OnClickDone");
		Settle(saloon);
		// After the train pack closes, no instant deck is left, silver is still the saloon deck,
		// and the hand count starts again at 1.
		Assert.Equal(DeckName.None, recruit.CurrentInstantDeckType);
		Assert.Equal(DeckName.Silver, recruit.CurrentDeckType);
		Assert.Equal(1, recruit.CurrentDrawCount);

		// The share captures the drawn cards on screen; the Facebook stand-in shares nothing.
		RecruitCard drawn = CardOf(recruit.Cards[0]);
		drawn.CardCorners = new GameObject[] { drawn.gameObject };
		// The share reads drawnCards, so the list is filled by hand with one card whose corner is
		// its own object.
		SetField(saloon, "drawnCards", new List<RecruitCard> { drawn });
		saloon.Logo = new Texture2D(4, 4);
		Handle(saloon, "OnClickShare");
		FrameLoop.Run(3);
		// Three frames after the click, an event whose name starts with card_draw_shared is
		// logged, and the share button is active again.
		Assert.Contains(AnalyticsManager.instance.Events, e => e.StartsWith("card_draw_shared"));
		Assert.True(saloon.ShareButton.activeSelf);
	}

	protected static TroopCardItem ItemOf(string cardId)
	{
		TroopCardItem item = AddDisabled<TroopCardItem>("Item " + cardId);
		// As in CardOf, the card id is set by reflection on an item created through AddDisabled.
		SetProperty(item, typeof(TroopCardItem), "CardId", cardId);
		return item;
	}

	[Fact]
	public void CardCollection()
	{
		TownHUD hud = CreateTownWithTutorial();
		hud.troopManagement = StartedView<TroopManagement>();
		hud.cardInfo = StartedView<CardInfo>();
		hud.cardInfo.CardImagePrefab = hud.RecruitCardPrefab = StartedView<RecruitCard>().gameObject;
		hud.cardInfo.StatisticPrefab = StartedView<CardStatistic>().gameObject;
		Clickable ok = AddConfirmation(hud);
		PlayerModel player = gm.playerModel;
		TroopsModel troops = player.Troops;
		player.MergeAllowed = true;
		// A Gunrank1 merge would start the merge warning intro; the Tin Man has none.
		string rank1 = CardData.GetId(CardName.TinMan, 1);
		string rank2 = CardData.GetId(CardName.TinMan, 2);
		// The number of card kinds that can currently be merged is recorded first, so the later
		// check only needs one more.
		int mergeable = troops.GetCombineCardBattleAmount();
		troops.AddCard(rank1, CardSource.Start);
		int coins = player.Coins.Value, goods = player.Goods.Value;

		Handle(ItemOf(rank1), "OnInfoClick");
		Assert.True(hud.cardInfo.isOpen);
		// With a single rank 1 card, the merge is refused with the need-more-cards notification
		// built with 2, and the card stays.
		hud.cardInfo.OnClickableCombineFake(null, "click");
		Assert.Equal(LocalizationManager.GetText("LOC_CARD_COMBINE_BUTTON_NEEDMORECARDS", Helpers.NumbersToString(2)), hud.labelNotification.text);
		Assert.Equal(1, troops.GetCardAmount(rank1));

		// Three copies of rank 1 raise the mergeable count by one.
		troops.AddCard(rank1, CardSource.Start);
		troops.AddCard(rank1, CardSource.Start);
		Assert.Equal(mergeable + 1, troops.GetCombineCardBattleAmount());
		hud.cardInfo.OnClickableCombineFake(null, "click");
		// The fake click and then the real one turn the three rank 1 cards into one rank 2. The
		// coins and goods taken are the rank 2 card's CombineCost values, the higher rank's.
		hud.cardInfo.OnClickableCombine(null, "click");
		CardData merged = gm.gameEconomyData.GetCardData(rank2);
		Assert.Equal(0, troops.GetCardAmount(rank1));
		Assert.Equal(1, troops.GetCardAmount(rank2));
		Assert.Equal(coins - merged.CombineCostCoins, player.Coins.Value);
		Assert.Equal(goods - merged.CombineCostGoods, player.Goods.Value);
		// The 150 frames let the merge finish on screen before the info view is opened again.
		FrameLoop.Run(150);

		Handle(ItemOf(rank2), "OnInfoClick");
		// Removing a card asks for confirmation. Only after the OK click is the rank 2 card gone.
		hud.cardInfo.OnClickableRemove(null, "click");
		FrameLoop.Run(15);
		Click(ok);
		Assert.Equal(0, troops.GetCardAmount(rank2));
		FrameLoop.Run(30);

		string william = CardData.GetId(CardName.WealthyWilliam, 1);
		string goody = CardData.GetId(CardName.MrGoodyGoods, 1);
		troops.AddCard(william, CardSource.Start);
		troops.AddCard(goody, CardSource.Start);
		hud.troopManagement.CardPrefab = View<TroopCardItem>().gameObject;
		hud.troopManagement.TitlePrefab = View<TroopCardTitle>().gameObject;
		hud.troopManagement.TeaserPrefab = View<TroopCardTeaser>().gameObject;
		hud.troopManagement.TableObject.AddComponent<MeshRenderer>();
		// The troop management view needs these prefabs, a renderer on the table and a panel on
		// the container before it can build its grid.
		hud.troopManagement.CardContainer.gameObject.AddComponent<UIPanel>();
		hud.troopManagement.RecruitPrefab = hud.RecruitCardPrefab;
		Handle(hud, "OnClickTownCardManagement");
		List<TroopCardItem> grid = GetField<List<TroopCardItem>>(hud.troopManagement, "troopCardItems");
		// Only active items count. The grid lists the new town cards with Mr Goody Goods before
		// Wealthy William.
		Assert.Equal(new[] { goody, william }, grid.FindAll(item => item.gameObject.activeSelf).ConvertAll(item => item.CardId));
		coins = player.Coins.Value;
		goods = player.Goods.Value;
		Handle(grid.Find(item => item.CardId == william), "OnInfoClick");
		// Using Wealthy William from its info view uses up the card and pays 500 coins. Using Mr
		// Goody Goods through UseCard later pays 500 goods.
		hud.cardInfo.OnClickableUseInstant(null, "click");
		Assert.Equal(0, troops.GetCardAmount(william));
		Assert.Equal(coins + 500, player.Coins.Value);
		UseCard useCard = StartedView<UseCard>();
		useCard.Open(gm.gameEconomyData.GetCardData(goody));
		Handle(useCard, "OnUseClicked");
		Assert.Equal(0, troops.GetCardAmount(goody));
		Assert.Equal(goods + 500, player.Goods.Value);
	}

	[Fact]
	public void DiamondShopAndBoosters()
	{
		TownHUD hud = CreateTownWithTutorial();
		FinishTutorial();
		hud.diamondShop = StartedView<DiamondShop>();
		hud.diamondShop.ContentPanel.scrollView = hud.diamondShop.ContentPanel.gameObject.AddComponent<UIScrollView>();
		hud.SpecialOfferScript = StartedView<SpecialOffer>();
		PlayerModel player = gm.playerModel;
		player.Diamonds.Value = 1000;
		// The starter bundle's card is offered from saloon level 2.
		player.Town.GetBuilding(BuildingType.Saloon).Level = 2;
		Assert.True(SpecialOffer.IsOfferAvailable());

		Handle(hud, "OnClickSpecialOffer");
		Assert.True(hud.diamondShop.isOpen);
		// Opening the special offer from the HUD opens the diamond shop and counts one HUD click.
		Assert.Equal(1, gm.SpecialOfferHudClicked);
		ShopCardDiamond bundle = StartedView<ShopCardDiamond>();
		Handle(hud.diamondShop, "OnClickDiamondCard", bundle.gameObject.AddComponent<Clickable>());
		// Buying a diamond bundle is refused with the IAP-disabled notice. No purchase is recorded
		// and the diamonds stay at 1000.
		Assert.Equal(LocalizationManager.GetText("LOC_IAP_DISABLED"), hud.labelNotification.text);
		Assert.Empty(gm.IAPManager.purchases);
		Assert.Equal(1000, player.Diamonds.Value);

		ShopCardBooster extraDraw = StartedView<ShopCardBooster>();
		extraDraw.SetType(BoosterType.ExtraDraw);
		// A booster is bought with diamonds: the player gets it and pays its Price from the
		// booster data.
		Handle(hud.diamondShop, "OnClickBoosterCard", extraDraw.gameObject.AddComponent<Clickable>());
		Assert.True(player.HasBooster(BoosterType.ExtraDraw));
		Assert.Equal(1000 - gm.gameEconomyData.GetBoosterData(BoosterType.ExtraDraw).Price, player.Diamonds.Value);

		BoosterAds ads = StartedView<BoosterAds>();
		ads.SilverPack = StartedView<BoosterAd>().gameObject;
		// A booster bought through the ad view is paid from the same diamonds, so the balance is
		// 1000 minus both prices.
		ads.Open(BoosterType.SilverPack);
		Handle(ads, "OnClickBuy");
		Assert.True(player.HasBooster(BoosterType.SilverPack));
		Assert.Equal(1000 - gm.gameEconomyData.GetBoosterData(BoosterType.ExtraDraw).Price - gm.gameEconomyData.GetBoosterData(BoosterType.SilverPack).Price, player.Diamonds.Value);
	}

	private static AchievementItem ItemFor(Achievements view, string id)
	{
		// Inactive rows are searched as well. Null is returned when no row holds an achievement
		// with that id.
		foreach (AchievementItem item in view.Container.GetComponentsInChildren<AchievementItem>(true))
			if (item.Achievement.AchievementDefinitionID == id)
				return item;
		return null;
	}

	[Fact]
	public void AchievementsClaimCompleted()
	{
		TownHUD hud = CreateTownWithTutorial();
		hud.Achievements = StartedView<Achievements>();
		hud.Achievements.ScrollView = hud.Achievements.gameObject.AddComponent<UIScrollView>();
		AchievementItem row = StartedView<AchievementItem>();
		row.ClickableClaim = row.gameObject.AddComponent<Clickable>();
		hud.Achievements.ItemPrefab = row.gameObject;
		PlayerModel player = gm.playerModel;
		// Five basic packs are credited through the blackboard counter, enough to complete
		// collect_basic_packs_1 without drawing.
		player.Blackboard.IncreaseCounter(BlackboardModel.CounterBasicPacksCollected, 5);
		int diamonds = player.Diamonds.Value;

		Handle(hud, "OnClickAchievements");
		Assert.True(hud.Achievements.isOpen);
		AchievementItem cards = ItemFor(hud.Achievements, "collect_cards_1");
		// Claiming an incomplete achievement leaves it unclaimed and pays nothing.
		Handle(hud.Achievements, "OnClaimClick", cards.ClickableClaim);
		Assert.False(cards.Achievement.RewardClaimed);
		Assert.Equal(diamonds, player.Diamonds.Value);

		AchievementItem packs = ItemFor(hud.Achievements, "collect_basic_packs_1");
		Assert.True(packs.Achievement.IsCompleted);
		Handle(hud.Achievements, "OnClaimClick", packs.ClickableClaim);
		Assert.True(packs.Achievement.RewardClaimed);
		// The completed pack achievement pays 5 diamonds when claimed.
		Assert.Equal(diamonds + 5, player.Diamonds.Value);
	}

	/// <summary>
	/// A news issue of two articles with its texts, bundled as the Resources "News" bundle that
	/// builds without downloaded bundles read.
	/// </summary>
	private static void ShipNewsIssue()
	{
		NewsPrefabResource resource = ScriptableObject.CreateInstance<NewsPrefabResource>();
		NewsIssueView issue = new GameObject("Issue").AddComponent<NewsIssueView>();
		for (int article = 1; article <= 2; article++)
		{
			NewsItem item = new GameObject("Article" + article).AddComponent<NewsItem>();
			item.gameObject.AddComponent<Clickable>();
			item.transform.parent = issue.transform;
			item.ArticleNumber = article;
			item.NewMarker = new GameObject("New");
			item.NewMarker.transform.parent = item.transform;
			// Fill sets the remaining fields of each article view. The NewMarker child is what the
			// test later checks for read state.
			Fill(item);
			issue.NewsItems.Add(item);
		}
		resource.prefab = issue.gameObject;
		// The localisation text is tab-separated with a KEY/en header row and gives one key, whose
		// English text the test reads back after loading.
		resource.Localizations = new List<TextAsset> { new TextAsset("KEY\ten\nLOC_NEWS_1_TITLE\tGold in the hills") };
		Resources.Register("News/Issue", resource);
		// The "News" entry maps the asset name Issue.prefab to the resource registered just above.
		Resources.Register("News", new TextAsset("{\"Issue.prefab\": \"News/Issue\"}"));
	}

	[Fact]
	public void NewspaperPaysLatestIssueOnceAndMarksArticleRead()
	{
		TownHUD hud = CreateTownWithTutorial();
		ShipNewsIssue();
		// The loader singleton is set by reflection, with a component on an object made by
		// AddDisabled, before the newspaper loads.
		SetProperty(null, typeof(AssetBundleLoader), "Instance", AddDisabled<AssetBundleLoader>("AssetBundleLoader"));
		hud.News = StartedView<UINews>();
		hud.NewsItem = StartedView<UINewsItem>();
		hud.NewsItem.RightColumnPrefab = StartedView<NewsRightColumnItem>().gameObject;
		hud.NewsItem.ContentPanel.scrollView = hud.NewsItem.gameObject.AddComponent<UIScrollView>();
		NewsIndicator indicator = StartedView<NewsIndicator>();
		PlayerModel player = gm.playerModel;
		int diamonds = player.Diamonds.Value;
		hud.StartCoroutine(hud.LoadNewsPaper());
		// Two frames let the load coroutine register the texts and build the issue with its two
		// articles.
		FrameLoop.Run(2);
		Assert.Equal("Gold in the hills", LocalizationManager.GetText("LOC_NEWS_1_TITLE"));
		Assert.Equal(2, hud.News.newsIssue.NewsItems.Count);

		Handle(indicator, "OnClick");
		Assert.True(hud.News.isOpen);
		// The first opening pays the latest issue's reward in diamonds, and both articles start
		// with the new marker shown.
		Assert.Equal(diamonds + gm.gameEconomyData.GetLatestNewsIssueReward(), player.Diamonds.Value);
		Assert.True(hud.News.newsIssue.NewsItems[0].NewMarker.activeSelf);
		FrameLoop.Run(15);
		// Opening article 1 marks it read on the player and hides its new marker.
		Click(hud.News.newsIssue.NewsItems[0].GetComponent<Clickable>());
		Assert.True(hud.NewsItem.isOpen);
		Assert.True(player.HasReadArticle(1));
		Assert.False(hud.News.newsIssue.NewsItems[0].NewMarker.activeSelf);

		hud.News.Close(false);
		FrameLoop.Run(15);
		Handle(indicator, "OnClick");
		// Opening the paper again after closing it pays nothing more.
		Assert.Equal(diamonds + gm.gameEconomyData.GetLatestNewsIssueReward(), player.Diamonds.Value);
	}

	[Fact]
	public void SettingsSoundMusicLanguageCredits()
	{
		TownHUD hud = CreateTownWithTutorial();
		hud.settingsMenu = StartedView<SettingsMenu>();
		hud.settingsMenu.Credits = StartedView<Credits>();
		hud.settingsMenu.Credits.prefab = hud.settingsMenu.Credits.prefabTitle = new GameObject("Line", typeof(UILabel));
		// The town scene's TownManager listens to the settings from its Start.
		gm.Settings.OnSettingsChange = (SettingsChange)Delegate.CreateDelegate(typeof(SettingsChange), TownManager.instance, "OnSettingsChangeHandler");
		AudioManager.instance.TownClip = new AudioClip();
		AudioSource ambient = AudioManager.instance.GetComponent<AudioSource>();
		ClientSettings settings = gm.Settings;
		Assert.True(settings.SoundOn && settings.MusicOn);

		Handle(hud, "OnClickSettings");
		FrameLoop.Run(15);
		// The first toggle turns music off, and a second toggle right after it has no effect.
		hud.settingsMenu.OnMusicToggle(null, "click");
		Assert.False(settings.MusicOn);
		hud.settingsMenu.OnMusicToggle(null, "click");
		Assert.False(settings.MusicOn);
		Assert.False(ambient.isPlaying);
		FrameLoop.Run(25);
		// After 25 frames the toggle works again: music turns on and the ambient source plays the
		// town clip.
		hud.settingsMenu.OnMusicToggle(null, "click");
		Assert.True(settings.MusicOn);
		Assert.True(ambient.isPlaying);
		Assert.Same(AudioManager.instance.TownClip, ambient.clip);

		hud.settingsMenu.OnSoundToggle(null, "click");
		Assert.False(settings.SoundOn);
		// With sound off, PlayEffect returns null, and the stored sound preference is 0 rather
		// than the default of 1.
		Assert.Null(AudioManager.PlayEffect(new AudioClip()));
		Assert.Equal(0, DrillPlayerPrefs.GetInt(ClientSettings.SOUND_KEY, 1));

		hud.settingsMenu.OnLanguage(null, "click");
		// Choosing a language stores the current localisation language on the player.
		Assert.Equal(LocalizationManager.Instance.CurrentLanguage, gm.playerModel.Language);
		hud.settingsMenu.OnCredits(null, "click");
		Assert.True(hud.settingsMenu.Credits.isOpen);
		// Opening the credits creates at least one label under the names container.
		Assert.NotEmpty(hud.settingsMenu.Credits.namesContainer.GetComponentsInChildren<UILabel>());
	}

	private static void Continue(TutorialDialog dialog)
	{
		// Thirty frames pass before the click so the dialog accepts Continue, and twenty after it
		// let the next step begin.
		FrameLoop.Run(30);
		Handle(dialog, "OnClickContinue");
		FrameLoop.Run(20);
	}

	/// <summary>
	/// The tutorial on the town scene's parts it reaches, the stored step set to the given one.
	/// </summary>
	protected TutorialLogic CreateTutorial(int step, out TownHUD hud)
	{
		TownView townView;
		hud = CreateTown(out townView);
		// The tutorial reaches the saloon view's booster tweener, so the view is filled and given
		// one.
		Fill(hud.recruitChoose).BoosterTweener = new GameObject("BoosterTweener").AddComponent<TweenScale>();
		hud.tutorialDialog = StartedView<TutorialDialog>();
		hud.tutorialDialog.characterController = null;
		TutorialLogic tutorial = new GameObject("TutorialLogic").AddComponent<TutorialLogic>();
		FrameLoop.Step();
		// The step is stored after Initialize, so the tutorial starts from the given step when Run
		// is called.
		tutorial.Initialize(TownManager.instance);
		SetTutorialStepCommand resume = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		resume.Step = step;
		gm.modelManager.ExecuteCommand(resume);
		return tutorial;
	}

	[Fact]
	public void TutorialStepsAndNameEntry()
	{
		TownHUD hud;
		TutorialLogic tutorial = CreateTutorial(5, out hud);
		PlayerModel player = gm.playerModel;

		// Running from step 5 moves the stored step to 6 and shows the shop button.
		tutorial.Run();
		Assert.True(tutorial.Running);
		Assert.Equal(6, player.Tutorial.Step);
		Assert.True(hud.clickableShop.gameObject.activeSelf);
		Continue(hud.tutorialDialog);
		FrameLoop.Run(40);
		Assert.Equal(6, player.Tutorial.Step);
		// Step 6 waits for a coin gain. Ten coins, then Continue, take the tutorial to step 8.
		player.Coins.Add(10, false, false);
		FrameLoop.Run(2);
		Continue(hud.tutorialDialog);
		Assert.Equal(8, player.Tutorial.Step);
		Continue(hud.tutorialDialog);
		// An upgrade click out of order is ignored. Only the courthouse click followed by the two
		// upgrade clicks, in that order, reach step 9.
		gm.NotifyClick(null, "building-menu-upgrade");
		FrameLoop.Run(3);
		Assert.Equal(8, player.Tutorial.Step);
		foreach (string click in new[] { "building-courthouse", "building-menu-upgrade", "courthouse-info-upgrade" })
		{
			gm.NotifyClick(null, click);
			FrameLoop.Run(3);
		}
		Assert.Equal(9, player.Tutorial.Step);

		// The name prompt of the MapAfterBattle step.
		CreateNamePrompt(hud);
		string name = player.Name;
		hud.inputDialog.inputText.text = "Big SHIT posse";
		Click(hud.inputDialog.clickableOK);
		// A name the word filter rejects shows the inappropriate-name notice, keeps the old name
		// and leaves the dialog open.
		Assert.Equal(LocalizationManager.GetText("LOC_INAPPROPRIATE_NAME"), hud.labelNotification.text);
		Assert.Equal(name, player.Name);
		Assert.True(hud.inputDialog.isOpen);
		hud.inputDialog.inputText.text = "Calamity Jane";
		Click(hud.inputDialog.clickableOK);
		Assert.Equal("Calamity Jane", player.Name);
	}

	[Fact]
	public void DeckOddsFollowDeckDataWithSeededRandom()
	{
		FinishTutorial();
		RecruitModel recruit = gm.playerModel.Recruit;
		DeckData basic = gm.gameEconomyData.GetDeckData(DeckName.Basic, 1);
		// Seed 7 makes the draws repeatable. The first hand is kept so the reseeded draw at the
		// end can be compared with it.
		recruit.Random = new BaseModel.ModelRandom(7);
		recruit.Reset();
		List<string> first = new List<string>(recruit.Cards);
		int common = 0, rare = 0, epic = 0, total = 0;
		for (int hand = 0; hand < 500; hand++)
		{
			recruit.Reset();
			Assert.Equal(basic.CardsPerHand, recruit.Cards.Count);
			foreach (string id in recruit.Cards)
			{
				CardData card = gm.gameEconomyData.GetCardData(id);
				// Every dealt card has the saloon level unlock of 1 or below that the level 1
				// basic deck allows.
				Assert.True(card.SaloonLevelUnlock <= 1);
				common += card.CommonDeck > 0 ? 1 : 0;
				rare += card.RareDeck > 0 ? 1 : 0;
				epic += card.EpicDeck > 0 ? 1 : 0;
				total++;
			}
		}
		int weights = basic.CommonCards + basic.RareCards + basic.EpicCards + basic.LegendaryCards;
		// Shares are tested against the deck's weights. With made-up weights of 70 common out of
		// 100, the common share would have to fall between 0.66 and 0.74; epic uses a tighter 0.02
		// margin.
		Assert.InRange(common / (float)total, basic.CommonCards / (float)weights - 0.04f, basic.CommonCards / (float)weights + 0.04f);
		Assert.InRange(rare / (float)total, basic.RareCards / (float)weights - 0.04f, basic.RareCards / (float)weights + 0.04f);
		Assert.InRange(epic / (float)total, basic.EpicCards / (float)weights - 0.02f, basic.EpicCards / (float)weights + 0.02f);

		recruit.Random = new BaseModel.ModelRandom(7);
		recruit.Reset();
		Assert.Equal(first, recruit.Cards);
	}

	[Fact]
	public void MergeCostsComeFromTheHigherRank()
	{
		PlayerModel player = gm.playerModel;
		TroopsModel troops = player.Troops;
		string veteran = CardData.GetId(CardName.Gunslinger, 4);
		CardData legendary = gm.gameEconomyData.GetCardData(CardData.GetId(CardName.Gunslinger, 5));
		int mergeable = troops.GetCombineCardBattleAmount();
		// One more copy than CombineCount means one Gunslinger 4 remains after the merge.
		for (int i = 0; i < legendary.CombineCount + 1; i++)
			troops.AddCard(veteran, CardSource.Start);
		Assert.Equal(mergeable + 1, troops.GetCombineCardBattleAmount());
		player.Coins.Value = legendary.CombineCostCoins;
		// Coins are exact and goods are one short, so the merge is refused and the cards stay
		// untouched.
		player.Goods.Value = legendary.CombineCostGoods - 1;
		CombineCardsCommand poor = new CombineCardsCommand(troops);
		poor.CardId = veteran;
		Assert.Equal(DrillModelResult.NotEnoughCurrency, Execute(gm.modelManager, poor));
		Assert.Equal(legendary.CombineCount + 1, troops.GetCardAmount(veteran));

		player.Goods.Value = legendary.CombineCostGoods;
		CombineCardsCommand merge = new CombineCardsCommand(troops);
		merge.CardId = veteran;
		Assert.Equal(DrillModelResult.OK, Execute(gm.modelManager, merge));
		Assert.Equal(1, troops.GetCardAmount(veteran));
		Assert.Equal(1, troops.GetCardAmount(legendary.Id));
		// At exactly the rank 5 CombineCost the merge succeeds and both balances end at zero, so
		// the price comes from the higher rank.
		Assert.Equal(0, player.Coins.Value);
		Assert.Equal(0, player.Goods.Value);

		string[] refused = { CardData.GetId(CardName.TinMan, 5), CardData.GetId(CardName.Shaman, 1) };
		// Results are matched to cards by index: the rank 5 Tin Man gives InvalidType and the rank
		// 1 Shaman gives SaloonLevelTooLow, each leaving its card in place.
		DrillModelResult[] results = { DrillModelResult.InvalidType, DrillModelResult.SaloonLevelTooLow };
		for (int i = 0; i < refused.Length; i++)
		{
			troops.AddCard(refused[i], CardSource.Start);
			CombineCardsCommand command = new CombineCardsCommand(troops);
			command.CardId = refused[i];
			Assert.Equal(results[i], Execute(gm.modelManager, command));
			Assert.Equal(1, troops.GetCardAmount(refused[i]));
		}
	}

	[Fact]
	public void AchievementProgressFollowsBlackboardCounters()
	{
		FinishTutorial();
		PlayerModel player = gm.playerModel;
		RecruitModel recruit = player.Recruit;
		List<Achievement> achievements = player.AchievementManager.Achievements;
		Achievement cards = achievements.Find(a => a.AchievementDefinitionID == "collect_cards_1");
		Achievement packs = achievements.Find(a => a.AchievementDefinitionID == "collect_basic_packs_1");
		Achievement townCards = achievements.Find(a => a.AchievementDefinitionID == "town_cards_activated_1");
		int hands = recruit.GetDrawHands(DeckName.Basic);
		for (int hand = 0; hand < hands; hand++)
		{
			RecruitCommand pick = new RecruitCommand(recruit);
			pick.CardId = recruit.Cards[0];
			Assert.Equal(DrillModelResult.OK, Execute(gm.modelManager, pick));
		}
		Assert.Equal(DrillModelResult.OK, Execute(gm.modelManager, new EndDrawCommand(recruit)));
		// One card per hand gives a cards progress step equal to the number of hands. Progress is
		// the percentage of the target, e.g. 3 hands of a target of 10 give 30.
		Assert.Equal(hands, cards.GetProgressStep());
		Assert.Equal(hands * 100f / cards.GetProgressTarget(), cards.GetProgress());
		Assert.Equal(1, packs.GetProgressStep());
		Assert.False(cards.IsCompleted);

		// Raising the counter by the rest of the target completes the achievement at exactly 100
		// percent.
		player.Blackboard.IncreaseCounter(BlackboardModel.CounterCardsCollected, cards.GetProgressTarget() - hands);
		Assert.True(cards.IsCompleted);
		Assert.Equal(100f, cards.GetProgress());
		string william = CardData.GetId(CardName.WealthyWilliam, 1);
		player.Troops.AddCard(william, CardSource.Start);
		Assert.Equal(DrillModelResult.OK, gm.UseTownCard(gm.gameEconomyData.GetCardData(william)));
		// Using a town card through the game manager counts as one step of town_cards_activated_1.
		Assert.Equal(1, townCards.GetProgressStep());
	}

	[Fact]
	public void NewPlayersTownLoadStartsTheTutorial()
	{
		TownView townView;
		CreateTown(out townView);
		// Loading the town for a new player starts the tutorial at step 1.
		Assert.True(TutorialLogic.instance.Running);
		Assert.Equal(1, gm.playerModel.GetTutorialStep());
	}

	[Fact]
	public void TutorialStepsFollowTheTableAndEndAtMinusOne()
	{
		TownHUD hud;
		TutorialLogic tutorial = CreateTutorial(4, out hud);
		PlayerModel player = gm.playerModel;
		// Completing step 4 without going on stores step 5 and stops the tutorial.
		Call(tutorial, "CompleteStep", false);
		Assert.Equal(5, player.GetTutorialStep());
		Assert.False(tutorial.Running);

		SetTutorialStepCommand last = new SetTutorialStepCommand(player.Tutorial);
		last.Step = 20;
		gm.modelManager.ExecuteCommand(last);
		Call(tutorial, "CompleteStep", false);
		// Completing step 20 ends the tutorial at -1, and after that it allows "shop".
		Assert.Equal(-1, player.GetTutorialStep());
		Assert.False(tutorial.Running);
		Assert.True(tutorial.Allow("shop"));
	}
}
