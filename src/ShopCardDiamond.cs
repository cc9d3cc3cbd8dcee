/*
 * Shows one in-app purchase product in the shop. SetType resolves the product's economy data and
 * schedule, then chooses one of three layouts: a plain product with name and image, a booster
 * bundle with one holder per booster type, or a card bundle that creates a card and shows how many
 * purchases remain. Products with any fill flag get none of these layouts but still get the price
 * and info handler. Update counts down time-limited schedules and calls SetDisabledState when time
 * runs out, and Start applies a disabled state that SetType requested.
 */
using System;
using UnityEngine;
using WestModel;

public class ShopCardDiamond : MonoBehaviour
{
	public UILabel topicName;
	public UILabel diamondAmount;
	public UILabel amountCost;
	public UISprite diamondSprite;
	public GUIEventTarget infoButton;

	public GameObject[] BlackAndWhiteSpriteParents;

	public GameObject SilverPackBoosterHolder;
	public UILabel SilverPackDiamondAmount;
	public GameObject ExtraCardBoosterHolder;
	public UILabel ExtraCardDiamondAmount;
	public GameObject ExtraDrawkBoosterHolder;
	public UILabel ExtraDrawDiamondAmount;

	public GameObject CardBoosterHolder;
	public UILabel CardBoosteDiamondAmount;
	public GameObject CardHolder;
	public GameObject CardPrefab;

	public UILabel LeftTime;
	public UILabel LeftAmount;
	public UILabel LeftAmountInTime;

	/// <summary>
	/// Filled by SetType; scheduleData is null until then, which keeps Update idle.
	/// </summary>
	private IAPPurchaseProduct product;
	private InAppPurchaseProduct productData;
	private InAppPurchaseSchedule scheduleData;
	private int amount;
	private int scheduleId;
	/// <summary>
	/// Set by SetType when a booster product is shown during a draw; Start reads it to apply the
	/// disabled look.
	/// </summary>
	private bool setDisabledState;

	public IAPPurchaseProduct GetProduct()
	{
		return this.product;
	}

	public InAppPurchaseProduct GetProductData()
	{
		return this.productData;
	}

	public int GetAmount()
	{
		return this.amount;
	}

	public int GetScheduleId()
	{
		return this.scheduleId;
	}
	
	private void Start()
	{
		if (this.setDisabledState)
		{
			this.SetDisabledState();
		}
	}
	
