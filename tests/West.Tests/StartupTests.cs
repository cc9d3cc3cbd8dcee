/*
 * Each test drives the GameManager `gm` that GameTest gives it, and checks what that manager does
 * on its own. CreateHUD builds the town HUD with its buy-resources question. ShortOfCoins then
 * sets up a building purchase that lacks exactly one coin, with 1000 diamonds on hand.
 * ExecuteConsumeCurrencyCommand opens the question, and the button clicked decides three things:
 * the callback's result, the diamonds spent and the building count. Further tests cover click
 * notification, the shipped texts and word list, and store purchases that are refused or paid for
 * by the test.
 */
using System;
using UnityEngine;
using WestModel;
using Xunit;
using static Scene;

/// <summary>
/// Starts the game the way the Startup example does and drives GameManager's own flows.
/// </summary>
public class StartupTests : GameTest
{
	/// <summary>
	/// The town scene, with a tutorial that is not running, and a TownHUD holding the buy-resources
	/// question that ExecuteConsumeCurrencyCommand reaches.
	/// </summary>
	private BuyResources CreateHUD(out Clickable yes, out Clickable no)
	{
		TownView townView;
		TownHUD hud = CreateTown(out townView);
		// The static `instance` property takes a null target; the disabled TutorialLogic keeps the
		// tutorial from reacting.
		SetProperty(null, typeof(TutorialLogic), "instance", AddDisabled<TutorialLogic>("TutorialLogic"));
		GameObject question = new GameObject("BuyResources");
		BuyResources buyResources = question.AddComponent<BuyResources>();
		buyResources.diamondLabel = new GameObject("DiamondLabel").AddComponent<UILabel>();
		yes = AddButton("Yes", question);
		no = AddButton("No", question);
		buyResources.clickableOK = yes;
		buyResources.clickableCancel = no;
		hud.buyResources = buyResources;
		// The opening frames let BuyResources run its Start before the test opens it.
		FrameLoop.Run(15);
		return buyResources;
	}

	/// <summary>
	/// A building the new player may buy that costs coins.
	/// </summary>
	private BuildingType FindBuildingToBuy()
	{
		foreach (BuildingType type in Enum.GetValues(typeof(BuildingType)))
		{
			// Types without economy data are skipped, and so are types that cost no coins, since
			// neither can be left one coin short.
			if (gm.gameEconomyData.GetBuildingData(type) == null || gm.playerModel.GetBuildCostCoins(type) <= 0)
				continue;
			// Buying is checked while resources are untouched; ShortOfCoins lowers the coins only
			// afterwards.
			if (gm.playerModel.CanBuyBuilding(type) == DrillModelResult.OK)
				return type;
		}
		throw new InvalidOperationException("no building to buy");
	}

	private BuyBuildingCommand ShortOfCoins(out int shortfallDiamonds)
	{
		BuildingType type = FindBuildingToBuy();
		PlayerModel player = gm.playerModel;
		BuyBuildingCommand command = new BuyBuildingCommand(player);
		command.BuildingType = type;
		command.GridPosition = new GridPosition(2, 2);
		command.CostCoins = player.GetBuildCostCoins(type);
		command.CostGoods = player.GetBuildCostGoods(type);
		command.CostSteel = player.GetBuildCostSteel(type);
		command.NeedCarpenter = true;
		// Only the coins fall short, and by exactly one: a cost of 500 coins leaves 499. Goods and
		// steel are raised to at least their cost.
		player.Coins.Value = command.CostCoins - 1;
		player.Goods.Value = Math.Max(player.Goods.Value, command.CostGoods);
		player.Steel.Value = Math.Max(player.Steel.Value, command.CostSteel);
		// A known balance of 1000 diamonds covers the shortfall and gives the test its expected
		// totals.
		player.Diamonds.Value = 1000;
		// The diamond price of one currency unit matches the single missing coin.
		shortfallDiamonds = gm.gameEconomyData.CurrencyToDiamonds(1);
		return command;
	}

