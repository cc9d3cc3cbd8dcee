/*
 * Heads one column of the grid with a card name and a badge that lights when any rank of that card
 * can be merged. The string overload stores CardName.None, so the badge stays off for plain text
 * titles.
 */
using UnityEngine;
using WestModel;

public class TroopCardTitle : MonoBehaviour
{
	public UILabel Title;
	public UISprite Notification;
	public UISprite BG;

	private CardName cardName;

    public void SetTitle(CardName cardName)
    {
        this.cardName = cardName;
        Title.text = GameManager.instance.GetCardNamePlural(cardName);

		UpdateNotification ();
    }

    public void SetTitle(string cardName)
    {
        this.cardName = CardName.None;
        Title.text = cardName;

		UpdateNotification ();
    }

	private void SetLayerInChildren(Transform transform, int layer)
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			GameObject child = transform.GetChild(i).gameObject;
			child.layer = layer;
			SetLayerInChildren(child.transform, layer);
		}
	}

	public void UpdateNotification()
	{
		Notification.enabled = false;
		// The badge stays hidden for text titles and while merging is not allowed.
		if (cardName == CardName.None || !GameManager.instance.playerModel.MergeAllowed)
			return;

		TroopsModel troops = GameManager.instance.playerModel.Troops;
		// Ranks 1 to 4 are looked up by the id name_rank, and missing ranks are skipped. The first
		// rank whose combined card is unlocked at the current saloon level and whose combine count
		// is met by available copies lights the badge and ends the search.
		for (int rank = 1; rank < 5; rank++)
		{
			int available = troops.GetAvailableCardAmount(cardName.ToString() + "_" + rank);
			PlayerModel player = GameManager.instance.playerModel;
			CardData cardData = GameManager.instance.gameEconomyData.GetCardData(cardName.ToString() + "_" + rank);
			if (cardData == null)
				continue;

			CardData next = player.Troops.GetCombinedCard(cardData);
			if (next != null && next.SaloonLevelUnlock <= player.Town.GetBuilding(BuildingType.Saloon).Level && next.CombineCount <= available)
			{
				Notification.enabled = true;
				break;
			}
		}
	}
	
}
