/*
 * A two-tab shop popup that rebuilds its scrolling row of purchase cards whenever a tab is
 * activated, the popup opens, or the processing overlay is switched off. ActivateTab toggles the
 * tab roots, stores CurrentTab and calls SetShopCards. SetShopCards destroys the previous cards
 * through ClearCards, then fills either diamond cards from marketplace products or booster cards
 * from economy data. A booster card click pays in diamonds through a consume-currency command, and
 * its callback shows a notification. A diamond card click runs a chain of checks, then shows the
 * processing overlay and starts a marketplace purchase.
 */
using System.Collections.Generic;
using UnityEngine;
using WestModel;

public class DiamondShop : PopupController
{
	public GUIEventTarget ClickableDarken;
	public GUIEventTarget ClickableClose;
	public UIDragScrollView ContentPanel;

	public GUIEventTarget ClickableDiamonds;
	public GUIEventTarget ClickableBoosters;
	public GameObject DiamondsTab;
	public GameObject BoostersTab;

	public GameObject DiamondCardPrefab;
	public GameObject BoosterCardPrefab;
	public GameObject CardBundlePrefab;
	public GameObject BoosterBundlePrefab;
	public GameObject CoinsGoodsSteelCardPrefab;

	public GameObject ProcessingBG;
	public GameObject NoProductsAvailableLabel;

	/// <summary>
	/// Both lists are null until SetShopCards first runs and again after ClearCards. SetShopCards
	/// allocates both, but only the active tab's list is filled.
	/// </summary>
	private List<ShopCardDiamond> diamondCards = null;
	private List<ShopCardBooster> boosterCards = null;

	/// <summary>
	/// Base local position of the first diamond-tab card; CardPositionBooster is the booster tab's
	/// equivalent.
	/// </summary>
	public Vector3 cardPosition = new Vector3(0f, 0f, 0f);
	public Vector3 CardPositionBooster = new Vector3(0f, 0f, 0f);
	/// <summary>
	/// Horizontal step for both tabs, which place card n at base x + 2 * cardSpacing * n; with 135
	/// the cards sit 270 apart.
	/// </summary>
	public float cardSpacing = 135f;

	/// <summary>
	/// Holds a DiamondShopTab value as an int, and OnOpen reactivates whichever tab was last stored
	/// here.
	/// </summary>
	public int CurrentTab { get; set; }

	protected override void Start()
	{
		base.Start();
		// The darkened background and the close button share one handler, so clicking either
		// closes the shop.
		SetEventHandler(this.ClickableDarken, new GUIEventHandler(this.OnClickClose));

		SetEventHandler(ClickableClose, OnClickClose);
		SetEventHandler(ClickableDiamonds, OnClickDiamonds);
		SetEventHandler(ClickableBoosters, OnClickBoosters);
		
		Close(false, null, true);
	}

	protected void OnClickDiamonds(GUIEventTarget target, string eventType)
	{
		ActivateTab((int) DiamondShopTab.Diamonds);
	}

	protected void OnClickBoosters(GUIEventTarget target, string eventType)
	{
		ActivateTab((int) DiamondShopTab.Boosters);
	}

	protected void OnClickClose(GUIEventTarget target, string eventType)
	{
		Close(true, null, true);
	}

	/// <summary>
	/// While the tutorial runs, switching to a different tab is ignored, but reactivating the
	/// current tab still goes through, so OnOpen can rebuild cards mid-tutorial.
	/// </summary>
	public void ActivateTab(int index)
	{
		if(TutorialLogic.instance.Running && index != this.CurrentTab) return;

		// An index matching neither case leaves both tab roots unchanged but is still stored, and
		// it builds booster cards, because SetShopCards treats every non-Diamonds tab as boosters.
		switch ((DiamondShopTab) index)
		{
			case DiamondShopTab.Diamonds:	
				DiamondsTab.SetActive(true); 
				BoostersTab.SetActive(false); 
				break;
			case DiamondShopTab.Boosters:	
				DiamondsTab.SetActive(false); 
				BoostersTab.SetActive(true); 
				break;
		}

		// Hidden on every activation; AddDiamondCards turns it back on only when the marketplace
		// product list is still null.
		NoProductsAvailableLabel.SetActive(false);

		this.CurrentTab = index;
		SetShopCards(index);
	}

