using System;
using BaseModel;
using WestModel;

/// <summary>
/// The posse (group) service. Groups live on the server; without a connection social features are
/// reported off, which every caller handles with its "posses offline" notice.
/// </summary>
public class GroupManager
{
	public event Action<GroupModelBase, string, object> PosseChanged;

	/// <summary>
	/// True only while connected to the group service.
	/// </summary>
	public bool SocialEnabled { get; protected set; }

	/// <summary>
	/// True while group data is being fetched from the server.
	/// </summary>
	public bool Loading { get; protected set; }

	/// <summary>
	/// Event popups come with the group data from the server, so there are none while social is off.
	/// </summary>
	public void TryShowEventPops()
	{
	}

	/// <summary>
	/// False when the request could not be sent, which is always the case while social is off.
	/// </summary>
	public bool CreatePosse(PosseModel posse)
	{
		DrillLog.Log("GroupManager.CreatePosse: social service offline");
		return false;
	}
}
