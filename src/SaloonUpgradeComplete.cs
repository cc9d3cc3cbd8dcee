using Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WestModel;

public class SaloonUpgradeComplete : UpgradeComplete
{
	public GameObject HighlightItemPrefab;

	public float UnlockedItemVerticalSpacing;

	public int Level;

	private List<SaloonCardSmall> saloonCards;

	private GameObject highlightInstance;

	public SaloonUpgradeComplete()
	{
	}

	/// <summary>
	/// Cards fly to the animation target staggered 0.1 s apart; the cards found are cleared one
	/// frame later.
	/// </summary>
	protected override void AnimateUnlockedObjects()
	{
		if (this.saloonCards != null)
		{
			for (int i = 0; i < this.saloonCards.Count; i++)
			{
				GameObject gameObject = ReparentObject(this.saloonCards[i].gameObject);
				CollectTweenAnim collectTweenAnim = gameObject.AddComponent<CollectTweenAnim>();
				collectTweenAnim.Delay = 0.1f + (float)i * 0.1f;
				collectTweenAnim.Target = this.CardAnimationTarget;
				collectTweenAnim.TweenTarget = this.CardAnimationTweenTarget;
				collectTweenAnim.TweenTargetEnabled = true;
				collectTweenAnim.TweenSize = this.CardAnimationTweenSize;
			}
		}
		base.StartCoroutine(this.DelayedClearObjects());
	}

	private IEnumerator DelayedClearObjects()
	{
		yield return 0;
		this.ClearUnlockedObjects();
		yield break;
	}

	protected override void ClearUnlockedObjects()
	{
		if (this.saloonCards != null)
		{
			for (int i = 0; i < this.saloonCards.Count; i++)
			{
				UnityEngine.Object.Destroy(this.saloonCards[i].gameObject);
			}
			this.saloonCards.Clear();
		}
		if (this.highlightInstance != null)
		{
			UnityEngine.Object.Destroy(this.highlightInstance.gameObject);
			this.highlightInstance = null;
		}
	}

	protected override void AddUnlockedObjects()
	{
		// Old cards and highlight are removed first, so calling this twice does not stack objects.
		this.ClearUnlockedObjects();
		int level = GameManager.instance.playerModel.Town.GetBuilding(BuildingType.Saloon).Level;
		this.saloonCards = new List<SaloonCardSmall>();
		GameEconomyData gameEconomyData = GameManager.instance.gameEconomyData;
		BuildingLevelData levelData = gameEconomyData.GetBuildingData(BuildingType.Saloon).GetLevelData(level);
		List<CardData> unlockedCards = this.GetUnlockedCards(level);
		CardData cardData = null;
		for (int i = 0; i < unlockedCards.Count; i++)
		{
			string cardID = unlockedCards[i].Id;
			this.saloonCards.Add(this.AddCard(cardID));
			// The card whose name matches the level's highlight card is featured; without a match
			// the first unlocked card is used.
			if (unlockedCards[i].Name == levelData.HighlightCard)
			{
				cardData = unlockedCards[i];
			}
		}
		// With no unlocked cards there is no layout and no highlight.
		if (this.saloonCards.Count == 0)
		{
			return;
		}
		this.UpdateLayout();
		if (cardData == null)
		{
			cardData = unlockedCards[0];
		}
		this.SetHighlightedItem(cardData);
	}

	private SaloonCardSmall AddCard(string cardID)
	{
		GameObject gameObject = Helpers.InstantiateToParent(this.UnlockedItemPrefab, this.UnlockedItemContainer);
		SaloonCardSmall component = gameObject.GetComponent<SaloonCardSmall>();
		component.SetType(cardID, Helpers.GetMediumSpriteName(cardID), false);
		return component;
	}

