/*
 * Menu for repositioning the town. On open it sorts the game manager's reposition buildings by
 * type, then level. It creates one item per distinct type and level pair, laid out horizontally by
 * itemWidth. Clicking an item selects the matching building view and uses up one of its count.
 * Save requires every building to have a new position and the town to be placed correctly, then
 * runs a RepositionTownCommand. Cancel calls CancelRepositionTown, and closing destroys the items.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WestModel;

public class RepositionMenu : PopupController
{
	public Clickable clickableCancel;

	public Clickable clickableSave;

	public UIScrollView itemContainer;

	public GameObject prefab;

	public int itemWidth;

	private List<RepositionItem> items;

	protected override void Start()
	{
		base.Start();
		this.SetEventHandler(this.clickableCancel, new GUIEventHandler(this.OnCloseClick));
		this.SetEventHandler(this.clickableSave, new GUIEventHandler(this.OnSaveClick));
		// Start leaves the menu closed, so items exist only after it is opened through the popup
		// controller.
		this.Close(true, null, true);
	}

	protected override void OnOpen()
	{
		base.gameObject.SetActive(true);
		this.CreateItems();
	}

	public void ClearItems()
	{
		// The list is null before the first open. Destroyed entries are skipped, and the list is
		// emptied so the next open starts fresh.
		if (this.items != null)
		{
			for (int i = 0; i < this.items.Count; i++)
			{
				if (this.items[i] != null)
				{
					UnityEngine.Object.Destroy(this.items[i].gameObject);
				}
			}
			this.items.Clear();
		}
	}

	protected override void OnClose()
	{
		this.ClearItems();
	}

	public void OnCloseClick(GUIEventTarget eventTarget, string eventType)
	{
		GameManager.instance.CancelRepositionTown();
		this.Close(true, null, true);
	}

	public bool HasPlacedAll()
	{
		// Returns false at the first building with no new position. An empty list counts as all
		// placed.
		for (int i = 0; i < GameManager.instance.RepositionBuildings.Count; i++)
		{
			if (GameManager.instance.RepositionBuildings[i].NewPosition == null)
			{
				return false;
			}
		}
		return true;
	}

	public void OnSaveClick(GUIEventTarget eventTarget, string eventType)
	{
		if (this.HasPlacedAll())
		{
			// Each failed check shows its own localized notification for 4 seconds and leaves the
			// menu open.
			if (GameManager.instance.playerModel.Town.HasBuildingsPlacedCorrectly())
			{
				List<int> buildingIds = new List<int>();
				List<GridPosition> newPositions = new List<GridPosition>();
				// Ids and positions are added in the same order, so index i in both lists refers
				// to the same building.
				for (int i = 0; i < GameManager.instance.RepositionBuildings.Count; i++)
				{
					RepoBuilding repoBuilding = GameManager.instance.RepositionBuildings[i];
					buildingIds.Add(repoBuilding.ModelId);
					newPositions.Add(repoBuilding.NewPosition);
				}
				RepositionTownCommand drillModelCommand = new RepositionTownCommand(GameManager.instance.playerModel.Town)
				{
					BuildingIds = buildingIds,
					NewPositions = newPositions
				};
				DrillModelCommandRespond drillModelCommandRespond = GameManager.instance.modelManager.ExecuteCommand(drillModelCommand) as DrillModelCommandRespond;
				DrillModelResult modelResult = drillModelCommandRespond.GetModelResult();
				// Only an OK result refreshes the player model, finishes repositioning and closes
				// the menu. Any other result keeps the menu open with a failure notice.
				if (modelResult == DrillModelResult.OK)
				{
					GameManager.instance.playerModel.ForceUpdate();
					GameManager.instance.FinishRepositionTown();
					this.Close(true, null, true);
				}
				else
				{
					TownManager.instance.townView.hud.SetNotification("LOC_REPOSITION_FAILED", 4f);
				}
			}
			else
			{
				TownManager.instance.townView.hud.SetNotification("LOC_REPOSITION_CORRECTLY_FIRST", 4f);
			}
		}
		else
		{
			TownManager.instance.townView.hud.SetNotification("LOC_REPOSITION_PLACE_ALL", 4f);
		}
	}

	private void CreateItems()
	{
		this.itemContainer.ResetPosition();
		// Sorting puts equal type and level next to each other. The loop below relies on this,
		// because it compares each building only with the previous one to create one item per
		// group.
		GameManager.instance.RepositionBuildings.Sort((RepoBuilding a, RepoBuilding b) => {
			int comparison = a.Type.CompareTo(b.Type);
			if (comparison == 0)
			{
				return a.Level.CompareTo(b.Level);
			}
			return comparison;
		});
		// The starting values are type None and level 0. The first building creates an item unless
		// it is itself None at level 0.
		int buildingLevel = 0;
		BuildingType buildingType = BuildingType.None;
		int itemIndex = 0;
		this.items = new List<RepositionItem>();
		for (int i = 0; i < GameManager.instance.RepositionBuildings.Count; i++)
		{
			RepoBuilding repoBuilding = GameManager.instance.RepositionBuildings[i];
			if (repoBuilding.Type != buildingType || repoBuilding.Level != buildingLevel)
			{
				buildingType = repoBuilding.Type;
				buildingLevel = repoBuilding.Level;
				GameObject itemObject = Helpers.InstantiateToParent(this.prefab, this.itemContainer.gameObject);
				Vector3 position = itemObject.transform.localPosition;
				// Example: with itemWidth 120, the third item (index 2) is shifted 240 to the
				// right of the prefab's position.
				position.x += this.itemWidth * itemIndex;
				itemObject.transform.localPosition = position;
				RepositionItem item = itemObject.GetComponent<RepositionItem>();
				this.items.Add(item);
				string spriteName = string.Empty;
				// Guard buildings use the small image of their guard character, and all other
				// types use the building image.
				if (repoBuilding.Type == BuildingType.DeputyBuilding)
				{
					spriteName = Helpers.GetGuardSmallImageName(CharacterType.Deputy);
				}
				else if (repoBuilding.Type == BuildingType.DynamiteLadyBuilding)
				{
					spriteName = Helpers.GetGuardSmallImageName(CharacterType.DynamiteLady);
				}
				else if (repoBuilding.Type == BuildingType.PinkertonAgentBuilding)
				{
					spriteName = Helpers.GetGuardSmallImageName(CharacterType.PinkertonAgent);
				}
				else if (repoBuilding.Type == BuildingType.SheriffBuilding)
				{
					spriteName = Helpers.GetGuardSmallImageName(CharacterType.Sheriff);
				}
				else
				{
					spriteName = Helpers.GetImageName(buildingType);
				}
				// The guard type is passed as None even for guard buildings. The count comes from
				// the game manager for this type and level.
				item.SetBuildingType(buildingType, CharacterType.None, spriteName, buildingLevel, GameManager.instance.GetRepositionBuildingAmount(buildingType, buildingLevel));
				item.ClickablePlace.SetEventHandler(new GUIEventHandler(this.OnItemClick), null);
				itemIndex++;
			}
		}
		// The scroll view is reset now and again after the end of the frame in WaitReset.
		this.itemContainer.ResetPosition();
		base.StartCoroutine(this.WaitReset());
	}

	public void UpdateItems()
	{
		if (this.items != null)
		{
			for (int i = 0; i < this.items.Count; i++)
			{
				Vector3 position = this.items[i].transform.localPosition;
				// Items are repacked from x = 0 in itemWidth steps, so a removed item leaves no
				// gap. Note that this sets an absolute x, while CreateItems adds the offset to the
				// prefab's x.
				position.x = this.itemWidth * i;
				this.items[i].transform.localPosition = position;
			}
		}
	}

	public IEnumerator WaitReset()
	{
		yield return new WaitForEndOfFrame();
		this.itemContainer.ResetPosition();
		Vector3 position = this.itemContainer.gameObject.transform.localPosition;
		// Example: on a 1080-pixel-high screen, the container's y becomes -(540 - 40) = -500.
		position.y = -(Screen.height / 2f - 40f);
		this.itemContainer.gameObject.transform.localPosition = position;
		yield break;
	}

	public void OnItemClick(GUIEventTarget eventTarget, string eventType)
	{
		Debug.Log("Item click");
		// If the clicked object has no RepositionItem, nothing happens.
		RepositionItem clickedItem = eventTarget.gameObject.GetComponent<RepositionItem>();
		if (clickedItem != null)
		{
			BuildingView repositionBuilding = GameManager.instance.GetRepositionBuilding(clickedItem.buildingType, clickedItem.buildingLevel);
			TownManager.instance.townView.SelectBuilding(repositionBuilding);
			// For the last copy, the first item with the same type and level is removed from the
			// list, the clicked object is destroyed and the rest are repacked. Otherwise the count
			// drops by one.
			if (clickedItem.buildingAmount == 1)
			{
				RepositionItem item = null;
				for (int i = 0; i < this.items.Count; i++)
				{
					if (this.items[i].buildingLevel == clickedItem.buildingLevel && this.items[i].buildingType == clickedItem.buildingType)
					{
						item = this.items[i];
						break;
					}
				}
				this.items.Remove(item);
				UnityEngine.Object.Destroy(clickedItem.gameObject);
				this.UpdateItems();
			}
			else
			{
				clickedItem.UpdateAmount(clickedItem.buildingAmount - 1);
			}
		}
	}
}