	[Fact]
	public void StartsWithPlayerFromInitialPlayerData()
	{
		Assert.Same(gm, GameManager.instance);
		Assert.NotNull(gm.gameEconomyData);
		Assert.NotNull(gm.modelManager);
		InitialPlayerData initial = gm.gameEconomyData.InitialPlayerData;
		Assert.NotNull(gm.playerModel);
		Assert.Equal(initial.Name, gm.playerModel.Name);
		Assert.Equal(initial.Diamonds, gm.playerModel.Diamonds.Value);
		Assert.Equal(initial.TownData.BuildingData.Count, gm.playerModel.Town.Buildings.Count);
		Assert.Same(gm.playerModel.Town, gm.townModel);
		Assert.Equal("Town", Application.loadedLevelName);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ShortOfCoinsAsksAndYesPaysShortfallInDiamondsWhileNoCancels(bool answerYes)
	{
		Clickable yes, no;
		BuyResources question = CreateHUD(out yes, out no);
		int shortfall;
		BuyBuildingCommand command = ShortOfCoins(out shortfall);
		int buildings = gm.playerModel.Town.Buildings.Count;
		// A null answer means the callback has not run yet.
		DrillModelResult? answer = null;

		gm.ExecuteConsumeCurrencyCommand(command, delegate(DrillModelResult result) { answer = result; });
		Assert.True(question.isOpen);
		// The callback waits for the answer instead of firing right away.
		Assert.Null(answer);
		// Frames pass so the open popup handles the click.
		FrameLoop.Run(15);
		Click(answerYes ? yes : no);

		Assert.Equal(answerYes ? DrillModelResult.OK : DrillModelResult.Cancelled, answer);
		// Saying yes to a shortfall of 5 leaves 995 diamonds; saying no leaves all 1000 and no new
		// building.
		Assert.Equal(answerYes ? 1000 - shortfall : 1000, gm.playerModel.Diamonds.Value);
		Assert.Equal(answerYes ? buildings + 1 : buildings, gm.playerModel.Town.Buildings.Count);
	}

	[Fact]
	public void NotifyClickReachesOnClickSubscriber()
	{
		string heard = null;
		gm.OnClick += delegate(GUIEventTarget target, string eventType) { heard = eventType; };
		gm.NotifyClick(null, "shop");
		Assert.Equal("shop", heard);
	}

	[Fact]
	public void TextsAndWordListAreShipped()
	{
		// The argument is formatted into the text, while an unknown key comes back unchanged.
		Assert.Equal("Buy the missing resources for 5 diamonds?", LocalizationManager.GetText("LOC_BUY_RESOURCES_INFO", 5));
		Assert.Equal("LOC_NO_SUCH_KEY", LocalizationManager.GetText("LOC_NO_SUCH_KEY"));
		Assert.Contains("en", LocalizationManager.Instance.SupportedLanguages);
		Assert.Equal("Courthouse", gm.GetBuildingName(BuildingType.Courthouse));
		Assert.True(InappropriateWords.instance.IsWordInappropriate("Big SHIT posse"));
		Assert.False(InappropriateWords.instance.IsWordInappropriate("Dusty Riders"));
	}

	[Fact]
	public void StorePurchaseIsRefused()
	{
		int diamonds = gm.playerModel.Diamonds.Value;
		// With payments unavailable, the purchase is recorded as failed and no diamonds are
		// credited.
		Assert.False(gm.IAPManager.CanMakePayments());
		gm.IAPManager.PurchaseProduct("diamonds_small", 0);
		gm.CheckPurchaseStatus();

		Assert.True(gm.IAPManager.purchases[0].Failed);
		Assert.False(gm.IAPManager.purchases[0].Completed);
		Assert.Equal(diamonds, gm.playerModel.Diamonds.Value);
	}

	[Fact]
	public void PurchasePaidByTestIsCredited()
	{
		int diamonds = gm.playerModel.Diamonds.Value;
		// The test pays the next purchase, so CheckPurchaseStatus completes it and credits its
		// contents.
		gm.IAPManager.PayNextPurchaseForTest();
		gm.IAPManager.PurchaseProduct("starter_bundle", 0);
		gm.CheckPurchaseStatus();

		Assert.True(gm.IAPManager.purchases[0].Completed);
		Assert.True(gm.playerModel.Diamonds.Value > diamonds);
		// The bundle adds exactly one bought troop card, the one with the Ranger id for 2.
		TroopCard card = Assert.Single(gm.playerModel.Troops.Cards, c => c.CardSource == CardSource.Bought);
		Assert.Equal(CardData.GetId(CardName.Ranger, 2), card.CardData.Id);
	}
}