	protected override void OnOpen()
	{
		// SetProcessingScreen(false) below also calls SetShopCards, so the cards are built twice
		// on each open.
		ActivateTab(this.CurrentTab); 

		SetProcessingScreen(false);

		gameObject.SetActive(true);
		// The scroll position is reset again after the object is made active.
		ContentPanel.scrollView.ResetPosition();
	}

	/// <summary>
	/// Destroys each card's GameObject and nulls the lists so the next build starts from zero. Does
	/// nothing for a list that is already null.
	/// </summary>
	public void ClearCards()
	{
		// remove all cards
		if (diamondCards != null)
		{
			for (int i = 0; i < this.diamondCards.Count; i++)
			{
				Destroy(this.diamondCards[i].gameObject);
			}
			this.diamondCards = null;
		}

		//remove all cards
		if (boosterCards != null)
		{
			for (int i = 0; i < boosterCards.Count; i++)
			{
				Destroy(boosterCards[i].gameObject);
			}
			boosterCards = null;
		}
	}

	protected void SetShopCards(int tab)
	{
		ClearCards();

		// new cards
		diamondCards = new List<ShopCardDiamond>();
		boosterCards = new List<ShopCardBooster>();
		
		if (tab == (int) DiamondShopTab.Diamonds)
		{
			AddDiamondCards();
		}
		else
		{
			AddBoosterCards();
		}
		
		ContentPanel.scrollView.ResetPosition();
	}

	/// <summary>
	/// Creates one card per BoosterData entry, in list order. The card root and its buy button both
	/// route clicks to OnClickBoosterCard.
	/// </summary>
	protected void AddBoosterCards()
	{
		GameEconomyData economyData = GameManager.instance.gameEconomyData;

		for (int i = 0; i < economyData.BoosterData.Count; i++)
		{
			GameObject card = Helpers.InstantiateToParent(BoosterCardPrefab, ContentPanel.gameObject);
			Vector3 pos = CardPositionBooster;
			// Count before Add equals this card's index, so x = base + 2 * cardSpacing * index;
			// with 135, the third card (index 2) lands at base + 540.
			pos.x += cardSpacing * boosterCards.Count + cardSpacing * boosterCards.Count;
			// Cards are pushed to z = -1 whatever the z of the base position.
			pos.z = -1f;
			card.transform.localPosition = pos;

			Clickable clickable = card.GetComponent<Clickable>();
			SetEventHandler(clickable, OnClickBoosterCard);
			ShopCardBooster cardScript = card.GetComponent<ShopCardBooster>();
			cardScript.SetType(economyData.BoosterData[i].Id);

			// buy button
			clickable = cardScript.BuyButton.GetComponent<Clickable>();
			// Clicks on the buy button target a child object, so OnClickBoosterCard falls back to
			// the parent's ShopCardBooster.
			SetEventHandler(clickable, OnClickBoosterCard);
			
			boosterCards.Add(cardScript);
		}
	}


	/// <summary>
	/// Builds cards only for products that appear both in the economy data and in the marketplace
	/// productList, and only while a schedule id is available for them.
	/// </summary>
	protected void AddDiamondCards()
	{
		// under the short fuse setup, if productList is null we should fetch the IAP product list immediately
		if (GameManager.instance.IAPManager.productList == null)
		{
			// The null check below runs right after this call, so cards appear on this pass only
			// if productList is set by then; otherwise the no-products label is shown.
			GameManager.instance.IAPManager.PopulateProductList(GameManager.instance.gameEconomyData.GetInAppPurchaseProductIdList().ToArray());
		}
		
		if (GameManager.instance.IAPManager.productList != null)
		{
			List<InAppPurchaseProduct> inAppPurchaseProductData = GameManager.instance.gameEconomyData.InAppPurchaseProductData;
			// Sorted by ShopOrder ascending, so cards are placed left to right in that order.
			inAppPurchaseProductData.Sort((InAppPurchaseProduct a, InAppPurchaseProduct b)=>a.ShopOrder.CompareTo(b.ShopOrder));

			for (int i = 0; i < inAppPurchaseProductData.Count; i++)
			{
				// search if this product is in the product list from marketplace
				IAPPurchaseProduct foundProduct = null;
				// Linear search matching the economy Id to the marketplace ProductIdentifier; the
				// first match wins.
				for (int k = 0; k < GameManager.instance.IAPManager.productList.Count; k++)
				{
					if(inAppPurchaseProductData[i].Id == GameManager.instance.IAPManager.productList[k].ProductIdentifier)
					{
						foundProduct = GameManager.instance.IAPManager.productList[k];
						break;
					}
				}

				// Products the marketplace did not return get no card.
				if(foundProduct == null) continue;

				// A result of -1 means no schedule is available, and such products are skipped.
				int scheduleId = Helpers.GetAvailableIAPScheduleId(foundProduct.ProductIdentifier, true);
				if(scheduleId != -1)
				{
					AddDiamondCard(foundProduct, scheduleId);
				}
			}
		}
		else
		{
			NoProductsAvailableLabel.SetActive(true);
		}
	}
	
