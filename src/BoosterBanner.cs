/*
 * Drives a booster banner that shows either a single booster offer or a bundle, which is one of
 * three booster types or a single card. Each setter hides the bundle containers, shows only the
 * parts its case needs and records isBundle. OnClickShow reads isBundle to open the diamond shop
 * on tab 0 for bundles or tab 1 otherwise. SetCardBundleContent also stores an end time, which
 * Update counts down into TimeLeft each frame until it passes.
 */
using System;
using UnityEngine;
using WestModel;
using SpriteInfo;

public class BoosterBanner : MonoBehaviour
{
	public Clickable Show;
	public Clickable Close;

	public UISprite BannerIcon;
	public string DrawExtraName;
	public string ExtraCardName;
	public GameObject SilverPack;

	public GameObject ExtraDrawBundleContainer;
	public GameObject ExtraCardBundleContainer;
	public GameObject SilverPackBundleContainer;
	public GameObject CardBundleContainer;
	public GameObject CardHolder;
	public GameObject CardPrefab;

	public UILabel Title;
	public UILabel SubTitle;
	public UILabel TimeLeft;

	private bool isBundle = false;

	/// <summary>
	/// Zero means no countdown is running; Update sets it back to zero once the time has passed.
	/// </summary>
	private long endTime = 0;


	public void Start()
	{
		Show.SetEventHandler(OnClickShow);
	}

	protected void OnClickShow(GUIEventTarget target, string eventType)
	{
		var hud = TownManager.instance.townView.hud;
		hud.diamondShop.CurrentTab = isBundle ? 0 : 1;
		hud.diamondShop.Open(true);
	}

	public void Update()
	{
		if(endTime != 0 && TimeLeft != null)
		{
			// Both values are treated as milliseconds, because the difference goes to
			// TimeSpan.FromMilliseconds; a diff of 90000 gives a span of 90 seconds.
			var diff = endTime - GameManager.instance.UtcTimeStamp;
			if(diff > 0)
			{
				TimeLeft.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(diff));
			}
			else
			{
				TimeLeft.text = string.Empty;
				// Clearing endTime stops later frames from rewriting the label, so it stays empty.
				endTime = 0;
			}
		}
	}

	/// <summary>
	/// Each call adds another card under CardHolder, and cards from earlier calls are not removed.
	/// </summary>
	public void SetCardBundleContent(CardName name, int rank, long endTime)
	{
		this.isBundle = true;
		this.endTime = endTime;

		ExtraDrawBundleContainer.SetActive(false);
		ExtraCardBundleContainer.SetActive(false);
		SilverPackBundleContainer.SetActive(false);

		BannerIcon.enabled = false;
		SilverPack.SetActive(false);

		CardBundleContainer.SetActive(true);

		// Add card to container
		GameObject newCard = Helpers.InstantiateToParent(CardPrefab, CardHolder);
		newCard.layer = LayerMask.NameToLayer("GUI3D");
		// The helper only changes descendants, so the root is set on the line before it; together
		// they put the whole card on GUI3D.
		SetLayerInChildren(newCard.transform, LayerMask.NameToLayer("GUI3D"));
		RecruitCard cardComponent = newCard.GetComponent<RecruitCard>();
		// The card id comes from name and rank, and the card is shown face up and not as a
		// mystery.
		cardComponent.SetType(CardData.GetId(name, rank), true);
		cardComponent.SetBackface(false);
		cardComponent.SetMystery(false);
		cardComponent.SetDepth(60);
	}

	/// <summary>
	/// Recurses depth first through every descendant but leaves the transform passed in unchanged.
	/// </summary>
	private void SetLayerInChildren(Transform transform, int layer)
	{
		for(int i = 0; i < transform.childCount; i++)
		{
			var t = transform.GetChild(i);
			var g = t.gameObject;
			g.layer = layer;
			SetLayerInChildren(g.transform, layer);
		}
	}

	/// <summary>
	/// This leaves endTime as it was, so a countdown started by an earlier card bundle keeps
	/// running; any other type leaves every container hidden.
	/// </summary>
	public void SetBoosterBundleContent(BoosterType type)
	{
		this.isBundle = true;

		ExtraDrawBundleContainer.SetActive(false);
		ExtraCardBundleContainer.SetActive(false);
		SilverPackBundleContainer.SetActive(false);
		CardBundleContainer.SetActive(false);

		BannerIcon.enabled = false;
		SilverPack.SetActive(false);

		if(type == BoosterType.ExtraDraw) 
		{
			ExtraDrawBundleContainer.SetActive(true);
		}
		else if(type == BoosterType.ExtraCard) 
		{
			ExtraCardBundleContainer.SetActive(true);
		}
		else if(type == BoosterType.SilverPack) 
		{
			SilverPackBundleContainer.SetActive(true);
		}
	}

	public void SetContent(BoosterType type)
	{

		this.isBundle = false;

		ExtraDrawBundleContainer.SetActive(false);
		ExtraCardBundleContainer.SetActive(false);
		SilverPackBundleContainer.SetActive(false);
		CardBundleContainer.SetActive(false);

		if(type == BoosterType.ExtraDraw) {
			BannerIcon.enabled = true;
			SilverPack.SetActive(false);

			BannerIcon.spriteName = DrawExtraName;
			Title.text = LocalizationManager.GetText("LOC_BOOSTER_BANNER_SUBTITLE_EXTRADRAW");
			SubTitle.text = LocalizationManager.GetText("LOC_BOOSTER_NAME_EXTRADRAW");
		}
		else if(type == BoosterType.ExtraCard) {
			BannerIcon.enabled = true;
			SilverPack.SetActive(false);

			BannerIcon.spriteName = ExtraCardName;
			Title.text = LocalizationManager.GetText("LOC_BOOSTER_BANNER_SUBTITLE_EXTRACARD");
			SubTitle.text = LocalizationManager.GetText("LOC_BOOSTER_NAME_EXTRACARD");
		}
		else if(type == BoosterType.SilverPack) {
			// The silver pack uses its own object instead of the sprite icon, so BannerIcon is
			// turned off.
			BannerIcon.enabled = false;
			SilverPack.SetActive(true);

			Title.text = LocalizationManager.GetText("LOC_BOOSTER_BANNER_SUBTITLE_SILVERPACK");
			SubTitle.text = LocalizationManager.GetText("LOC_BOOSTER_NAME_SILVERPACK");
		}
	}
}
