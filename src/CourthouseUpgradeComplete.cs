/*
 * After a courthouse upgrade, builds cards for what the new level unlocks: the rise in allowed
 * buildings or guards from the dependency data, and extra town areas, each captioned "x" plus the
 * increase. It also shows one highlight, either a battle ability that becomes available at this
 * level or a rendered model of the level's highlight building. UpdateLayout(bool) places the cards
 * in centred rows, and AnimateUnlockedObjects sends the cards toward CardAnimationTarget, then
 * clears them a frame later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CourthouseUpgradeComplete : UpgradeComplete
{
	public GameObject AbilityCardPrefab;
	public GameObject ModelRenderer;

	public int Level;

	/// <summary>
	/// Null until the first AddUnlockedObjects; ClearUnlockedObjects empties it but keeps the list.
	/// </summary>
	private List<CourthouseBuildingIcon> courthouseCards;
	private UITexture buildingTexture;
	private GameObject highlightInstance;

	protected override void OnClose()
	{
		if (buildingTexture != null)
		{
			if (buildingTexture.mainTexture != null)
			{
				// The texture is destroyed separately, because destroying a UITexture component
				// does not destroy the texture it shows.
				Destroy (buildingTexture.mainTexture);
			}

			Destroy (buildingTexture);
			buildingTexture = null;
		}

		base.OnClose ();
	}

	protected override void AnimateUnlockedObjects()
	{
		if(courthouseCards != null)
		{
			for(int i = 0; i < courthouseCards.Count; i++)
			{
				// Only building and guard cards are animated; a town-area card has neither type
				// and is just destroyed with the rest.
				if(courthouseCards[i].buildingType != WestModel.BuildingType.None || courthouseCards[i].guardType != WestModel.CharacterType.None)
				{
					var newObj = ReparentObject(courthouseCards[i].gameObject);
		    
					var anim = newObj.AddComponent<CollectTweenAnim>();
					// Staggered start: card 0 waits 0.1 s and card 3 waits 0.4 s; each finished
					// flight lowers the town view's pending shop notification count.
					anim.Delay = 0.1f + i * 0.1f;
					anim.Target = CardAnimationTarget;
					anim.TweenTarget = CardAnimationTweenTarget;
					anim.TweenTargetEnabled = true;
					anim.TweenSize = CardAnimationTweenSize;
					anim.CompletedDelegate = TownManager.instance.townView.DecreasePendingShopNotificationCount;
				}
			}
		}

		StartCoroutine(DelayedClearObjects());
	}

	IEnumerator DelayedClearObjects()
	{
		// Waits one frame before clearing the cards.
		yield return 0;

		ClearUnlockedObjects ();
	}

	/// <summary>
	/// Destroys every card and the highlight; repeated calls find an empty list and a null
	/// highlight.
	/// </summary>
	protected override void ClearUnlockedObjects()
	{
		if(courthouseCards != null)
		{
			for(int i = 0; i < courthouseCards.Count; i++)
			{
				Destroy (courthouseCards[i].gameObject);
			}

			courthouseCards.Clear ();
		}

		if (highlightInstance != null)
		{
			Destroy (highlightInstance.gameObject);
			highlightInstance = null;
		}
	}

	protected override void AddUnlockedObjects()
	{
		ClearUnlockedObjects ();

		// level is one below the courthouse's current level, and nextLevel is the current one: for
		// a courthouse now at 3, level 2's limits are compared with level 3's.
		int level = GameManager.instance.playerModel.Town.GetBuilding(WestModel.BuildingType.Courthouse).Level - 1;
		// We don't show unlocked buildings when courthouse is level 1.
		if (level < 1)
		{
			return;
		}

		int nextLevel = level + 1;

		courthouseCards = new List<CourthouseBuildingIcon>();
		int cardIndex = 0;

		List<WestModel.BuildingAmountData> currentUnlocks = GameManager.instance.gameEconomyData.BuildingDependencyData.GetLevelData(level).BuildingAmountData;
		List<WestModel.BuildingAmountData> nextUnlocks = GameManager.instance.gameEconomyData.BuildingDependencyData.GetLevelData(nextLevel).BuildingAmountData;

		// Each pair of entries with the same type is compared, the courthouse excluded, and only a
		// rise makes a card: a type allowed 2 at level 2 and 3 at level 3 gives diff 1 and the
		// caption x1.
		for (int i = 0; i < currentUnlocks.Count; i ++)
		{
			WestModel.BuildingAmountData currentUnlock = currentUnlocks[i];
			for (int j = 0; j < nextUnlocks.Count; j ++)
			{
				WestModel.BuildingAmountData nextUnlock = nextUnlocks[j];
				if (nextUnlock.Type == currentUnlock.Type && currentUnlock.Type != WestModel.BuildingType.Courthouse)
				{
					int diff = nextUnlock.Amount - currentUnlock.Amount;

					if (diff > 0)
					{
						// A building type that has a guard gets the guard's card instead of its
						// own.
						if (GameManager.instance.gameEconomyData.GetBuildingData (nextUnlock.Type).Guard != WestModel.CharacterType.None)
						{
							courthouseCards.Add(AddGuardCard(GameManager.instance.gameEconomyData.GetBuildingData (nextUnlock.Type).Guard, "x" + diff, cardIndex));
						}
						else
						{
							courthouseCards.Add (AddCard (nextUnlock.Type, "x" + diff, cardIndex));
						}

						cardIndex++;
					}
				}
			}
		}

        WestModel.BuildingData courthouseData = GameManager.instance.gameEconomyData.GetBuildingData(WestModel.BuildingType.Courthouse);
        int currentTownAreaUnlocked = courthouseData.GetLevelData(level).TownAreasUnlocked;
        WestModel.BuildingLevelData levelData = courthouseData.GetLevelData(level + 1);
        // When the next level has no data, no town-area card is added.
        if (levelData != null)
        {
            int nextTownAreaUnlocked = levelData.TownAreasUnlocked;

            if (nextTownAreaUnlocked > currentTownAreaUnlocked)
            {
                int diff = nextTownAreaUnlocked - currentTownAreaUnlocked;
                courthouseCards.Add(AddTownAreaIcon("x" + diff, cardIndex++));
            }
        }

		// With no cards, both the layout and the highlight are skipped.
		if (courthouseCards.Count == 0)
		{
			return;
		}

		UpdateLayout();

		SetHighlightedItem(level);
	}

	protected override void UpdateLayout(bool portrait)
	{
		if (portrait)
		{
			// Rows needed for the per-row limit: 7 cards with a limit of 4 give (6/4)+1 = 2 rows.
			int rows = Mathf.Max((courthouseCards.Count - 1) / MaxItemsPerRowInPortrait + 1, 1);

			// One card more than a row holds stays in a single row and widens the panel by one
			// step.
			if(courthouseCards.Count == MaxItemsPerRowInPortrait + 1)
			{
				rows = 1;
				SetWidth(1);
			}
			else
			{
				SetWidth(0);
			}

			int remainingItems = courthouseCards.Count;
			for (int i = 0; i < rows; i ++)
			{
				int rowStart = courthouseCards.Count - remainingItems;
				// Cards are split evenly and earlier rows take the extra: 7 cards over 2 rows give
				// (6/2)+1 = 4, then (2/1)+1 = 3.
				int buildingsPerRow = Mathf.Min((remainingItems - 1) / (rows - i) + 1, remainingItems);
				remainingItems -= buildingsPerRow;
				for (int j = 0; j < buildingsPerRow; j ++)
				{
					CourthouseBuildingIcon card = courthouseCards[rowStart + j];
					Vector3 pos = card.gameObject.transform.localPosition;
					// Centres each row on x = 0: 3 cards at spacing 100 sit at -100, 0 and 100.
					pos.x = j * UnlockedItemSpacing - (buildingsPerRow - 1) * UnlockedItemSpacing * 0.5f;
					pos.y = -i * UnlockedItemSpacing;
					card.gameObject.transform.localPosition = pos;
				}
			}

			// The height grows by the number of rows after the first.
			SetHeight(rows - 1);
		}
		else
		{
			int width = courthouseCards.Count;

			for (int i = 0; i < courthouseCards.Count; i ++)
			{
				CourthouseBuildingIcon card = courthouseCards[i];
				Vector3 pos = card.gameObject.transform.localPosition;
				pos.x = i * UnlockedItemSpacing - (width - 1) * UnlockedItemSpacing * 0.5f;
				pos.y = 0;
				card.gameObject.transform.localPosition = pos;
			}

			SetHeight(0);
			// Landscape keeps one centred row and widens by the cards beyond
			// ExpandAfterInLandscape, never below zero.
			SetWidth(System.Math.Max(0, courthouseCards.Count - ExpandAfterInLandscape));
		}
	}

	private void SetHighlightedItem(int level)
	{
		int nextLevel = level + 1;
		WestModel.BuildingType highlightedBuilding = WestModel.BuildingType.None;
		WestModel.BattleAbilityType highlightedAbility = WestModel.BattleAbilityType.None;

		WestModel.GameEconomyData economy = GameManager.instance.gameEconomyData;

		for (int i = 0; i < economy.BattleAbilityData.Count; i++)
		{
			// Picks the first ability whose level-1 courthouse requirement lies above level and at
			// most nextLevel, which means it becomes available exactly at the new level.
			if (nextLevel >= economy.BattleAbilityData[i].GetLevelData(1).CourthouseLevelRequired &&
				level < economy.BattleAbilityData[i].GetLevelData(1).CourthouseLevelRequired)
			{
				highlightedAbility = economy.BattleAbilityData[i].Type;
				break;
			}
		}

		if (highlightedAbility != WestModel.BattleAbilityType.None)
		{
			highlightInstance = Helpers.InstantiateToParent (AbilityCardPrefab, HighlightContainer);
			highlightInstance.GetComponent<FortAbilityCard>().SetBattleAbilityType(highlightedAbility);
			highlightInstance.GetComponent<FortAbilityCard>().SetGraphicOnly();
			HighlightLabel.text = GameManager.instance.GetBattleAbilityHighlightText(highlightedAbility);
			highlightInstance.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
			// An ability highlight replaces the building highlight.
			return;
		}

		// Otherwise the new level's HighlightBuilding, if any, is rendered into a 150x150 texture
		// at the highest level of that building the new courthouse allows.
		WestModel.BuildingLevelData nextLevelData = economy.GetBuildingData(WestModel.BuildingType.Courthouse).GetLevelData (nextLevel);
		highlightedBuilding = nextLevelData.HighlightBuilding;

		if (highlightedBuilding != WestModel.BuildingType.None)
		{
			buildingTexture = NGUITools.AddChild<UITexture> (HighlightContainer);
			buildingTexture.depth = 2;
			buildingTexture.width = 150;
			buildingTexture.height = 150;
			highlightInstance = buildingTexture.gameObject;
			var visualization = TownManager.instance.townView.GetBuildingVisualizationData(highlightedBuilding);
			var highlightedBuildingLevel = GetMaxLevelForBuilding(highlightedBuilding, nextLevel);
			var buildingData = economy.GetBuildingData (highlightedBuilding);
			var prefab = visualization.GetLevelPrefab(buildingData.GetLevelData (highlightedBuildingLevel).GfxLevel, 0);
			
			GameObject rendererCopy = GameObject.Instantiate(ModelRenderer) as GameObject;
			rendererCopy.SetActive(true);
			var modelRenderer = rendererCopy.GetComponent<TextureRenderer>();
			modelRenderer.SetTexture(prefab, buildingTexture, new Vector3(5.0f, 5.0f, 5.0f), new Vector3(0.0f, -62.0f, -80.0f), new Vector3(15.0f, 230.0f, 15.0f));
			
			if (buildingData.Guard != WestModel.CharacterType.None)
			{
				// The caption describes the building's guard when it has one, otherwise the
				// building itself.
				HighlightLabel.text = GameManager.instance.GetShopDescription(buildingData.Guard);
			}
			else
			{
				HighlightLabel.text = GameManager.instance.GetShopDescription(highlightedBuilding);
			}
		}
	}

	private CourthouseBuildingIcon AddCard(WestModel.BuildingType type, string info, int index)
	{
		// Starts offset by index times the spacing; the layout pass sets x and y again. All three
		// card builders pass infoEnabled false.
		var card = Helpers.InstantiateToParent (UnlockedItemPrefab, UnlockedItemContainer);
		Vector3 pos = card.transform.localPosition;
		pos.x += UnlockedItemSpacing * index;
		card.transform.localPosition = pos;
		var buildingCard = card.GetComponent<CourthouseBuildingIcon>();
		buildingCard.SetBuildingType (type, WestModel.CharacterType.None, Helpers.GetImageName(type), info, false);
		return buildingCard;
	}

    private CourthouseBuildingIcon AddTownAreaIcon(string info, int index)
    {
        var card = Helpers.InstantiateToParent(UnlockedItemPrefab, UnlockedItemContainer);
        Vector3 pos = card.transform.localPosition;
        pos.x += UnlockedItemSpacing * index;
        card.transform.localPosition = pos;
        var buildingCard = card.GetComponent<CourthouseBuildingIcon>();
        buildingCard.SetBuildingType(WestModel.BuildingType.None, WestModel.CharacterType.None, "ui_icon_unlock_town_area", info, false);
        // Town-area cards have neither a building nor a guard type; this flag routes their info
        // click to the town-area panel.
        buildingCard.isTownAreaUnlock = true;
        return buildingCard;
    }

	private CourthouseBuildingIcon AddGuardCard(WestModel.CharacterType type, string info, int index)
	{
		var card = Helpers.InstantiateToParent (UnlockedItemPrefab, UnlockedItemContainer);
		Vector3 pos = card.transform.localPosition;
		pos.x += UnlockedItemSpacing * index;
		card.transform.localPosition = pos;
		var buildingCard = card.GetComponent<CourthouseBuildingIcon>();
		buildingCard.SetBuildingType (WestModel.BuildingType.None, type, Helpers.GetGuardSmallImageName(type), info, false);
		return buildingCard;
	}

	private int GetMaxLevelForBuilding(WestModel.BuildingType type, int courthouseLevel)
	{
		WestModel.GameEconomyData economy = GameManager.instance.gameEconomyData;
		var building = economy.GetBuildingData (type);
		
		// Returns the level just before the first one that needs a higher courthouse: requirements
		// 1, 2, 4 with courthouse 3 give 2, and a first level that already needs more gives 0.
		for (int i = 1; i <= building.MaxLevel; i ++)
		{
			WestModel.BuildingLevelData levelData = building.GetLevelData(i);
			
			if (levelData.CourthouseLevelRequired > courthouseLevel)
			{
				return i - 1;
			}
		}
		
		// Reached when every level up to MaxLevel is allowed.
		return 1;
	}
}