	/// <summary>
	/// Chooses the prefab from the reward fields the product data sets. None set gives the plain
	/// diamond card; only a booster gives the booster bundle; only a card gives the card bundle;
	/// all three fills with no booster or card gives the coins-goods-steel card. Any other mix,
	/// such as coins alone, logs an error and uses the plain diamond prefab.
	/// </summary>
	protected ShopCardDiamond AddDiamondCard(IAPPurchaseProduct product, int scheduleId)
	{
		GameObject cardPrefab = null;
		InAppPurchaseProduct iapProduct = GameManager.instance.gameEconomyData.GetInAppPurchaseProduct(product.ProductIdentifier);

		if(iapProduct.BoosterType == BoosterType.None &&
		   iapProduct.CardName == CardName.None &&
		   !iapProduct.FillCoins &&
		   !iapProduct.FillGoods &&
		   !iapProduct.FillSteel)
		{
			cardPrefab = DiamondCardPrefab;
		}
		else if(iapProduct.BoosterType != BoosterType.None &&
		        iapProduct.CardName == CardName.None &&
		        !iapProduct.FillCoins &&
		        !iapProduct.FillGoods &&
		        !iapProduct.FillSteel)
		{
			cardPrefab = BoosterBundlePrefab;
		}
		else if(iapProduct.BoosterType == BoosterType.None &&
		        iapProduct.CardName != CardName.None &&
		        !iapProduct.FillCoins &&
		        !iapProduct.FillGoods &&
		        !iapProduct.FillSteel)
		{
			cardPrefab = CardBundlePrefab;
		}
		else if(iapProduct.BoosterType == BoosterType.None &&
		        iapProduct.CardName == CardName.None &&
		        iapProduct.FillCoins &&
		        iapProduct.FillGoods &&
		        iapProduct.FillSteel)
		{
			cardPrefab = CoinsGoodsSteelCardPrefab;
		}
		else
		{
			cardPrefab = null;
		}

		if (cardPrefab == null)
		{
			Debug.LogError("No valid diamond shop prefab for " + product.ProductIdentifier);
			cardPrefab = DiamondCardPrefab;
		}

		GameObject card = Helpers.InstantiateToParent(cardPrefab, ContentPanel.gameObject);
		Vector3 pos = cardPosition;
		// Uses the same doubled spacing as booster cards: index 1 with spacing 135 sits 270 right
		// of cardPosition.
		pos.x += 2 * cardSpacing * diamondCards.Count;
		pos.z = -1f;
		card.transform.localPosition = pos;

		Clickable clickable = card.GetComponent<Clickable>();
		// Only the card root is wired; OnClickDiamondCard reads ShopCardDiamond from the target
		// itself, with no parent fallback.
		SetEventHandler(clickable, OnClickDiamondCard);
		ShopCardDiamond cardScript = card.GetComponent<ShopCardDiamond>();
		cardScript.SetType(product, scheduleId);
		
		diamondCards.Add(cardScript);
		
		return cardScript;
	}

