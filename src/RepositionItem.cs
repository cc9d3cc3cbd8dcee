/*
 * One entry in the reposition bar. SetBuildingType stores the building type, guard type, level and
 * remaining count. It loads the sprite through the town HUD's atlas lookup and fills the level
 * label and the "x"-prefixed amount label. UpdateAmount later changes only the count.
 */
using UnityEngine;

public class RepositionItem : MonoBehaviour
{
	public UILabel Level;

	public UILabel Amount;

	public UISprite BuildingSprite;

	public GUIEventTarget ClickablePlace;

	public RepositionItem()
	{
	}

	public WestModel.BuildingType buildingType
	{
		get;
		protected set;
	}

	public WestModel.CharacterType guardType
	{
		get;
		protected set;
	}

	public int buildingLevel
	{
		get;
		protected set;
	}

	public int buildingAmount
	{
		get;
		protected set;
	}

	public void SetBuildingType(WestModel.BuildingType buildingType, WestModel.CharacterType guardType, string spriteName, int level, int amount)
	{
		this.buildingLevel = level;
		this.buildingAmount = amount;
		this.buildingType = buildingType;
		this.guardType = guardType;
		TownHUD hud = TownManager.instance.townView.hud;
		// The atlas is resolved from the sprite name before the name is assigned, so the sprite is
		// looked up in the atlas that holds it.
		this.BuildingSprite.atlas = hud.ResolveUIAtlasForSprite(spriteName, false, false);
		this.BuildingSprite.spriteName = spriteName;
		this.Level.text = level.ToString();
		this.Amount.text = "x" + amount;
	}

	public void UpdateAmount(int amount)
	{
		this.buildingAmount = amount;
		this.Amount.text = "x" + amount;
	}
}
