/*
 * A popup for the end of a posse event. On open it looks up the next scheduled event after the
 * posse's timestamp, sets both popup flags on the latest event model through a command, and fills
 * the event names, the time until the event ends, and an OK or claim-rewards label. Update
 * refreshes the countdown to the next event every frame. All three close targets share
 * OnCloseClick, which opens the posse event dialog on tab 1 first if the latest event still has
 * unclaimed rewards.
 */
using System;
using WestModel;

public class EventEndPopup : PopupController
{
	public Clickable clickableCancel;
	public Clickable clickableBG;
	public Clickable clickableOK;

	public UILabel NextEventStartTime;
	public UILabel EventEndTime;
	public UILabel EndEventName;
	public UILabel NextEventName;
	public UILabel OKButton;

	/// <summary>
	/// Set only in OnOpen, and only when the player is in a posse; while it or posseModel is null,
	/// Update shows an empty countdown.
	/// </summary>
	private PosseEventInfo eventInfo;
	private PosseModel posseModel;
	
	protected override void Start()
	{
		base.Start();
		SetEventHandler(clickableCancel, OnCloseClick);
		SetEventHandler(clickableBG, OnCloseClick);
		SetEventHandler(clickableOK, OnCloseClick);
		Close(false, null, true);
	}

	public void OnCloseClick(GUIEventTarget eventTarget, string eventType)
	{
		// The posse is read again at click time rather than reusing the value from OnOpen.
		posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
		if (posseModel != null)
		{
			PosseEventModel pem = GameManager.instance.playerModel.GetPosseEvent(posseModel.LatestPosseEventName);
			if (pem != null && !pem.HasClaimedAllRewards)
			{
				// The dialog's tab is chosen before Open, and this popup closes afterwards in
				// either case.
				TownManager.instance.townView.hud.PosseEventDialog.CurrentTab = 1;
				TownManager.instance.townView.hud.PosseEventDialog.Open(true, null, true);
			}
		}
		Close(true, null, true);
	}

	protected override void OnOpen()
	{
		posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
		if (posseModel != null)
		{
			eventInfo = GameManager.instance.gameEconomyData.PosseEventData.GetNextEvent(posseModel.TimeStamp);

			if (eventInfo != null)
			{
				// Both names come from one fixed localization key, whatever the event.
				NextEventName.text = LocalizationManager.GetText("LOC_WEEKLY_EVENT_NAME1");

				PosseEventModel eventModel = GameManager.instance.playerModel.GetPosseEvent(posseModel.LatestPosseEventName);
				if (eventModel != null)
				{
					SetEventPopupCommand popupCommand = new SetEventPopupCommand(eventModel);
					// Both flags are set to true on the event model, and the command runs through
					// the model manager.
					popupCommand.EndPopup = true;
					popupCommand.StartPopup = true;
					GameManager.instance.modelManager.ExecuteCommand(popupCommand);

					EndEventName.text = LocalizationManager.GetText("LOC_WEEKLY_EVENT_NAME1");
					// The difference is taken as milliseconds: 90000 gives a 90-second span.
					EventEndTime.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(eventModel.EndTime - posseModel.TimeStamp));

					if (!eventModel.HasClaimedAllRewards)
					{
						OKButton.text = LocalizationManager.GetText("LOC_POSSE_EVENT_CLAIM_REWARDS");
					}
					else
					{
						OKButton.text = LocalizationManager.GetText("LOC_OK");
					}
				}
			}
		}

	}
	
	/// <summary>
	/// Recomputed each frame from posseModel.TimeStamp, so the countdown moves only as that
	/// timestamp is updated.
	/// </summary>
	public void Update()
	{
		if (eventInfo != null && posseModel != null)
		{
			NextEventStartTime.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(eventInfo.StartTime - posseModel.TimeStamp));
		}
		else
		{
			NextEventStartTime.text = string.Empty;
		}
		
	}
}
