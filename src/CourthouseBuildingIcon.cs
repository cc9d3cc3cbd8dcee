/*
 * One unlock card: a sprite, a caption and an info button that opens building info, guard unit
 * info or the town-area unlock panel, depending on what the card shows.
 */
using UnityEngine;

public class CourthouseBuildingIcon : MonoBehaviour
{
	public UILabel infoText;
	public UISprite buildingSprite;
	public GUIEventTarget infoButton;

	public WestModel.BuildingType buildingType { get; protected set; }
	public WestModel.CharacterType guardType { get; protected set; }
    public bool isTownAreaUnlock { get; set; }


	public void SetBuildingType(WestModel.BuildingType buildingType, WestModel.CharacterType guardType, string spriteName, string info, bool infoEnabled = true)
	{
		this.buildingType = buildingType;
		this.guardType = guardType;

		TownHUD townHUD = GameObject.FindGameObjectWithTag("HUD").GetComponent<TownHUD>();
		// The HUD picks the atlas from the sprite name, and that atlas is assigned before the
		// sprite name is.
		buildingSprite.atlas = townHUD.ResolveUIAtlasForSprite(spriteName);
		buildingSprite.spriteName = spriteName;

		if (infoEnabled)
		{
			// With infoEnabled false, this call attaches no handler.
			infoButton.SetEventHandler(OnInfoClick);
		}

		infoText.text = info;
	}

	public void OnInfoClick(GUIEventTarget eventTarget, string eventType)
	{
		TownHUD townHUD = GameObject.FindGameObjectWithTag("HUD").GetComponent<TownHUD>();
		// A building type takes precedence over a guard type, both at level 1; town-area cards
		// skip both and open the area panel.
		if(buildingType != WestModel.BuildingType.None && isTownAreaUnlock == false)
		{
			townHUD.buildingInfo.Open(buildingType, 1);
		}
		else if(guardType != WestModel.CharacterType.None && isTownAreaUnlock == false)
		{
			townHUD.unitInfo.Open(guardType, 1, false);
		}
        else if(isTownAreaUnlock)
        {
            townHUD.buildingInfo.OpenTownAreaUnlock();
        }
	}
}
