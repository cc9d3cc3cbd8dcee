/*
 * Flies a collected card from a start point toward a currency counter, or to a low point for other
 * cards, with an amount label drifting beside it. SetCardData must run first to pick the end
 * point, label offset, target sprite and sound. StartAnimation then places the card and label and
 * sets the text. Update eases the card each frame, crossfades it into the currency sprite, and at
 * the end calls the callback and destroys the object.
 */
using UnityEngine;
using WestModel;

public class CardCollectAnim : MonoBehaviour
{
	/// <summary>
	/// For each currency, SetCardData subtracts x from the scaled screen width and negates y to get
	/// the sprite's end point; the label offsets are added to the start point instead.
	/// </summary>
	public Vector3 spriteEndOffsetGold;
	public Vector3 labelEndOffsetGold;
	public Vector3 spriteEndOffsetGoods;
	public Vector3 labelEndOffsetGoods;
	public Vector3 spriteEndOffsetDiamonds;
	public Vector3 labelEndOffsetDiamonds;
	public Vector3 spriteEndOffsetTroop;
	public Vector3 labelEndOffsetTroop;
	public Vector3 spriteEndOffsetSteel;
	public Vector3 labelEndOffsetSteel;
	
	protected Vector3 labelEndOffset;
	public float duration;

	public UISprite cardSprite;
	public UILabel amountLabel;

	public UISprite goldSprite;
	public UISprite goodsSprite;
	public UISprite diamondsSprite;
	public UISprite steelSprite;
	
	protected Vector3 currencyEndPosition;
	protected Vector3 amountEndPosition;
	protected Vector3 startPosition;
	
	protected float time;
	protected AnimComplete animComplete;
	
	protected bool crossfade = false;
	
	protected UISprite targetSprite;
	
	private CurrencyType currencyType;
	
	public void SetCardData(CardData cardData) {
		// Screen width in UI units; e.g. width 1024 with ratio 1 and a gold offset of (100, 40)
		// gives an end point of (924, -40, 0).
		float width = Screen.width / Helpers.GetPixelRatio();

		if (cardData != null && cardData.IsInstantCard() && cardData.EffectType == WestModel.CardEffectType.GiveCurrency) {
			int amount = cardData.GetEffectParamInt("amount");

			// crossfade is set after the amount check, only once a target sprite has been chosen.

			if (amount > 0) {
				// An unknown type or an amount of zero or less leaves targetSprite unchanged, so a
				// fresh instance gets no crossfade.
				string currency = cardData.EffectParams["type"];
	
				if(currency == "Coins") {
					currencyEndPosition = new Vector3(width - spriteEndOffsetGold.x, -spriteEndOffsetGold.y, 0);
					labelEndOffset = labelEndOffsetGold;
					targetSprite = goldSprite;
					goldSprite.gameObject.SetActive(true);
					goodsSprite.gameObject.SetActive(false);
					diamondsSprite.gameObject.SetActive(false);
					currencyType = CurrencyType.Coins;
				} else if (currency == "Goods") {
					currencyEndPosition = new Vector3(width - spriteEndOffsetGoods.x, -spriteEndOffsetGoods.y, 0);
					labelEndOffset = labelEndOffsetGoods;
					targetSprite = goodsSprite;
					goldSprite.gameObject.SetActive(false);
					goodsSprite.gameObject.SetActive(true);
					diamondsSprite.gameObject.SetActive(false);
					currencyType = CurrencyType.Goods;
				} else if (currency == "Diamonds") {
					currencyEndPosition = new Vector3(width - spriteEndOffsetDiamonds.x, -spriteEndOffsetDiamonds.y, 0);
					labelEndOffset = labelEndOffsetDiamonds;
					targetSprite = diamondsSprite;
					goldSprite.gameObject.SetActive(false);
					goodsSprite.gameObject.SetActive(false);
					diamondsSprite.gameObject.SetActive(true);
					currencyType = CurrencyType.Diamonds;
				} else if (currency == "Steel") {
					currencyEndPosition = new Vector3(width - spriteEndOffsetSteel.x, -spriteEndOffsetSteel.y, 0);
					labelEndOffset = labelEndOffsetSteel;
					targetSprite = steelSprite;
					goldSprite.gameObject.SetActive(false);
					goodsSprite.gameObject.SetActive(false);
					diamondsSprite.gameObject.SetActive(false);
					steelSprite.gameObject.SetActive(true);
					currencyType = CurrencyType.Steel;
				}
			}
			crossfade = targetSprite != null;
		} else {
			float height = Screen.height / Helpers.GetPixelRatio();
			// With width 1024, height 768 and a zero troop offset, this end point is (512, -768,
			// 0).
			currencyEndPosition = new Vector3(width - (width / 2.0f) - spriteEndOffsetTroop.x, -height, 0);
		
			// hide amount
			goldSprite.gameObject.SetActive(false);
			goodsSprite.gameObject.SetActive(false);
			diamondsSprite.gameObject.SetActive(false);
			amountLabel.gameObject.SetActive (false);
		}

	}
	
