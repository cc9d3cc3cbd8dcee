/*
 * Shows one raid result as a clickable icon in the battle log, with revenge and defence-diamond
 * badges. SetValues stores the result, icon prefab and owning slider bar, sets the sprite through
 * GetIconName and switches the badges to match the result. When a scroll view is passed, it also
 * hooks up dragging and a click that opens the PVE or PVP popup. The PVP popup gets OnStateChange
 * as a callback so the diamond badge can hide after a claim. Update rescales the item every frame
 * from its screen position while a parent bar is set, so copies made with a null parent keep their
 * scale.
 */
using UnityEngine;
using StringExtension;

public class BattleLogItem : MonoBehaviour 
{
	public GUIEventTarget clickableShow;
	public UISprite icon;
	public UIDragScrollView scrollView;
	public GameObject RevengeNo;
	public GameObject RevengeYes;
	public UISprite RevengeIcon;
	public UISprite RevengeIconGlow;
	public GameObject DefenceDiamond;
	
	private WestModel.RaidResultData data;
	private GameObject iconPrefab;
	private BattleLogSliderBar parent;
	
	public int Width
	{
		get
		{
			return icon.width;
		}
	}
	
	public void SetValues(WestModel.RaidResultData data, UIScrollView view, GameObject iconPrefab, BattleLogSliderBar parent)
	{
		this.iconPrefab = iconPrefab;
		this.data = data;
		this.parent = parent;
		
		RefreshImage();
		
		// PVE results never show revenge or diamond badges; only PVP results reach the branches
		// below.
		if (data.IsPVE)
		{
			RevengeNo.SetActive(false);
			RevengeYes.SetActive(false);
			DefenceDiamond.SetActive(false);
		}
		else
		{
			if (data.AttackerWon)
			{
				DefenceDiamond.SetActive(false);
				if (data.CanRevenge)
				{
					RevengeNo.SetActive(false);
					RevengeYes.SetActive(true);
				}
				else
				{
					// It is a revenge raid or already revenged before
					if (data.IsRevenge)
					{
						RevengeNo.SetActive(true);
						RevengeYes.SetActive(false);
					}
					else
					{
						RevengeNo.SetActive(false);
						RevengeYes.SetActive(false);
					}
				}
			}
			else
			{
				// It is a defence
				if (data.IsRevenge)
				{
					RevengeNo.SetActive(true);
					RevengeYes.SetActive(false);
					DefenceDiamond.SetActive(false);
				}
				else
				{
					RevengeNo.SetActive(false);
					RevengeYes.SetActive(false);
					
					// The diamond badge is switched on only for an unrevenged defence whose bonus
					// diamonds are still unclaimed and above zero.
					if (!data.DefenceDiamondsClaimed && data.BonusDiamondsForDefence > 0)
					{
						DefenceDiamond.SetActive(true);
					}
				}
			}
		}
		
		// Popups pass a null view, so their icon copies get neither scroll dragging nor a click
		// handler.
		if (view != null)
		{
			scrollView.scrollView = view;
			clickableShow.SetEventHandler(OnShow);
		}
	}
	
	/// <summary>
	/// The name is built from three choices: new or already seen, PVE or PVP, and for PVE the
	/// target tile or for PVP who won. A PVE target that is neither Farm nor Prospector falls
	/// through to an empty name.
	/// </summary>
	public string GetIconName()
	{
		if (data.IsNew)
		{
			if (data.IsPVE)
			{
				if (data.Target == WestModel.MapTileType.Farm)
					return "ui_battlelog_new_farm_lost";
				else if (data.Target == WestModel.MapTileType.Prospector)
					return "ui_battlelog_new_prospector_lost";
			}
			else
			{
				if (data.AttackerWon)
					return "ui_battlelog_new_home_lost";
				else
					return "ui_battlelog_new_home_defended";
			}
		}
		else
		{
			if (data.IsPVE)
			{
				if (data.Target == WestModel.MapTileType.Farm)
					return "ui_battlelog_farm_lost";
				else if (data.Target == WestModel.MapTileType.Prospector)
					return "ui_battlelog_prospector_lost";
			}
			else
			{
				if (data.AttackerWon)
					return "ui_battlelog_home_lost";
				else
					return "ui_battlelog_home_defended";
			}
		}
		
		return string.Empty;
	}
	
	public void RefreshImage()
	{
		icon.spriteName = GetIconName();
	}
	
	protected void OnShow(GUIEventTarget eventTarget, string eventType)
	{
		TownHUD hud = TownManager.instance.townView.hud;
		
		if (data.IsPVE)
		{
			// The icon's world position is turned into screen pixels and divided by the pixel
			// ratio, so the popup can place its own icon copy over this one.
			hud.battleLogPopupPVE.Open(data, hud.hudCamera.WorldToScreenPoint(icon.transform.position) / Helpers.GetPixelRatio(), iconPrefab, transform.localScale);
		}
		else
		{
			hud.battleLogPopup.Open(data, hud.hudCamera.WorldToScreenPoint(icon.transform.position) / Helpers.GetPixelRatio(), iconPrefab, transform.localScale, OnStateChange);
		}
	}
	
	public void Update()
	{
		if (parent != null)
		{
			Vector3 position = TownManager.instance.townView.hud.hudCamera.WorldToScreenPoint(gameObject.transform.position) / Helpers.GetPixelRatio();
			// The parent bar maps the screen position to a scale factor, which is applied evenly
			// on all three axes.
			float scale = parent.GetItemScale(position);
			transform.localScale = new Vector3(scale, scale, scale);
		}
	}
	
	/// <summary>
	/// This is called back by the PVP popup after a successful claim, so the badge hides without
	/// rebuilding the item.
	/// </summary>
	protected void OnStateChange()
	{
		if (data.DefenceDiamondsClaimed)
		{
			DefenceDiamond.SetActive(false);
		}
	}
}
