/*
 * Saloon version of the upgrade-complete screen. AddUnlockedObjects collects the cards that unlock
 * at the saloon's current level and creates a small card for each. It lays them out and shows one
 * large highlight card. AnimateUnlockedObjects sends each card toward the card target with
 * staggered tweens, then clears the cards a frame later. UpdateLayout arranges the cards in
 * centered rows in portrait and a single centered row in landscape.
 */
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

	protected override void AnimateUnlockedObjects()
	{
		if (this.saloonCards != null)
		{
			for (int i = 0; i < this.saloonCards.Count; i++)
			{
				// The tween goes on the object returned by ReparentObject. Delays grow by 0.1 s
				// per card: 0.1, 0.2, 0.3 and so on.
				GameObject cardObject = ReparentObject(this.saloonCards[i].gameObject);
				CollectTweenAnim collectTweenAnim = cardObject.AddComponent<CollectTweenAnim>();
				collectTweenAnim.Delay = 0.1f + i * 0.1f;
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
		// Clearing waits one frame after the tweens are set up.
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
		// Earlier cards and the highlight are removed first, so repeated calls do not stack.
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
			// The highlight is matched by card Name against the level's HighlightCard. If several
			// cards match, the last one wins.
			if (unlockedCards[i].Name == levelData.HighlightCard)
			{
				cardData = unlockedCards[i];
			}
		}
		// When no card unlocks at this level, neither layout nor highlight happens.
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
		GameObject cardObject = Helpers.InstantiateToParent(this.UnlockedItemPrefab, this.UnlockedItemContainer);
		SaloonCardSmall card = cardObject.GetComponent<SaloonCardSmall>();
		// Passing false leaves the info click off on these small cards.
		card.SetType(cardID, Helpers.GetMediumSpriteName(cardID), false);
		return card;
	}

	protected override void UpdateLayout(bool portrait)
	{
		if (portrait)
		{
			// Rows equal the ceiling of count divided by MaxItemsPerRowInPortrait, and at least
			// one. Exactly one more than the maximum stays a single wider row. Example with a
			// maximum of 4: 5 cards give one row and SetWidth(1), and 9 cards give 3 rows.
			int rows = Math.Max((this.saloonCards.Count - 1) / this.MaxItemsPerRowInPortrait + 1, 1);
			if (this.saloonCards.Count == this.MaxItemsPerRowInPortrait + 1)
			{
				rows = 1;
				this.SetWidth(1);
			}
			else
			{
				this.SetWidth(0);
			}
			int cardsLeft = this.saloonCards.Count;
			for (int i = 0; i < rows; i++)
			{
				int rowStart = this.saloonCards.Count - cardsLeft;
				// Each row takes the ceiling of cardsLeft divided by the remaining rows, so
				// earlier rows take any extra. Example: 9 cards in 3 rows give 3, 3, 3, and 7
				// cards in 2 rows give 4, 3.
				int rowCards = Math.Min((cardsLeft - 1) / (rows - i) + 1, cardsLeft);
				cardsLeft -= rowCards;
				for (int j = 0; j < rowCards; j++)
				{
					SaloonCardSmall saloonCardSmall = this.saloonCards[rowStart + j];
					Vector3 position = saloonCardSmall.gameObject.transform.localPosition;
					// Each row is centered on x = 0. For example, spacing 100 with 3 cards gives
					// -100, 0, 100.
					position.x = j * this.UnlockedItemSpacing - (rowCards - 1) * this.UnlockedItemSpacing * 0.5f;
					position.y = (float)(-(float)i) * this.UnlockedItemVerticalSpacing;
					saloonCardSmall.gameObject.transform.localPosition = position;
				}
			}
			this.SetHeight(rows - 1, this.UnlockedItemVerticalSpacing);
		}
		else
		{
			int count = this.saloonCards.Count;
			for (int k = 0; k < this.saloonCards.Count; k++)
			{
				SaloonCardSmall saloonCardSmall2 = this.saloonCards[k];
				Vector3 position = saloonCardSmall2.gameObject.transform.localPosition;
				position.x = k * this.UnlockedItemSpacing - (count - 1) * this.UnlockedItemSpacing * 0.5f;
				position.y = 0f;
				saloonCardSmall2.gameObject.transform.localPosition = position;
			}
			this.SetHeight(0, 0f);
			// In landscape, the width grows one step per card beyond ExpandAfterInLandscape, and
			// is zero otherwise.
			this.SetWidth(Math.Max(0, this.saloonCards.Count - this.ExpandAfterInLandscape));
		}
	}

	private List<CardData> GetUnlockedCards(int level)
	{
		int courthouseLevel = 0;
		BuildingModel building = GameManager.instance.playerModel.Town.GetBuilding(BuildingType.Courthouse);
		if (building != null)
		{
			courthouseLevel = building.Level;
		}
		GameEconomyData gameEconomyData = GameManager.instance.gameEconomyData;
		List<CardData> unlockedCards = new List<CardData>();
		for (int i = 0; i < gameEconomyData.CardData.Count; i++)
		{
			CardData cardData = gameEconomyData.CardData[i];
			// Wrangler and Bigfoot cards count only once the courthouse reaches
			// WranglerCourthouseShowLevel. Having no courthouse counts as level 0.
			if ((cardData.CharacterType != CharacterType.Wrangler && cardData.CharacterType != CharacterType.Bigfoot) || courthouseLevel >= BuildingInfo.WranglerCourthouseShowLevel)
			{
				if (cardData.SaloonLevelUnlock == level)
				{
					unlockedCards.Add(cardData);
				}
			}
		}
		return unlockedCards;
	}

	private void SetHighlightedItem(CardData cardData)
	{
		// The large card shows its front face at half scale with effects disabled and info hidden.
		// The label gets the card's localized description.
		GameObject highlightObject = Helpers.InstantiateToParent(this.HighlightItemPrefab, this.HighlightContainer);
		RecruitCard highlightCard = highlightObject.GetComponent<RecruitCard>();
		highlightCard.SetType(cardData.Id, 1);
		highlightCard.SetDepth(3);
		highlightCard.DisableFX();
		highlightCard.SetBackface(false);
		highlightCard.characterSprite.gameObject.SetActive(true);
		highlightCard.FrontFaceRoot.SetActive(true);
		highlightCard.infoHolder.SetActive(false);
		highlightCard.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		this.highlightInstance = highlightCard.gameObject;
		this.HighlightLabel.text = Helpers.GetLocalizedCardDescription(cardData);
	}
}
