/*
 * Start hooks the toggle and send targets and subscribes to the group manager's PosseChanged
 * event. OnDestroy unsubscribes while GameManager still exists. Open, and a "ChatMessage" change
 * that arrives while open, both call Refresh. Refresh destroys the old line objects, builds one
 * line per stored message and then records the posse's last chat time as read. Send builds the
 * message from the player model and returns true only when the model manager answers OK.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WestModel;

/// <summary>
/// Posse chat at the side of the HUD: a tab that opens the message list, with an input to send a
/// line. A line goes to the posse as a PosseChatCommand wrapped in a RequestGroupCommand, like the
/// other posse commands; it shows up when the posse reports its "ChatMessage" change.
/// </summary>
public class ChatDialog : MonoBehaviour
{
	public GameObject content;
	public GUIEventTarget clickableToggle;
	public GUIEventTarget clickableSend;
	public UIInput input;
	public GameObject chatLinePrefab;
	public GameObject lineContainer;

	private List<ChatLine> lines = new List<ChatLine>();

	/// <summary>
	/// Gates refreshing, so a closed dialog builds no lines and marks nothing read until the next
	/// Open.
	/// </summary>
	public bool IsOpen { get; private set; }

	private void Start()
	{
		if (clickableToggle != null)
		{
			clickableToggle.SetEventHandler(OnClickToggle);
		}
		if (clickableSend != null)
		{
			clickableSend.SetEventHandler(OnClickSend);
		}
		GameManager.instance.GroupManager.PosseChanged += OnPosseChange;
	}

	private void OnDestroy()
	{
		if (GameManager.instance != null)
		{
			GameManager.instance.GroupManager.PosseChanged -= OnPosseChange;
		}
	}

	public void Open()
	{
		IsOpen = true;
		content.SetActive(true);
		Refresh();
	}

	public void Close(bool playSound)
	{
		IsOpen = false;
		if (content != null)
		{
			content.SetActive(false);
		}
	}

	private void OnClickToggle(GUIEventTarget target, string eventType)
	{
		if (IsOpen)
		{
			Close(true);
		}
		else
		{
			Open();
		}
	}

	private void OnClickSend(GUIEventTarget target, string eventType)
	{
		if (Send(input.value))
		{
			// The input is cleared only on success, so an empty or failed line stays editable.
			input.value = string.Empty;
		}
	}

	/// <summary>
	/// Empty lines and players outside a posse send nothing.
	/// </summary>
	public bool Send(string text)
	{
		GameManager gm = GameManager.instance;
		PosseModel posse = gm.playerModel.GetPosseModelActuallyIn();
		text = text == null ? string.Empty : text.Trim();
		if (posse == null || text.Length == 0)
		{
			return false;
		}
		PosseMemberInfo member = posse.GetMember(gm.playerModel.HashedId);
		ChatMessage message = new ChatMessage();
		message.PosseId = posse.Id;
		message.SenderId = gm.playerModel.HashedId;
		message.SenderName = gm.playerModel.Name;
		message.Message = text;
		// A sender not found among the posse members gets the role enum's default value.
		message.Role = member != null ? member.Role : default(PosseMemberRole);
		PosseChatCommand chatCommand = new PosseChatCommand();
		chatCommand.SenderId = gm.playerModel.HashedId;
		chatCommand.GroupId = posse.Id;
		chatCommand.Message = message;
		RequestGroupCommand request = new RequestGroupCommand();
		// Type is the command's full type name, which JsonCommand pairs with the serialized text.
		request.Command = new BaseModel.JsonCommand() { Command = GameManager.MessageSerializer.SerializeObject(chatCommand), Type = chatCommand.GetType().ToString() };
		DrillModelCommandRespond respond = gm.modelManager.ExecuteCommand(request) as DrillModelCommandRespond;
		return respond.GetModelResult() == DrillModelResult.OK;
	}

	private void OnPosseChange(BaseModel.GroupModelBase m, string changed, object args)
	{
		if (changed == "ChatMessage" && IsOpen)
		{
			Refresh();
		}
	}

	/// <summary>
	/// Rebuilds the list from the posse's messages, oldest first, and marks them read.
	/// </summary>
	private void Refresh()
	{
		for (int i = 0; i < lines.Count; i++)
		{
			Destroy(lines[i].gameObject);
		}
		lines.Clear();
		GameManager gm = GameManager.instance;
		PosseModel posse = gm.playerModel.GetPosseModelActuallyIn();
		if (posse == null || posse.ChatMessages == null || chatLinePrefab == null)
		{
			return;
		}
		// Lines stack downward from zero by each line's height; heights 30 and 40 place lines at
		// 0, -30 and -70.
		float y = 0f;
		for (int i = 0; i < posse.ChatMessages.Count; i++)
		{
			ChatMessage message = posse.ChatMessages[i];
			ChatLine line = Helpers.InstantiateToParent(chatLinePrefab, lineContainer).GetComponent<ChatLine>();
			// For notifications, Message is a localization key filled with MessageValue; other
			// messages are shown as stored.
			string text = message.IsNotification ? LocalizationManager.GetText(message.Message, message.MessageValue) : message.Message;
			// SendTime counts milliseconds since the Unix epoch and is shown as local hours and
			// minutes.
			string time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(message.SendTime).ToLocalTime().ToString("HH:mm");
			// The fifth argument is false only for the newest message.
			line.SetValues(message.SenderName, text, gm.GetPosseMemberRole(message.Role), time, i < posse.ChatMessages.Count - 1, message.IsNotification);
			line.transform.localPosition = new Vector3(0f, y, 0f);
			y -= line.GetHeight();
			lines.Add(line);
		}
		SetChatReadCommand read = new SetChatReadCommand(gm.playerModel);
		read.ReadTime = posse.GetLastChatTime();
		gm.modelManager.ExecuteCommand(read);
	}
}
