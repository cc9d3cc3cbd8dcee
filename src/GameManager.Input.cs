using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Input arbitration between the GUI and the world, the open-menu list, the tutorial click bus,
/// the screen orientation and the notice to an online player who gives no input.
/// </summary>
public partial class GameManager
{
	/// <summary>
	/// Raised for every tutorial-relevant click, with an id such as "shop" or "map".
	/// </summary>
	public event GUIEventHandler OnClick;

	public delegate void OrientationChange(ScreenOrientation changed, object args);

	public event OrientationChange OnOrientationChange;

	private GUIEventTarget guiTarget;
	private List<GUIController> openMenus = new List<GUIController>();
	private ScreenOrientation orientation = ScreenOrientation.Unknown;

	/// <summary>
	/// Seconds without input after which an online player is told the game leaves the server.
	/// </summary>
	private const float InactivitySeconds = 600f;
	private float lastInputTime;

	/// <summary>
	/// True while a GUI widget holds the press.
	/// </summary>
	public bool guiAction
	{
		get { return guiTarget != null; }
	}

	/// <summary>
	/// Whether the widget holding the press lets the camera gestures go on.
	/// </summary>
	public bool guiActionAllowTouchGestures { get; protected set; }

	/// <summary>
	/// True from a press that no GUI widget took until its release.
	/// </summary>
	public bool worldAction { get; protected set; }

	public void NotifyClick(GUIEventTarget target, string eventType)
	{
		if (OnClick != null)
			OnClick(target, eventType);
	}

	public GUIEventTarget GetGUITarget()
	{
		return guiTarget;
	}

	public void SetGUITarget(GUIEventTarget target, bool allowTouchGestures)
	{
		guiTarget = target;
		guiActionAllowTouchGestures = target != null && allowTouchGestures;
	}

	/// <summary>
	/// A world action ends the frame after its release, so the views still see it in the release
	/// frame. An online player without input for InactivitySeconds gets the HUD's inactivity notice.
	/// </summary>
	private void UpdateInput()
	{
		if (worldAction && !Input.GetMouseButton(0) && !Input.GetMouseButtonUp(0))
			worldAction = false;
		if (Input.GetMouseButton(0) || ForceOffline || onlineService == null)
			lastInputTime = Time.unscaledTime;
		else if (Time.unscaledTime - lastInputTime >= InactivitySeconds && GetHUD() != null)
		{
			lastInputTime = Time.unscaledTime;
			GetHUD().ShowInactivityDisconnect();
		}
	}

	/// <summary>
	/// A press becomes a world action when no GUI widget took it during the frame's updates.
	/// </summary>
	void LateUpdate()
	{
		if (Input.GetMouseButtonDown(0) && guiTarget == null)
			worldAction = true;
	}

	/// <summary>
	/// True in the frame a press begins that no GUI widget holds.
	/// </summary>
	public bool CheckWorldPress()
	{
		return Input.GetMouseButtonDown(0) && guiTarget == null;
	}

	/// <summary>
	/// True in the frame a world press is released without a GUI widget having taken it.
	/// </summary>
	public bool CheckWorldClick()
	{
		return worldAction && Input.GetMouseButtonUp(0) && guiTarget == null;
	}

	public void AddOpenMenu(GUIController menu)
	{
		if (!openMenus.Contains(menu))
			openMenus.Add(menu);
	}

	public void RemoveOpenMenu(GUIController menu)
	{
		openMenus.Remove(menu);
	}

	public void ClearOpenMenus()
	{
		openMenus.Clear();
	}

	/// <summary>
	/// True when a menu of one of the given types is open.
	/// </summary>
	public bool HasOpenMenus(params Type[] menuTypes)
	{
		for (int i = 0; i < openMenus.Count; i++)
		{
			if (openMenus[i] == null)
				continue;
			for (int j = 0; j < menuTypes.Length; j++)
			{
				if (menuTypes[j].IsInstanceOfType(openMenus[i]))
					return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Takes the screen's current orientation; the listeners hear of it when it has changed.
	/// </summary>
	public void SetUIResolution()
	{
		ScreenOrientation current = Screen.orientation;
		if (current == orientation)
			return;
		orientation = current;
		if (OnOrientationChange != null)
			OnOrientationChange(current, null);
	}

	private void UpdateOrientation()
	{
		if (Screen.orientation != orientation)
			SetUIResolution();
	}
}
