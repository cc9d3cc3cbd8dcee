/*
 * Posse window for creating a posse or editing an existing posse's description, join type and
 * minimum level. SetValues picks the mode and seeds the fields, and the arrow handlers cycle join
 * type and level, then refresh the labels. OnClickCreate validates the input and shows a load
 * screen. It then sends either a create request through GroupManager or a serialized modify
 * command through the model manager. On failure it shows a notification and reopens the create
 * window if posse management is open.
 */
using UnityEngine;
using WestPath;

public class PosseCreate : PosseWindow
{
	public UILabel Title;
	public UIInput PosseName;
	public UIInput PosseDescription;
	public UILabel JoinType;
	public UILabel JoinTypeDesc;
	public UILabel JoinLevel;
	public UILabel Create;
	public GUIEventTarget ClickableJoinTypeDecrease;
	public GUIEventTarget ClickableJoinTypeIncrease;
	public GUIEventTarget ClickableJoinLevelDecrease;
	public GUIEventTarget ClickableJoinLevelIncrease;
	public GUIEventTarget ClickableCreate;

	/// <summary>
	/// Mode set by SetValues; it decides which branch OnClickCreate runs.
	/// </summary>
	private PosseCreateWindowType type;
	private WestModel.PosseJoinType joinType;
	/// <summary>
	/// Minimum join level. The level handlers keep it between 10 and the number of PlayerLevelData
	/// entries.
	/// </summary>
	private int joinLevel;
	/// <summary>
	/// Posse being edited. It is null in Create mode, and Modify clicks do nothing while it is
	/// null.
	/// </summary>
	private WestModel.PosseModel posseInfo;

	public void Start()
	{
		// While groups are loading, only the load screen is shown and no handlers are wired. Start
		// runs once, so the buttons stay inert.
		if(GameManager.instance.GroupManager.Loading)
		{
			PosseManagement.ShowLoadScreen(LoadScreenType.Loading);
			return;
		}

		ClickableJoinTypeDecrease.SetEventHandler(OnClickJoinTypeDecrease);
		ClickableJoinTypeIncrease.SetEventHandler(OnClickJoinTypeIncrease);
		ClickableJoinLevelDecrease.SetEventHandler(OnClickJoinLevelDecrease);
		ClickableJoinLevelIncrease.SetEventHandler(OnClickJoinLevelIncrease);
		ClickableCreate.SetEventHandler(OnClickCreate);
	}

	public override void Refresh()
	{
		// This local shadows the field. If the player already has a posse, the window switches to
		// that posse's info view.
		var posseInfo = GameManager.instance.playerModel.GetPosseModelMaybeIn();
		if(posseInfo != null)
		{
			TownManager.instance.townView.hud.posseManagement.OpenPosseInfo(posseInfo);
		}
	}

	protected void OnClickJoinTypeDecrease(GUIEventTarget target, string eventType)
	{
		Debug.Log("OnClickJoinTypeDecrease");
		// Cycles Open, Invite, Request, then back to Open. Any other value is left unchanged.
		if(joinType == WestModel.PosseJoinType.Open)
		{
			joinType = WestModel.PosseJoinType.Invite;
		}
		else if(joinType == WestModel.PosseJoinType.Invite)
		{
			joinType = WestModel.PosseJoinType.Request;
		}
		else if(joinType == WestModel.PosseJoinType.Request)
		{
			joinType = WestModel.PosseJoinType.Open;
		}

		UpdateLabels();
	}

	protected void OnClickJoinTypeIncrease(GUIEventTarget target, string eventType)
	{
		Debug.Log("OnClickJoinTypeIncrease");
		// Reverse order of the decrease handler: Open, Request, Invite, then back to Open.
		if(joinType == WestModel.PosseJoinType.Open)
		{
			joinType = WestModel.PosseJoinType.Request;
		}
		else if(joinType == WestModel.PosseJoinType.Request)
		{
			joinType = WestModel.PosseJoinType.Invite;
		}
		else if(joinType == WestModel.PosseJoinType.Invite)
		{
			joinType = WestModel.PosseJoinType.Open;
		}

		UpdateLabels();
	}

	protected void OnClickJoinLevelDecrease(GUIEventTarget target, string eventType)
	{
		Debug.Log("OnClickJoinLevelDecrease");
		joinLevel--;
		// Wraps around. With 60 level entries, 10 becomes 9 and then 60.
		if(joinLevel < 10)
		{
			joinLevel = GameManager.instance.gameEconomyData.PlayerLevelData.Count;
		}

		UpdateLabels();
	}

	protected void OnClickJoinLevelIncrease(GUIEventTarget target, string eventType)
	{
		Debug.Log("OnClickJoinLevelIncrease");
		joinLevel++;
		// Wraps the other way. With 60 entries, 60 becomes 61 and then 10.
		if(joinLevel > GameManager.instance.gameEconomyData.PlayerLevelData.Count)
		{
			joinLevel = 10;
		}

		UpdateLabels();
	}

