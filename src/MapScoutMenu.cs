using System;
using UnityEngine;
using WestModel;

/// <summary>
/// Popup over a map tile with its rewards and up to three buttons: the main action (attack,
/// explore, connect), scout or close, and get a new opponent.
/// </summary>
public class MapScoutMenu : MonoBehaviour
{
	public UILabel title;
	public UILabel price;
	public UISprite CostSprite;
	public UISprite AttackButton;
	public UISprite ScoutButton;
	public UISprite ChangeButton;
	public string EnabledButtonSprite;
	public string DisabledButtonSprite;
	public GameObject ButtonsContainer;
	public GameObject Info;
	public GameObject scoutObject;
	public GameObject CardMission;
	public Clickable ClickMenu;
	public Clickable ClickScout;
	public Clickable ClickGetNew;
	public UIWidget BG;
	public int YesCardHeight;
	public int NoCardHeight;
	public float ThreeButtonYPosYesCard;
	public float TwoButtonYPosYesCard;
	public float TwoButtonYPoNoCards;
	public UILabel GoldLabel;
	public UILabel GoodsLabel;
	public UILabel SteelLabel;
	public UILabel TimeLabel;
	public UILabel StarLabel;
	public UILabel LivestockLabel;
	public GameObject CowIcon;
	public GameObject HorseIcon;

	/// <summary>
	/// The tile or button that opened this menu; a tap on it doesn't count as a tap outside.
	/// </summary>
	public GUIEventTarget originatingTarget;

	public void SetListener(GUIEventHandler menu, GUIEventHandler scoutOrClose, GUIEventHandler getNew)
	{
		ClickMenu.SetEventHandler(menu);
		ClickScout.SetEventHandler(scoutOrClose);
		if (getNew != null)
		{
			ClickGetNew.SetEventHandler(getNew);
		}
	}

	/// <summary>
	/// time is the recruit time reward in seconds.
	/// </summary>
	public void SetNormalScoutInfo(int gold, int goods, int steel, int time, int stars)
	{
		GoldLabel.text = Helpers.FormatNumber(gold);
		GoodsLabel.text = Helpers.FormatNumber(goods);
		SteelLabel.text = Helpers.FormatNumber(steel);
		TimeLabel.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromSeconds(time));
		SetStarReward(stars);
		if (LivestockLabel != null)
		{
			LivestockLabel.gameObject.SetActive(false);
		}
	}

	public void SetRaidSiteScoutInfo(LivestockType type, int amount, int wantedPoints, int time)
	{
		GoldLabel.gameObject.SetActive(false);
		GoodsLabel.gameObject.SetActive(false);
		SteelLabel.gameObject.SetActive(false);
		LivestockLabel.gameObject.SetActive(true);
		LivestockLabel.text = Helpers.FormatNumber(amount);
		CowIcon.SetActive(type == LivestockType.Cow);
		HorseIcon.SetActive(type == LivestockType.Horse);
		TimeLabel.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromSeconds(time));
		SetStarReward(wantedPoints);
	}

	public void SetStarReward(int stars)
	{
		StarLabel.text = Helpers.FormatNumber(stars);
	}
}