	public void StartAnimation(Vector3 position, int amount, AnimComplete animComplete) {
		this.animComplete = animComplete;
		StartAnimation(position, amount);
	}
	
	public void StartAnimation(Vector3 position, int amount) {
		if (currencyType == CurrencyType.Coins) {
			AudioManager.PlayEffect(AudioManager.instance.AddingCoins);
		} else if (currencyType == CurrencyType.Goods) {
			AudioManager.PlayEffect(AudioManager.instance.AddingGoods);
		} else if (currencyType == CurrencyType.Steel) {
			AudioManager.PlayEffect(AudioManager.instance.AddingSteel);
		} else if (currencyType == CurrencyType.Diamonds) {
			AudioManager.PlayEffect(AudioManager.instance.DiamondBagOpen);
		}

		startPosition = position;
		amountEndPosition = startPosition + labelEndOffset;
		
		amountLabel.text = Helpers.FormatNumber(amount);
		
		cardSprite.transform.localPosition = startPosition;
		amountLabel.transform.localPosition = startPosition;
	}
	
    void Update()
    {
		// This is read before time advances, so the first frame uses 0 and the motion trails the
		// timer by one frame.
		float lerp = time / duration;
		
		// Clamping to 0.033 s stops one long frame from skipping most of the motion.
		time += Mathf.Min(Time.deltaTime, .033f);
		
		if(time > duration) {
			if(animComplete != null) {
				animComplete(true);
			}
			Destroy(this.gameObject);
		}
		
		// t eases out the progress; x then eases in (1 - cos) and y eases out (sin), so vertical
		// motion leads and horizontal motion trails. At lerp 0.5, t is about 0.71, the x factor
		// about 0.56 and the y factor about 0.90.
		float t = Mathf.Sin(lerp*Mathf.PI*0.5f);
		
		float x = Mathf.Lerp(startPosition.x, currencyEndPosition.x, 1.0f-Mathf.Cos(t*Mathf.PI*0.5f));
		float y = Mathf.Lerp(startPosition.y, currencyEndPosition.y, Mathf.Sin(t*Mathf.PI*0.5f));

		cardSprite.transform.localPosition = new Vector3(x, y, 0);

		if(crossfade) {
			targetSprite.transform.localPosition = new Vector3(x, y, 0);
			
			// Both alphas use the y factor, so the card and the currency sprite always sum to full
			// opacity.
			cardSprite.alpha = Mathf.Lerp(1, 0, Mathf.Sin(t*Mathf.PI*0.5f));
			targetSprite.alpha = Mathf.Lerp(0, 1, Mathf.Sin(t*Mathf.PI*0.5f));
		}
		
		amountLabel.transform.localPosition = Vector3.Lerp(startPosition, amountEndPosition, lerp);
	}
}
