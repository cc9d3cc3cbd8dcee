/*
 * Drives the HUD special-offer badge. Among products that have a card and a currently available
 * schedule, it picks the schedule that ends soonest, shows the card sprite and rank colour, and
 * counts down each frame. The chosen end time is stored on GameManager and in a static cache
 * shared by all instances; when it changes, the click counter and the ending-soon span are reset.
 * SpecialOfferHudClicked works as a small state: 0 means not clicked, 1 means clicked once but
 * counting as unclicked again once the offer is ending soon, and 2 means seen.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using WestModel;

public class SpecialOffer : MonoBehaviour
{
	/// <summary>
	/// Sprite names are this prefix plus the lower-cased card name.
	/// </summary>
	private const string textureNamePrefix = "ui_unit_medium_";

	public UILabel TimeRemainaingLabel;
	public UISprite CardSprite;
	public UISprite CardBackground;

	public TownHUD hud;

	private InAppPurchaseSchedule currentOffer;
	private static Comparison<InAppPurchaseSchedule> offerComparison;

	// Caching last offer end time to avoid moving player progress between saves into other classes.
	private static long cachedLastOfferEndTime = -1;
	/// <summary>
	/// The cache is used only while it is positive; a zero or negative value is read again from
	/// GameManager on each access.
	/// </summary>
	private static long LastOfferEndTime
	{
		get
		{
			if (cachedLastOfferEndTime > 0)
			{
				return cachedLastOfferEndTime;
			}

			cachedLastOfferEndTime = GameManager.instance.LastOfferEndTime;
			return cachedLastOfferEndTime;
		}
	}

	private void Start()
	{
		this.SetOffer();
	}

	private void OnEnable()
	{
		this.SetOffer();
	}
	
	private void Update()
	{
		this.UpdateRemainingOfferTime();
	}

	/// <summary>
	/// True if any card product has an available schedule whose end time differs from the recorded
	/// one, or if the recorded offer still counts as unclicked.
	/// </summary>
	public static bool IsOfferAvailable()
	{
		GameManager manager = GameManager.instance;
		bool result = false;

		List<InAppPurchaseProduct> iapList = manager.gameEconomyData.InAppPurchaseProductData;
		for (int i = 0; i < iapList.Count; i++)
		{
			int scheduleId = Helpers.GetAvailableIAPScheduleId(iapList[i].Id, true);
			if (iapList[i].CardName != CardName.None && Helpers.GetAvailableIAPScheduleId(iapList[i].Id, true) != -1)
			{
				InAppPurchaseSchedule schedule = manager.gameEconomyData.GetInAppPurchaseScheduleById(scheduleId);
				if (schedule.EndTime != manager.LastOfferEndTime || OfferNotClicked())
				{
					result = true;
					break;
				}
			}
		}

		return result;
	}
	
	/// <summary>
	/// A click during the ending-soon window jumps straight to 2; otherwise the counter goes up by
	/// one, so 0 becomes 1.
	/// </summary>
	public void Clicked()
	{
		GameManager manager = GameManager.instance;

		if (IsOfferEndingSoon())
		{
			manager.SpecialOfferHudClicked = 2;
		}
		else
		{
			manager.SpecialOfferHudClicked++;
		}
	}

	private static bool IsOfferEndingSoon()
	{
		GameManager manager = GameManager.instance;

		// A zero end time means no offer has been recorded, so nothing is ending soon.
		if (manager.LastOfferEndTime == 0)
		{
			return false;
		}
		return GetRemainingOfferTime(manager.LastOfferEndTime) < manager.OfferEndingSoonTimeSpan;
	}

	private static bool OfferNotClicked()
	{
		GameManager manager = GameManager.instance;

		switch (manager.SpecialOfferHudClicked)
		{
			case 0:
				return true;
			case 1:
				return IsOfferEndingSoon();
			case 2:
				return false;
			default:
				return false;
		}
	}

	private void SetOffer()
	{
		GameManager manager = GameManager.instance;
		List<InAppPurchaseSchedule> availableSchedules = new List<InAppPurchaseSchedule>();

		List<InAppPurchaseProduct> iapList = manager.gameEconomyData.InAppPurchaseProductData;
		for (int i = 0; i < iapList.Count; i++)
		{
			int scheduleId = Helpers.GetAvailableIAPScheduleId(iapList[i].Id, true);
			if (iapList[i].CardName != CardName.None && scheduleId != -1)
			{
				availableSchedules.Add(manager.gameEconomyData.GetInAppPurchaseScheduleById(scheduleId));
			}
		}

		if (availableSchedules.Count > 0)
		{
			// Ascending by end time, so the offer ending first is shown; for example, with ends of
			// 500 and 200, the one ending at 200 is chosen.
			availableSchedules.Sort((InAppPurchaseSchedule a, InAppPurchaseSchedule b) =>
			{
				return a.EndTime.CompareTo(b.EndTime);
			});
			this.currentOffer = availableSchedules[0];

			this.UpdateCardSprite();
			// A new end time means a new offer, so its state is recorded and the click counter
			// starts again at 0.
			if (this.currentOffer.EndTime != LastOfferEndTime)
			{
				manager.LastOfferEndTime = this.currentOffer.EndTime;
				cachedLastOfferEndTime = this.currentOffer.EndTime;
				// EndingSoonTime is in seconds and is stored in milliseconds to match the
				// timestamps.
				manager.OfferEndingSoonTimeSpan = this.currentOffer.EndingSoonTime * Refs.MILLISECONDS_IN_ONE_SECOND;
				manager.SpecialOfferHudClicked = 0;
			}
		}
	}

	private void UpdateRemainingOfferTime()
	{
		GameManager manager = GameManager.instance;

		if (this.currentOffer != null && TimeRemainaingLabel != null)
		{
			// While the offer is running, the label counts down. After it ends, the next available
			// offer is loaded, or the HUD holder is hidden if none is left.
			if (currentOffer.EndTime - manager.playerModel.TimeStamp >= 0)
			{
				TimeSpan time = TimeSpan.FromMilliseconds(GetRemainingOfferTime(currentOffer.EndTime));
				string remainingOfferTimeString = Helpers.FormatTime2ofDHMS(time);
				this.TimeRemainaingLabel.text = remainingOfferTimeString;
			}
			else if (IsOfferAvailable())
			{
				this.SetOffer();
			}
			else
			{
				hud.SpecialOfferHolder.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Measures the time from the player's timestamp to the cached LastOfferEndTime, and returns 0
	/// when no end time is recorded.
	/// </summary>
	private static long GetRemainingOfferTime(long endTime)
	{
		GameManager manager = GameManager.instance;
		if (LastOfferEndTime == 0)
		{
			return 0;
		}
		return LastOfferEndTime - manager.playerModel.TimeStamp;
	}

	private void UpdateCardSprite()
	{
		this.CardSprite.spriteName = this.GetSpriteName(this.currentOffer.IAPId);
		this.CardBackground.color  = this.GetRankColor(this.currentOffer.IAPId);
	}

	/// <summary>
	/// Falls back to black when the product id is not found.
	/// </summary>
	private Color GetRankColor(string IAPId)
	{
		GameManager manager = GameManager.instance;
		InAppPurchaseProduct product = manager.gameEconomyData.GetInAppPurchaseProduct(IAPId);

		if (product != null)
		{
			return hud.GetRarityColor(product.CardRank);
		}

		return Color.black;
	}

	private string GetSpriteName(string IAPId)
	{
		GameManager manager = GameManager.instance;
		InAppPurchaseProduct product = manager.gameEconomyData.GetInAppPurchaseProduct(IAPId);

		if (product != null)
		{
			string spriteName = textureNamePrefix + product.CardName.ToString().ToLower();
			// Assigns the sprite here as well as returning the name, which UpdateCardSprite
			// assigns again.
			this.CardSprite.spriteName = spriteName;
			return spriteName;
		}

		return string.Empty;
	}
}
