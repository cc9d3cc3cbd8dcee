/*
 * Placeholder card for a grid slot where the player owns no copies; TroopManagement sets its
 * image, background and optional unlock title.
 */
using UnityEngine;
using WestModel;

public class TroopCardTeaser : MonoBehaviour 
{
	public UISprite CardImage;
	public UISprite CardBackground;
	public UILabel Title;
	
	public void SetTitle(string title)
	{
		Title.text = title;
	}

	public void SetImage(string name)
	{
		CardImage.spriteName = name;
		CardImage.atlas = TownManager.instance.townView.hud.ResolveUIAtlasForSprite(name, false, true);
	}
	
	public void SetBackground(string name)
	{
		CardBackground.spriteName = name;
	}
}
