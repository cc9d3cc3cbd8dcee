/*
 * Shows one booster offer in the shop. SetType stores the booster type and fills the name,
 * description and price. It picks the sprite from the BoosterImages list and greys the card out,
 * hiding the buy button, when the player already holds the booster, a recruit draw is in progress,
 * or a silver pack is not currently available. DrawInProgress is static and is also called from
 * ShopCardDiamond.
 */
using System.Collections.Generic;
using UnityEngine;
using WestModel;

/// <summary>
/// Pairs a booster type with its sprite name; as a serializable class, it can be listed on
/// ShopCardBooster and edited in the Unity inspector.
/// </summary>
[System.Serializable]
public class BoosterImage
{
	public BoosterType Id;
	public string SpriteName;
}

public class ShopCardBooster : MonoBehaviour
{
	public UILabel TopicName;
	public UILabel Description;
	public UILabel AmountCost;
	public UISprite BoosterSprite;
	public UISprite BoosterSpriteBG;
	public UISprite SilverPackSprite;
	public GameObject SilverPackContainer;
	public GameObject BuyButton;

	public GUIEventTarget infoButton;

	public List<BoosterImage> BoosterImages;

	public BoosterType Id
	{
		get;
		protected set;
	}

	public void SetType(BoosterType id)
	{
		GameManager manager = GameManager.instance;
		GameEconomyData gameRules = GameManager.instance.gameEconomyData;

		// Id must be set before GetSpriteName, which matches entries against it, and before
		// OnInfoClick can use it.
		Id = id;

		TopicName.text = manager.GetBoosterName(id);
		Description.text = manager.GetBoosterDescription(id);

		this.AmountCost.text = Helpers.FormatNumber(gameRules.GetBoosterData(id).Price);

		this.BoosterSprite.spriteName = GetSpriteName();

		infoButton.SetEventHandler(OnInfoClick);

		// Silver packs show the container in place of the single booster sprite.
		if (id == BoosterType.SilverPack)
		{
			BoosterSprite.gameObject.SetActive(false);
			SilverPackContainer.SetActive(true);
		}

		TownHUD hud = TownManager.instance.townView.hud;
		// Any one of these conditions makes the card unavailable; the buy button is hidden only in
		// this branch.
		if (manager.playerModel.HasBooster(id) || DrawInProgress() || (id == BoosterType.SilverPack && !manager.playerModel.IsSilverPackAvailable()))
		{
			this.BoosterSprite.atlas = hud.ShopBlackAndWhiteAtlas;
			this.BoosterSpriteBG.atlas = hud.CompressedBlackAndWhiteAtlas;
			this.SilverPackSprite.atlas = hud.CompressedBlackAndWhiteAtlas;
			BuyButton.SetActive(false);
		}
		else
		{
			this.BoosterSprite.atlas = hud.ShopNormalAtlas;
			this.BoosterSpriteBG.atlas = hud.CompressedNormalAtlas;
			this.SilverPackSprite.atlas = hud.CompressedNormalAtlas;
		}


	}

	/// <summary>
	/// Returns false early when the instant deck is not Premium1, exactly one draw is counted and
	/// the recruit deck is not open. Otherwise it compares the hands for the active deck (the
	/// instant deck if set, otherwise the current deck) with CurrentDrawCount. For example, with 2
	/// hands and a draw count of 2 it returns true.
	/// </summary>
	public static bool DrawInProgress()
	{
		// If the player has opened a deck which has not been completed, then the other boosters should not be buyable
		RecruitModel recruitModel	= GameManager.instance.playerModel.Recruit;
		RecruitChoose hudRecruitChoose =	TownManager.instance.townView.hud.recruitChoose;

		// There are only secondary draws for cards added to the inventory during the draw so a draw will always be active if one card is displayed in the recruit choose
		if (recruitModel.CurrentInstantDeckType != DeckName.Premium1
			&& recruitModel.CurrentDrawCount == 1 
			&& !hudRecruitChoose.DeckOpened)
		{
			return false;
		}


		return (hudRecruitChoose
				.GetDrawHands((recruitModel.CurrentInstantDeckType == DeckName.None
				? recruitModel.CurrentDeckType : recruitModel.CurrentInstantDeckType))
				>= recruitModel.CurrentDrawCount);
	}

	public void OnInfoClick(GUIEventTarget eventTarget, string eventType)
	{
		TownManager.instance.townView.hud.recruitChoose.BoosterAdsUI.Open(Id);
	}

	/// <summary>
	/// Linear search in list order; the first matching entry wins, and an empty name is returned
	/// when there is no match.
	/// </summary>
	private string GetSpriteName()
	{
		for (int i = 0; i < this.BoosterImages.Count; i++)
		{
			if (this.BoosterImages[i].Id == this.Id)
			{
				return this.BoosterImages[i].SpriteName;
			}
		}

		return string.Empty;
	}
}
