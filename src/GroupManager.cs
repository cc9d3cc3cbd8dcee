using System;
using BaseModel;
using WestModel;

/// <summary>
/// The posse (group) service. Posses live on the server and come through the online server
/// service; without a connection social features are reported off, which every caller handles
/// with its "posses offline" notice.
/// </summary>
public class GroupManager
{
	private OnlineServerService service;

	public event Action<GroupModelBase, string, object> PosseChanged;

	/// <summary>
	/// True only while connected to the group service.
	/// </summary>
	public bool SocialEnabled
	{
		get { return service != null && SignalRClient.instance != null && SignalRClient.instance.Connected; }
	}

	/// <summary>
	/// True while group data is being fetched from the server.
	/// </summary>
	public bool Loading
	{
		get { return service != null && service.Loading; }
	}

	/// <summary>
	/// Goes online with the server service; its posse changes are passed on as PosseChanged.
	/// </summary>
	public void SetService(OnlineServerService onlineService)
	{
		service = onlineService;
		service.PosseChanged += delegate(GroupModelBase model, string changed, object args)
		{
			if (PosseChanged != null)
				PosseChanged(model, changed, args);
		};
	}

	/// <summary>
	/// Shows the end popup of the posse's latest event once it is over, or else the start popup of
	/// the event running now, each only once.
	/// </summary>
	public void TryShowEventPops()
	{
		GameManager gm = GameManager.instance;
		PosseModel posse = gm.playerModel.GetPosseModelActuallyIn();
		if (!SocialEnabled || posse == null || TownManager.instance == null)
			return;
		TownHUD hud = TownManager.instance.townView.hud;
		PosseEventModel latest = gm.playerModel.GetPosseEvent(posse.LatestPosseEventName);
		PosseEventModel current = gm.playerModel.CurrentPosseEventModel;
		if (latest != null && latest != current && !latest.EndPopupShown)
			hud.EventEndPopup.Open(true, null, true);
		else if (current != null && !current.StartPopupShown)
			hud.EventStartPopup.Open(true, null, true);
	}

	/// <summary>
	/// False when the request could not be sent, which is always the case while social is off.
	/// </summary>
	public bool CreatePosse(PosseModel posse)
	{
		if (!SocialEnabled)
		{
			DrillLog.Log("GroupManager.CreatePosse: social service offline");
			return false;
		}
		return service.CreatePosse(posse);
	}
}