	protected void OnClickBoosterCard(GUIEventTarget target, string eventType)
	{
		ShopCardBooster card = target.GetComponent<ShopCardBooster>();
		if(card == null)
		{
			// A buy-button click targets a child, so the component is looked up on the parent.
			card = target.transform.parent.GetComponent<ShopCardBooster>();
		}

		Debug.Log("Buy booster click: " + card.Id);
		// A click on a card whose buy button is inactive is ignored after logging.
		if(!card.BuyButton.activeSelf) return;

		// An already-owned booster is rejected locally, before any currency command is built.
		if(GameManager.instance.playerModel.HasBooster(card.Id))
		{
			TownManager.instance.townView.hud.SetNotification("LOC_BOOSTER_ALREADY_MAX", 4f);
		}
		else
		{
			BuyBoosterCommand command = new BuyBoosterCommand(GameManager.instance.playerModel);
			command.BoosterId = card.Id;
			// The price is read from economy data at click time, not from the card.
			command.CostDiamonds = GameManager.instance.gameEconomyData.GetBoosterData(card.Id).Price;

			// On OK the shop closes after a success notification, and AlreadyMaxAmount repeats the
			// max notification. Any other result shows nothing here.
			GameManager.instance.ExecuteConsumeCurrencyCommand(command, (DrillModelResult result) =>
			{
				TownHUD hud = TownManager.instance.townView.hud;
				if (result == DrillModelResult.OK)
				{
					hud.SetNotification("LOC_BOOSTER_BOUGHT", 4f);
					Close(true, null, true);
				}
				else if (result == DrillModelResult.AlreadyMaxAmount)
				{
					// DEFECT WORKAROUND: we still need this even if we make the button unclickable
					// because the notification timer for error message being still active
					// can still result in this error being triggered
					hud.SetNotification("LOC_BOOSTER_ALREADY_MAX", 4f);
				}
				
			}, null, true);
		}
	}
	
	/// <summary>
	/// The checks run in this order: booster products while a draw is in progress, whether payments
	/// are allowed, a non-empty product list, camp space for card products, and schedule
	/// availability. Only when all pass does it show the overlay and request the purchase.
	/// </summary>
	protected void OnClickDiamondCard(GUIEventTarget target, string eventType)
	{
		ShopCardDiamond card = target.GetComponent<ShopCardDiamond>();

		// if booster draw is in progress, to avoid getting cards confused with their counters we will
		// not process booster card purchases in the middle of a quick draw
		if(ShopCardBooster.DrawInProgress() && card.GetProductData().BoosterType != BoosterType.None)
		{
			return;
		}

		TownHUD hud = TownManager.instance.townView.hud;

		if(!GameManager.instance.IAPManager.CanMakePayments())
		{
			hud.SetNotification("LOC_IAP_DISABLED", 4f);
			return;
		}

		if(GameManager.instance.IAPManager.productList == null || GameManager.instance.IAPManager.productList.Count < 1)
		{
			hud.SetNotification("No products in product list", 4f);
			return;
		}

		InAppPurchaseProduct productData = card.GetProductData();
		// Products that grant a card need free housing; this check fails once the troop card count
		// has reached the housing space.
		if(productData.CardName != CardName.None && GameManager.instance.playerModel.Troops.Cards.Count >= GameManager.instance.playerModel.GetHousingSpace())
		{
			hud.SetNotification("LOC_NO_CAMP_SPACE", 4f);
			return;
		}

		// iap marketplace product that we will purchase
		IAPPurchaseProduct product = card.GetProduct();

		// since i don't expose request id as an interface, we need to obtain the schedule id somehow
		int scheduleId = card.GetScheduleId();

		// extra check for diamond buy-boosters; if booster run limit is reached, don't bother buying them
		// must check separately for each diamond shop card, because we could have multiple shop cards selling multiple boosters
		int availableBoosterScheduleId = Helpers.GetAvailableIAPScheduleId(product.ProductIdentifier, true);
		// This re-queries at click time, but the purchase still passes the scheduleId the card was
		// built with.
		if(availableBoosterScheduleId == -1)
		{
			hud.SetNotification("LOC_BOOSTER_ALREADY_MAX", 4f);
			return;
		}

		// The overlay stays up until SetProcessingScreen(false), which also rebuilds the card row.
		SetProcessingScreen(true);

		GameManager.instance.IAPManager.PurchaseProduct(product.ProductIdentifier, scheduleId);
	}

	/// <summary>
	/// Enabling only shows the overlay. Disabling hides it and rebuilds CurrentTab's cards so they
	/// reflect the current product and schedule state.
	/// </summary>
	public void SetProcessingScreen(bool enable)
	{
		ProcessingBG.SetActive(enable);

		if (!enable)
		{
			SetShopCards(this.CurrentTab);
		}
	}
}
