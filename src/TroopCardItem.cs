/*
 * Shows one troop card in the management grid. It has a count label, a heal icon when some copies
 * are unavailable, a merge badge and a child recruit card. SetType must run first: it stores the
 * card id, creates the recruit card and sets the first display. UpdateAmount later refreshes the
 * same label, badge and recruit count when troop numbers change. Clicking the info area opens the
 * shared card info panel, unless a tutorial blocks it or a merge or background scroll is under
 * way.
 */
using UnityEngine;
using WestModel;

public class TroopCardItem : MonoBehaviour
{
	public UILabel Amount;
	public UISprite HealIcon;
	public string CardId { get; protected set; }
	public UISprite Notification;
	public Clickable ClickInfo;
	public void Start()
	{
		ClickInfo.SetEventHandler(OnInfoClick, null);
	}

	protected void OnInfoClick(GUIEventTarget target, string eventType)
	{
		// While a tutorial runs, an info click passes only when the tutorial allows the card-info
		// step and the card is the rank 1 Gunslinger or the rank 1 JakobAmmann; every other case
		// returns early.
		if(TutorialLogic.instance!=null && TutorialLogic.instance.Running) 
		{
			if(!TutorialLogic.instance.Allow("card-info") || (TutorialLogic.instance.Allow("card-info") && CardId != CardData.GetId(CardName.Gunslinger, 1) && CardId != CardData.GetId(CardName.JakobAmmann, 1)))
				return;
		}

		var hud = TownManager.instance.townView.hud;
		if (hud.troopManagement.MergeInProgress || hud.ScrollingBG)
			return;
			
		hud.cardInfo.Open(CardId, infoOnly, false);
		// The click is reported under the card-info event only after the panel has opened, so
		// clicks that returned early are not reported.
		GameManager.instance.NotifyClick(target, "card-info");
	}
	/// <summary>
	/// True when the player owns no copies of this card; SetType and UpdateAmount set it from the
	/// total amount, and the info panel receives it when opened.
	/// </summary>
	private bool infoOnly = false;

	/// <summary>
	/// Child recruit card created by SetType; it stays null until then, which is why UpdateAmount
	/// checks it.
	/// </summary>
	private RecruitCard recruitCard;

	/// <summary>
	/// amountOfFakeTroops is added to both the total and the available count before display and the
	/// merge checks; e.g. 0 owned plus 3 fake shows x3 and lets a combine count of 3 light the
	/// badge.
	/// </summary>
	public void UpdateAmount(int amountOfFakeTroops = 0)
	{
		int available = GameManager.instance.playerModel.Troops.GetAvailableCardAmount(CardId);
		int amount = GameManager.instance.playerModel.Troops.GetCardAmount(CardId);
		if(amountOfFakeTroops != 0)
		{
			amount += amountOfFakeTroops;
			available += amountOfFakeTroops;
		}
			
		if(recruitCard != null)
			recruitCard.UpdateAmount(amount);
		infoOnly = amount == 0;
		SetAvailableAmount(amount, available);

		PlayerModel player = GameManager.instance.playerModel;
		CardData cardData = GameManager.instance.gameEconomyData.GetCardData(CardId);
		// next is the card this one combines into, or null. While merging is allowed, the badge
		// shows only when next exists, is unlocked at the current saloon level and its combine
		// count is met by available copies; e.g. CombineCount 3 with 2 available hides it.
		CardData next = player.Troops.GetCombinedCard(cardData);
		if (player.MergeAllowed) 
		{
			if (next != null && next.SaloonLevelUnlock <= player.Town.GetBuilding (BuildingType.Saloon).Level && next.CombineCount <= available) 
			{
				Notification.gameObject.SetActive (true);
			}
			else
			{
				Notification.gameObject.SetActive (false);
			}
		}
		else if(!player.MergeAllowed && player.Tutorial.MergeStarted && next != null && next.CombineCount <= amount)
		{
			Notification.gameObject.SetActive (true);
		}
		else
		{
			Notification.gameObject.SetActive (false);
		}
	}

	public void HideMergeNotification()
	{
		Notification.gameObject.SetActive (false);
	}

	
	/// <summary>
	/// Binds this item to cardId. Each call creates another recruit card child, so it is meant to
	/// run once per item. During a running tutorial the rank 1 JakobAmmann item takes the tutorial
	/// arrow as a child, 120 units to its right.
	/// </summary>
	public void SetType(TroopManagement troop, string cardId)
	{
		if(TutorialLogic.instance!=null && TutorialLogic.instance.Running 
		   && cardId == CardData.GetId(CardName.JakobAmmann, 1))
		{
			troop.TutorialArrow.transform.parent = transform;
			troop.TutorialArrow.transform.localPosition = new Vector3(120, 0, 0);
		}
		CardId = cardId;
		int available = GameManager.instance.playerModel.Troops.GetAvailableCardAmount(CardId);
		int amount = GameManager.instance.playerModel.Troops.GetCardAmount(CardId);
        infoOnly = amount == 0;
        SetAvailableAmount(amount, available);
		
		GameObject recruitItem = Helpers.InstantiateToParent(troop.RecruitPrefab, gameObject);
		recruitCard = recruitItem.GetComponent<RecruitCard>();
		recruitCard.SetType(cardId, amount, true);
		
		// About one item in four gets a random tilt of up to 3 degrees either way; GetCardRotation
		// later reads this tilt.
		if(Random.value < 0.25f)
		{
			recruitItem.transform.Rotate(0, 0, Random.Range(-3.0f, 3.0f));
		}

		PlayerModel player = GameManager.instance.playerModel;
		CardData cardData = GameManager.instance.gameEconomyData.GetCardData(cardId);
		CardData next = player.Troops.GetCombinedCard(cardData);
		// Same badge rule as UpdateAmount, without fake troops, and reading the available amount
		// again from the model.
		if (player.MergeAllowed) 
		{
			if (next != null && next.SaloonLevelUnlock <= player.Town.GetBuilding (BuildingType.Saloon).Level && next.CombineCount <= player.Troops.GetAvailableCardAmount(cardId)) 
			{
				Notification.gameObject.SetActive (true);
			}
			else
			{
				Notification.gameObject.SetActive (false);
			}
		}
		else if(!player.MergeAllowed && player.Tutorial.MergeStarted && next != null && next.CombineCount <= amount)
		{
			Notification.gameObject.SetActive (true);
		}
		else
		{
			Notification.gameObject.SetActive (false);
		}
	}
	
	
	/// <summary>
	/// A gap between available and total means some copies are not available, shown as "available /
	/// total" with the heal icon; e.g. 2 of 5 gives "2 / 5", while 5 of 5 gives "x5".
	/// </summary>
	private void SetAvailableAmount(int totalAmount, int amountAvailable)
	{
		if(amountAvailable != totalAmount)
		{
			Amount.text = amountAvailable+" / "+totalAmount;
			HealIcon.enabled = true;
		}
		else
		{
			HealIcon.enabled = false;
			Amount.text = "x"+totalAmount;
		}
	}
}
