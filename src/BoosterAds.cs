/*
 * Popup advertising one booster type. Open instantiates the matching advert prefab into Container
 * and wires its buy and close buttons. It then hides the buy control when the booster is already
 * owned or the silver pack is unavailable, and otherwise shows the price. OnClickBuy runs a
 * purchase command and reports the outcome, and OnClose destroys the advert so the next Open
 * starts fresh.
 */
using UnityEngine;
using WestModel;

public class BoosterAds : PopupController
{
	public GameObject ExtraDraw;
	public GameObject ExtraCard;
	public GameObject SilverPack;
	public GameObject Container;
	public Clickable ClickableClose;

	private GameObject adInstance;

	private BoosterType boosterType;

	protected override void Start ()
	{
		base.Start ();
		this.SetEventHandler (this.ClickableClose, this.OnClickClose);
		// The popup starts hidden right after the close handler is set.
		this.Close (false, null, true);
	}

	public void Open (BoosterType boosterType)
	{
		this.boosterType = boosterType;

		if(boosterType == BoosterType.ExtraDraw)
		{
			this.adInstance = Helpers.InstantiateToParent(this.ExtraDraw, this.Container);
		}
		else if(boosterType == BoosterType.ExtraCard)
		{
			this.adInstance = Helpers.InstantiateToParent(this.ExtraCard, this.Container);
		}
		else if(boosterType == BoosterType.SilverPack)
		{
			this.adInstance = Helpers.InstantiateToParent(this.SilverPack, this.Container);
		}

		BoosterAd adScript = this.adInstance.GetComponent<BoosterAd>();
		this.SetEventHandler(adScript.ClickableBuy, this.OnClickBuy);
		this.SetEventHandler(adScript.ClickableClose, this.OnClickClose);

		if(GameManager.instance.playerModel.HasBooster(boosterType) 
		   || (boosterType == BoosterType.SilverPack && !GameManager.instance.playerModel.IsSilverPackAvailable()))
		{
			// Hides the buy button's parent object, so the whole buy group disappears.
			adScript.ClickableBuy.transform.parent.gameObject.SetActive(false);
		}
		else
		{
			adScript.CostLabel.text = Helpers.FormatNumber(GameManager.instance.gameEconomyData.GetBoosterData(boosterType).Price);
		}

		base.Open (true, null, true);
	}

	private void OnClickClose(GUIEventTarget target, string eventType)
	{
		this.Close(true, null, true);
	}

	private void OnClickBuy(GUIEventTarget target, string eventType)
	{
		BuyBoosterCommand cmd = new BuyBoosterCommand(GameManager.instance.playerModel);
		cmd.BoosterId = this.boosterType;
		// The price is read again from the economy data at purchase time, not from the label.
		cmd.CostDiamonds = GameManager.instance.gameEconomyData.GetBoosterData(this.boosterType).Price;
		// On OK a notification shows and the popup closes; AlreadyMaxAmount only shows a
		// notification and leaves the popup open; other results do nothing here.
		GameManager.instance.ExecuteConsumeCurrencyCommand(cmd, delegate(DrillModelResult result)
		{
			TownHUD hud = TownManager.instance.townView.hud;
			if(result == DrillModelResult.OK)
			{
				hud.SetNotification("LOC_BOOSTER_BOUGHT", 4.0f);
				this.Close(true, null, true);
			}
			else if(result == DrillModelResult.AlreadyMaxAmount)
			{
                hud.SetNotification("LOC_BOOSTER_ALREADY_MAX", 4.0f);
            }
		}, this, true);

	}

	protected override void OnClose()
	{
		if(this.adInstance != null)
		{
			GameObject.Destroy(this.adInstance);
			this.adInstance = null;
		}
	}
}
