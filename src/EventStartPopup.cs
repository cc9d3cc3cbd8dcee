/*
 * A popup for the start of a posse event. On open it takes the player's current posse event, sends
 * a command that sets the start-popup flag while keeping the existing end flag, and shows the
 * event name. Update writes the time left until the event ends every frame, or blanks it when
 * there is no posse or event.
 */
using System;
using WestModel;

public class EventStartPopup : PopupController
{
	public Clickable clickableCancel;
	public Clickable clickableBG;
	public Clickable clickableOK;
	public UILabel CurrentEventEnd;
	public UILabel EventName;

	/// <summary>
	/// Null when the player is in no posse or has no current event; Update then shows an empty
	/// label.
	/// </summary>
	private PosseEventModel currentEvent;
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
		Close(true, null, true);
	}

	protected override void OnOpen()
	{
		posseModel = GameManager.instance.playerModel.GetPosseModelActuallyIn();
		if (posseModel != null)
		{
			currentEvent = GameManager.instance.playerModel.CurrentPosseEventModel;
			if (currentEvent != null)
			{
				SetEventPopupCommand popupCommand = new SetEventPopupCommand(currentEvent);
				// The end flag is copied from the model, so opening the start popup leaves the
				// end-popup state as it was.
				popupCommand.EndPopup = currentEvent.EndPopupShown;
				popupCommand.StartPopup = true;
				GameManager.instance.modelManager.ExecuteCommand(popupCommand);

				EventName.text = LocalizationManager.GetText("LOC_WEEKLY_EVENT_NAME1");
			}
		}
	}

	public void Update()
	{
		if (currentEvent != null && posseModel != null)
		{
			// EndTime minus TimeStamp is read as milliseconds; 3600000 gives one hour.
			CurrentEventEnd.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(currentEvent.EndTime - posseModel.TimeStamp));
		}
		else
		{
			CurrentEventEnd.text = string.Empty;
		}
	}
}