	/// <summary>
	/// The product identifier and schedule id must both resolve in the economy data, because the
	/// lookups are dereferenced without checks.
	/// </summary>
	public void SetType(IAPPurchaseProduct product, int scheduleId)
	{
		this.productData = GameManager.instance.gameEconomyData.GetInAppPurchaseProduct(product.ProductIdentifier);
		this.scheduleData = GameManager.instance.gameEconomyData.GetInAppPurchaseScheduleById(scheduleId);
		this.amount = this.productData.Quantity;

		this.product = product;
		this.scheduleId = scheduleId;

		if (this.diamondAmount != null)
		{
			diamondAmount.text = Helpers.FormatNumber(amount);
		}

		// The three branches are mutually exclusive: neither booster nor card, booster only, or
		// card only, each with no fill flag set.
		if (this.productData.BoosterType == BoosterType.None
			&& this.productData.CardName == CardName.None
			&& !productData.FillCoins && !productData.FillGoods && !productData.FillSteel)
		{
			topicName.text = Helpers.GetLocalizedProductName(product.ProductIdentifier);
			
			string imageName = Helpers.GetImageName(product.ProductIdentifier);
			if (!string.IsNullOrEmpty(imageName))
			{
				diamondSprite.spriteName = imageName;
			}
		}
		else if (this.productData.BoosterType != BoosterType.None
		       && this.productData.CardName == CardName.None
		       && !productData.FillCoins && !productData.FillGoods && !productData.FillSteel)
		{
			// All holders are turned off first, and then only the one matching the booster type is
			// turned back on.
			this.SilverPackBoosterHolder.SetActive(false);
			this.ExtraCardBoosterHolder.SetActive(false);
			this.ExtraDrawkBoosterHolder.SetActive(false);
		
			this.CardBoosterHolder.SetActive(false);

			if (this.productData.BoosterType == BoosterType.SilverPack)
			{
				this.SilverPackBoosterHolder.SetActive(true);
				this.SilverPackDiamondAmount.text = Helpers.FormatNumber(amount);
			}
			else if (this.productData.BoosterType == BoosterType.ExtraCard)
			{
				this.ExtraCardBoosterHolder.SetActive(true);
				this.ExtraCardDiamondAmount.text = Helpers.FormatNumber(amount);
			}
			else if (this.productData.BoosterType == BoosterType.ExtraDraw)
			{
				this.ExtraDrawkBoosterHolder.SetActive(true);
				this.ExtraDrawDiamondAmount.text = Helpers.FormatNumber(amount);
			}
		}
		else if (this.productData.BoosterType == BoosterType.None
		         && this.productData.CardName != CardName.None
		         && !productData.FillCoins && !productData.FillGoods && !productData.FillSteel)
		{
			this.SilverPackBoosterHolder.SetActive(false);
			this.ExtraCardBoosterHolder.SetActive(false);
			this.ExtraDrawkBoosterHolder.SetActive(false);

			this.CardBoosterHolder.SetActive(true);

			this.CardHolder.SetActive(true);
			// Each call creates a new card under CardHolder, shown face up and not as a mystery
			// card.
			GameObject cardGO = Helpers.InstantiateToParent(this.CardPrefab, this.CardHolder);
			RecruitCard card = cardGO.GetComponent<RecruitCard>();
			string cardId = CardData.GetId(this.productData.CardName, this.productData.CardRank);
			card.SetType(cardId, true);
			card.SetBackface(false);
			card.SetMystery(false);
			card.SetDepth(20);
			card.EnableBigInfoCollider();

			this.CardBoosteDiamondAmount.text = Helpers.FormatNumber(amount);

			// Remaining purchases equal the schedule's allowance minus what the player has bought;
			// for example, 3 - 1 = 2.
			int leftAmount = this.scheduleData.AvailableAmount - GameManager.instance.playerModel.GetBoughtIAPAmount(this.scheduleData.Id);
			this.LeftAmount.text = leftAmount.ToString();

			this.LeftAmountInTime.text = LocalizationManager.GetText("LOC_BUNDLE_PURCHASE_WEEKLY", this.scheduleData.AvailableAmount);
		}

		this.amountCost.text = product.FormattedPrice;

		// Booster products cannot be bought while a draw is in progress, so the price is hidden
		// and greying is left to Start.
		if (productData.BoosterType != BoosterType.None)
		{
			if (ShopCardBooster.DrawInProgress())
			{
				this.amountCost.gameObject.SetActive(false);
				this.setDisabledState = true;
			}
		}


		this.infoButton.SetEventHandler(OnInfoClick);
	}

	public void Update()
	{
		if (scheduleData != null && LeftTime != null)
		{
			if (scheduleData.TimeLimited)
			{
				// Times are in milliseconds; for example, 90000 left formats as 1 minute 30
				// seconds.
				long timeLeft = scheduleData.EndTime - GameManager.instance.UtcTimeStamp;
				if (timeLeft > 0)
				{
					this.LeftTime.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(timeLeft));
				}
				else
				{
					// After expiry this branch runs again on each frame while the schedule stays
					// expired.
					this.SetDisabledState();
				}
			}
		}
	}

	public void OnInfoClick(GUIEventTarget eventTarget, string eventType)
	{
		TownHUD hud = GameObject.FindGameObjectWithTag("HUD").GetComponent<TownHUD>();

		hud.SetNotification(product.Description, 4f);
	}

	/// <summary>
	/// Gives every child sprite under each listed parent the atlas that the HUD resolves for its
	/// sprite name with these arguments, and stops child animators so the disabled look stays
	/// still.
	/// </summary>
	private void SetDisabledState()
	{
		if (BlackAndWhiteSpriteParents != null)
		{
			for (int i = 0; i < BlackAndWhiteSpriteParents.Length; i++)
			{
				UISprite[] sprites = BlackAndWhiteSpriteParents[i].gameObject.GetComponentsInChildren<UISprite>();
				for (int j = 0; j < sprites.Length; j++)
				{
					sprites[j].atlas = TownManager.instance.townView.hud.ResolveUIAtlasForSprite(sprites[j].spriteName, true, false);
				}
				Animator[] animators = BlackAndWhiteSpriteParents[i].gameObject.GetComponentsInChildren<Animator>();
				for (int j = 0; j < animators.Length; j++)
				{
					animators[j].enabled = false;
				}
			}
		}
	}
}
