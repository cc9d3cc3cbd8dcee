using System;
using UnityEngine;
using WestModel;

/// <summary>
/// Label over a map tile: name, level (a "?" and a timer while a raid site cools down), mission icon
/// and the new-opponent marker. Taps go to the tile through its Clickable.
/// </summary>
public class MapTileMenu : MonoBehaviour
{
	public UILabel LevelLabel;
	public GameObject LevelParent;
	public UILabel NameLabel;
	public UILabel CoolDownLabel;
	public GameObject MissionIcon;
	public GameObject NewOpponentIcon;
	public UISprite Icon;

	public void SetListener(GUIEventHandler handler)
	{
		GetComponent<Clickable>().SetEventHandler(handler);
	}

	public void SetColor(MapTile tile, Color color)
	{
		if (Icon != null)
		{
			Icon.color = color;
		}
	}

	/// <summary>
	/// A tile still waiting for its victory animation keeps showing its mission.
	/// </summary>
	public void SetType(MapTile tile, bool pendingVictoryAnimation)
	{
		if (MissionIcon != null)
		{
			MissionIcon.SetActive(tile.CardMission || pendingVictoryAnimation);
		}
		if (tile.TileType == MapTileType.RaidSite && tile.Opened)
		{
			UpdateCoolDownTimer(tile);
		}
	}

	public void SetName(string name)
	{
		if (NameLabel != null)
		{
			NameLabel.text = name;
		}
	}

	public void UpdateCoolDownTimer(MapTile tile)
	{
		long left = tile.GetRaidSiteCoolDownLeft();
		LevelLabel.text = left > 0 ? "?" : tile.DisplayLevel.ToString();
		if (CoolDownLabel != null)
		{
			CoolDownLabel.gameObject.SetActive(left > 0);
			CoolDownLabel.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(left));
		}
	}

	public void SetOpponentAvailable(bool available)
	{
		if (NewOpponentIcon != null)
		{
			NewOpponentIcon.SetActive(available);
		}
	}

	public void DisableMissionAndLevel()
	{
		if (MissionIcon != null)
		{
			MissionIcon.SetActive(false);
		}
		if (LevelParent != null)
		{
			LevelParent.SetActive(false);
		}
	}
}