	protected void OnClickCreate(GUIEventTarget target, string eventType)
	{
		Debug.Log("OnClickCreate");

		if(type == PosseCreateWindowType.Create)
		{
			// The name needs 3 to 13 characters and must pass the inappropriate-word check. The
			// description needs 3 to 350 characters and at most 8 lines. Any failure shows a
			// notification and stops.
			if(PosseName.value.Length < 3 || PosseName.value.Length > 13)
			{
				TownManager.instance.townView.hud.SetNotification("LOC_POSSE_NAME_ERROR", 4.0f);
				return;
			}
			if(InappropriateWords.instance.IsWordInappropriate(PosseName.value))
			{
				TownManager.instance.townView.hud.SetNotification("LOC_INAPPROPRIATE_NAME",4.0f);
				return;
			}
			if(PosseDescription.value.Length < 3 || PosseDescription.value.Length > 350 || Helpers.GetLineCount(PosseDescription.value) > 8)
			{
				TownManager.instance.townView.hud.SetNotification("LOC_POSSE_DESCRIPTION_ERROR", 4.0f);
				return;
			}

			// The load screen goes up before the request. A true result only logs here; this
			// method does not dismiss the load screen.
			PosseManagement.ShowLoadScreen(LoadScreenType.Create);
			var posse = new WestModel.PosseModel ();
			posse.Description = PosseDescription.value;
			posse.JoinType = joinType;
			// The member cap comes from economy data, not from user input.
			posse.MaxMembers = GameManager.instance.gameEconomyData.MaxMembersInPosse;
			posse.MinLevelRequired = joinLevel;
			posse.PosseName = PosseName.value;
			if(GameManager.instance.GroupManager.CreatePosse(posse))
			{
				Debug.Log("Posse create requested");
			}
			else
			{
				TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_CREATE", 4.0f);
				if(TownManager.instance.townView.hud.posseManagement.isOpen)
				{
					TownManager.instance.townView.hud.posseManagement.OpenPosseCreate();
				}
			}
		}
		else if(type == PosseCreateWindowType.Modify && posseInfo != null)
		{
			// Same description limits as creation. The name is not checked, since Modify mode
			// disables its input.
			if(PosseDescription.value.Length < 3 || PosseDescription.value.Length > 350 || Helpers.GetLineCount(PosseDescription.value) > 8)
			{
				TownManager.instance.townView.hud.SetNotification("LOC_POSSE_DESCRIPTION_ERROR", 4.0f);
				return;
			}

			PosseManagement.ShowLoadScreen(LoadScreenType.Modify);
			var modifyPosseCmmd = new WestModel.ModifyPosseCommand ();
			// The modify command is serialized into a JsonCommand together with its runtime type
			// name. It is wrapped in a RequestGroupCommand and executed directly, and only a
			// non-OK result is reported here.
			modifyPosseCmmd.SenderId = GameManager.instance.playerModel.HashedId;
			modifyPosseCmmd.GroupId = posseInfo.Id;
			modifyPosseCmmd.Description = PosseDescription.value;
			modifyPosseCmmd.JoinType = joinType;
			modifyPosseCmmd.LevelRequired = joinLevel;
			modifyPosseCmmd.Notification = "LOC_POSSE_MODIFIED";
			modifyPosseCmmd.ModificationTime = 0;

			var reqGroup = new WestModel.RequestGroupCommand ();
			reqGroup.Command = new BaseModel.JsonCommand ();
			reqGroup.Command.Command = GameManager.MessageSerializer.SerializeObject(modifyPosseCmmd);
			reqGroup.Command.Type = modifyPosseCmmd.GetType().ToString();

			var res = GameManager.instance.modelManager.ExecuteCommand(reqGroup) as WestModel.DrillModelCommandRespond;
			var result = res.GetModelResult();
			if(result != WestModel.DrillModelResult.OK)
			{
				TownManager.instance.townView.hud.SetNotification("LOC_POSSE_UNABLE_MODIFY", 4.0f);
				if(TownManager.instance.townView.hud.posseManagement.isOpen)
				{
					TownManager.instance.townView.hud.posseManagement.OpenPosseCreate();
				}
			}
			else
			{
				Debug.Log("Posse modify requested");
			}
		}
	}

	public void UpdateLabels()
	{
		// Runs after every change to joinType or joinLevel, so the labels match what OnClickCreate
		// sends.
		JoinLevel.text = joinLevel.ToString();
		JoinType.text = GameManager.instance.GetPosseJoinType(joinType);
		JoinTypeDesc.text = GameManager.instance.GetPosseJoinTypeDesc(joinType);
	}

	public void SetValues(PosseCreateWindowType type, WestModel.PosseModel posseInfo = null)
	{
		this.type = type;
		// Create mode clears posseInfo and resets the join type to Open and the level to 10. It
		// only sets placeholder texts on the inputs.
		if(type == PosseCreateWindowType.Create)
		{
			this.posseInfo = null;
			Title.text = LocalizationManager.GetText("LOC_POSSE_CREATE");
			Create.text = LocalizationManager.GetText("LOC_POSSE_CREATE_BTN");
			PosseName.enabled = true;
			PosseName.defaultText = LocalizationManager.GetText("LOC_POSSE_ENTER_NAME");
			PosseDescription.defaultText = LocalizationManager.GetText("LOC_POSSE_ENTER_DESCRIPTION");
			joinType = WestModel.PosseJoinType.Open;
			joinLevel = 10;
		}
		else if(type == PosseCreateWindowType.Modify)
		{
			// Modify mode reads posseInfo directly, so it must not be null. The name is shown but
			// cannot be edited.
			this.posseInfo = posseInfo;
			Title.text = LocalizationManager.GetText("LOC_POSSE_MODIFY");
			Create.text = LocalizationManager.GetText("LOC_POSSE_MODIFY_BTN");
			PosseName.enabled = false;
			PosseName.value = posseInfo.PosseName;
			PosseDescription.value = posseInfo.Description;
			joinType = posseInfo.JoinType;
			joinLevel = posseInfo.MinLevelRequired;
		}

		UpdateLabels();
	}
}