	protected override void UpdateLayout(bool portrait)
	{
		if (portrait)
		{
			// Rows needed for the portrait limit, at least one; with a limit of 4, 9 cards give 3
			// rows.
			int num = Math.Max((this.saloonCards.Count - 1) / this.MaxItemsPerRowInPortrait + 1, 1);
			// Exactly one card over the limit stays on one widened row instead of wrapping.
			if (this.saloonCards.Count == this.MaxItemsPerRowInPortrait + 1)
			{
				num = 1;
				this.SetWidth(1);
			}
			else
			{
				this.SetWidth(0);
			}
			int num2 = this.saloonCards.Count;
			for (int i = 0; i < num; i++)
			{
				int num3 = this.saloonCards.Count - num2;
				// Cards left are split across rows left, front rows taking the remainder: 9 cards
				// in 3 rows give 3, 3, 3 and 7 give 3, 2, 2.
				int num4 = Math.Min((num2 - 1) / (num - i) + 1, num2);
				num2 -= num4;
				for (int j = 0; j < num4; j++)
				{
					SaloonCardSmall saloonCardSmall = this.saloonCards[num3 + j];
					Vector3 vector = saloonCardSmall.gameObject.transform.localPosition;
					// Centers each row around x = 0; three cards at spacing 100 sit at -100, 0 and
					// 100.
					vector.x = (float)j * this.UnlockedItemSpacing - (float)(num4 - 1) * this.UnlockedItemSpacing * 0.5f;
					vector.y = (float)(-(float)i) * this.UnlockedItemVerticalSpacing;
					saloonCardSmall.gameObject.transform.localPosition = vector;
				}
			}
			this.SetHeight(num - 1, this.UnlockedItemVerticalSpacing);
		}
		else
		{
			int count = this.saloonCards.Count;
			for (int k = 0; k < this.saloonCards.Count; k++)
			{
				SaloonCardSmall saloonCardSmall2 = this.saloonCards[k];
				Vector3 vector2 = saloonCardSmall2.gameObject.transform.localPosition;
				vector2.x = (float)k * this.UnlockedItemSpacing - (float)(count - 1) * this.UnlockedItemSpacing * 0.5f;
				vector2.y = 0f;
				saloonCardSmall2.gameObject.transform.localPosition = vector2;
			}
			this.SetHeight(0, 0f);
			// Landscape keeps one row and widens one step per card beyond ExpandAfterInLandscape.
			this.SetWidth(Math.Max(0, this.saloonCards.Count - this.ExpandAfterInLandscape));
		}
	}

	private List<CardData> GetUnlockedCards(int level)
	{
		int level2 = 0;
		BuildingModel building = GameManager.instance.playerModel.Town.GetBuilding(BuildingType.Courthouse);
		if (building != null)
		{
			level2 = building.Level;
		}
		GameEconomyData gameEconomyData = GameManager.instance.gameEconomyData;
		List<CardData> list = new List<CardData>();
		for (int i = 0; i < gameEconomyData.CardData.Count; i++)
		{
			CardData cardData = gameEconomyData.CardData[i];
			// Wrangler and Bigfoot cards count only once the courthouse reaches the show level;
			// with no courthouse its level counts as 0.
			if ((cardData.CharacterType != CharacterType.Wrangler && cardData.CharacterType != CharacterType.Bigfoot) || level2 >= BuildingInfo.WranglerCourthouseShowLevel)
			{
				if (cardData.SaloonLevelUnlock == level)
				{
					list.Add(cardData);
				}
			}
		}
		return list;
	}

	private void SetHighlightedItem(CardData cardData)
	{
		GameObject gameObject = Helpers.InstantiateToParent(this.HighlightItemPrefab, this.HighlightContainer);
		RecruitCard component = gameObject.GetComponent<RecruitCard>();
		component.SetType(cardData.Id, 1);
		component.SetDepth(3);
		component.DisableFX();
		component.SetBackface(false);
		component.characterSprite.gameObject.SetActive(true);
		component.FrontFaceRoot.SetActive(true);
		component.infoHolder.SetActive(false);
		// Highlighted card is shown at half scale with its front face and no info panel.
		component.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		this.highlightInstance = component.gameObject;
		this.HighlightLabel.text = Helpers.GetLocalizedCardDescription(cardData);
	}
}
