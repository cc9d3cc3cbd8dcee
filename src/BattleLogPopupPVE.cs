/*
 * Shows a popup for a PVE raid, in which a farm or prospector tile was lost. Open stores the
 * result, the clicked icon's screen position and scale, and the icon prefab, then calls the base
 * Open. OnOpen fills the title, elapsed time and lost points, and places a passive copy of the
 * icon. OnClose marks a new result as viewed through a model command, refreshes the slider's log
 * images and destroys the icon copy. An orientation change after opening hides the copy, since it
 * would no longer line up.
 */
using UnityEngine;
using StringExtension;

public class BattleLogPopupPVE : GUIController
{
	public GUIEventTarget clickableClose;
	public GUIEventTarget clickableBG;
	
	public UILabel Title;
	public UILabel RaidTime;
	public UILabel Points;

	public UISprite PointsIcon;
	public GameObject IconContainer;
	
	private WestModel.RaidResultData data;
	
	private Vector3 iconPosition;
	private GameObject iconPrefab;
	private GameObject iconObject;
	private ScreenOrientation openOrientation;
	private Vector3 iconScale;
	
	public void OrientationChange(ScreenOrientation changed, object args)
	{
		// The icon copy is placed in screen coordinates taken when the popup opened, so after a
		// rotation it is hidden instead of being moved.
		if(openOrientation != Screen.orientation && iconObject != null)
		{
			iconObject.SetActive(false);
		}
	}

	protected override void Start()
	{
		base.Start();
		
		SetEventHandler(clickableClose, OnClickDarken);
		SetEventHandler(clickableBG, OnClickDarken);
		
		if(GameManager.instance != null)
		{
			GameManager.instance.OnOrientationChange += OrientationChange;
		}
		
		Close(false);
	}
	
	public void OnDestroy()
	{
		if(GameManager.instance != null)
		{
			// Unsubscribes so the orientation event does not call into a destroyed popup.
			GameManager.instance.OnOrientationChange -= OrientationChange;
		}
	}
	
	public void Open(WestModel.RaidResultData data, Vector3 iconPosition, GameObject iconPrefab, Vector3 currentScale)
	{
		this.data = data;
		this.iconPosition = iconPosition;
		this.iconScale = currentScale;
		this.iconPrefab = iconPrefab;

		Open();
	}
	
	protected override void OnOpen()
	{
		openOrientation = Screen.orientation;
		
		Title.text = LocalizationManager.GetText("LOC_BATTLE_LOG_LOST_PVE", Helpers.TileTypeToString(data.Target));
		
		long lifetime = GameManager.instance.playerModel.LifeTime;
		
		// Both times are in milliseconds and are converted to ticks. Days, hours and minutes are
		// joined, any zero part is skipped, and anything under a minute is shown as zero minutes.
		System.TimeSpan diff = new System.DateTime(lifetime * System.TimeSpan.TicksPerMillisecond)
			- new System.DateTime(data.RaidTargetStartTime * System.TimeSpan.TicksPerMillisecond);
		
		string timeString = string.Empty;
		
		if (diff.Days > 0)
		{
			timeString = diff.Days + LocalizationManager.GetText("LOC_UNIT_DAY") + " ";
		}
		if (diff.Hours > 0)
		{
			timeString = timeString + diff.Hours + LocalizationManager.GetText("LOC_UNIT_HOUR") + " ";
		}
		if (diff.Minutes > 0)
		{
			timeString = timeString + diff.Minutes + LocalizationManager.GetText("LOC_UNIT_MINUTE");
		}
		if (string.IsNullOrEmpty(timeString))
		{
			timeString = "0" + LocalizationManager.GetText("LOC_UNIT_MINUTE");
		}
		
		RaidTime.text = LocalizationManager.GetText("LOC_BATTLE_LOG_TIME_PVE", timeString);

		// The points label and its icon are shown only when score was actually lost; both are
		// hidden for zero.
		if (data.BonusScoreLost > 0)
		{
			Points.enabled = true;
			PointsIcon.enabled = true;
			Points.text = "-" + data.BonusScoreLost.ToString();
		}
		else
		{
			Points.enabled = false;
			PointsIcon.enabled = false;
		}
		
		// Unlike the PVP popup, this one creates the copy without checking iconPrefab, so callers
		// must pass a prefab.
		iconObject = Helpers.InstantiateToParent(iconPrefab, IconContainer);
		BattleLogItem logItem = iconObject.GetComponent<BattleLogItem>();
		// A null view and parent give a passive copy, one that is not clickable and not rescaled
		// every frame.
		logItem.SetValues(data, null, iconPrefab, null);
		iconObject.transform.localPosition = iconPosition;
		iconObject.transform.localScale = iconScale;
	}
	
	protected override void OnClose()
	{
		// Only a result still flagged as new is marked viewed, and the slider images are refreshed
		// so the new sprite goes away.
		if (data != null && data.IsNew && GameManager.instance != null
		    && GameManager.instance.playerModel != null)
		{
			WestModel.SetRaidResultAsViewedCommand command = new WestModel.SetRaidResultAsViewedCommand(GameManager.instance.playerModel);
			command.resultData = data;
			WestModel.DrillModelCommandRespond response = GameManager.instance.modelManager.ExecuteCommand(command) as WestModel.DrillModelCommandRespond;
			
			WestModel.DrillModelResult modelResult = response.GetModelResult();
			
			if (TownManager.instance != null && TownManager.instance.townView != null &&
				TownManager.instance.townView.hud != null && TownManager.instance.townView.hud.battleLogSlider != null)
			{
				TownManager.instance.townView.hud.battleLogSlider.RefreshLogImages();
			}
		}
		
		if (iconObject != null)
		{
			GameObject.Destroy(iconObject);
		}
	}
	
	protected void OnClickDarken(GUIEventTarget target, string eventType)
	{
		// Unlike the PVP popup, closing here leaves CurrentRaidResultData unchanged, since this
		// popup has no replay.
		Close();
	}
}
