/*
 * Small card view. SetType records the card id, sets the sprite, writes the card's economy rank as
 * a Roman numeral and tints the background with the rarity color from the HUD found by its "HUD"
 * tag. When enableInfo is true, clicking opens that HUD's card info for this card.
 */
using UnityEngine;
using WestModel;

public class SaloonCardSmall : MonoBehaviour
{
	public UISprite unitSprite;

	public Clickable infoClick;

	public UISprite colorBG;

	public UILabel rank;

	public SaloonCardSmall()
	{
	}

	public string CardId
	{
		get;
		protected set;
	}

	public void SetType(string cardId, string spriteName, bool enableInfo = true)
	{
		int rank = GameManager.instance.gameEconomyData.GetCardData(cardId).Rank;
		this.CardId = cardId;
		this.unitSprite.spriteName = spriteName;
		if (enableInfo)
		{
			this.infoClick.SetEventHandler(new GUIEventHandler(this.OnClickCardInfo), null);
		}
		TownHUD component = GameObject.FindGameObjectWithTag("HUD").GetComponent<TownHUD>();
		this.rank.text = Helpers.RankToRoman(rank);
		this.colorBG.color = component.GetRarityColor(rank);
	}

	private void Update()
	{
	}

	protected void OnClickCardInfo(GUIEventTarget target, string eventType)
	{
		TownHUD component = GameObject.FindGameObjectWithTag("HUD").GetComponent<TownHUD>();
		component.cardInfo.Open(this.CardId, true, false);
	}
}
