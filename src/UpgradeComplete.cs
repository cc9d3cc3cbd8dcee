/*
 * Base popup for upgrade-complete dialogs. Subclasses add unlocked items on open, lay them out per
 * orientation and animate them on close. The base class records the dialog's authored size so
 * SetWidth and SetHeight grow it per extra item. It can copy objects into ReparentContainer at the
 * same screen spot even when that container renders through another camera. Closing notifies the
 * GameManager and then asks it to try starting a train station upgrade.
 */
using UnityEngine;

public abstract class UpgradeComplete : PopupController {

	public GUIEventTarget ClickableDarken;
	public GUIEventTarget ClickableClose;
	public GameObject ExpandingDialog;
	public GameObject OKButton;
		
	public GameObject UnlockedItemContainer;
	public float UnlockedItemSpacing;

	public int MaxItemsPerRowInPortrait;
	public int ExpandAfterInLandscape;

	public GameObject UnlockedItemPrefab;

	public GameObject HighlightContainer;
	public UILabel HighlightLabel;

	public GameObject ReparentContainer;
	// View Container to grab the position, from where we need to animate the item
	public GameObject CardAnimationTarget;
	// The one item is animating (like the card for gun plane unlock) and needs a tween action. This is the game object we have to grab
	public GameObject CardAnimationTweenTarget;
	public float CardAnimationTweenSize;
	protected Camera ReparentCamera;
	protected Camera CurrentCamera;

	private int originalDialogWidth;
	private int originalDialogHeight;

	protected override void Start () {
		ReparentCamera = Helpers.FindComponentInParent<Camera>(ReparentContainer);
		CurrentCamera = gameObject.GetComponentInChildren<Camera>();
		if(ReparentCamera != null && ReparentCamera == CurrentCamera) {
			ReparentCamera = null;
		}

		// The authored size is captured before base.Start and Close run, so later resizes always
		// add to the original size instead of to an already expanded one.
		originalDialogWidth = ExpandingDialog.GetComponent<UIWidget>().width;
		originalDialogHeight = ExpandingDialog.GetComponent<UIWidget>().height;
	
		base.Start();
		
		this.SetEventHandler(ClickableDarken, new GUIEventHandler(OnClickClose));
		this.SetEventHandler(ClickableClose, new GUIEventHandler(OnClickClose));
		
		Close(false, null, true);
		
		if(GameManager.instance != null) {
			GameManager.instance.OnOrientationChange += HandleOnOrientationChange;
		}
	}
	
	protected void OnDestroy() {
		if(GameManager.instance != null) {
			GameManager.instance.OnOrientationChange -= HandleOnOrientationChange;
		}
	}
	

	protected void SetWidth(int extraItems) {
		// The spacing is cast to int before multiplying. With width 400, spacing 120.7 and 2 extra
		// items, the result is 400 + 120·2 = 640.
		int width = originalDialogWidth + (int)UnlockedItemSpacing * extraItems;
		ExpandingDialog.GetComponent<UIWidget>().width = width;
	}
	
	protected void SetHeight(int extraItems, float overrideSpacing = 0) {
		// An overrideSpacing of 0 falls back to UnlockedItemSpacing. With height 300, override 0,
		// spacing 90 and 3 extra items, the result is 570.
		int height = originalDialogHeight + (int)(overrideSpacing != 0 ? overrideSpacing : UnlockedItemSpacing) * extraItems;
		ExpandingDialog.GetComponent<UIWidget>().height = height;
	}

	/// <summary>
	/// Returns a new copy parented under ReparentContainer and leaves the original untouched. With
	/// a separate camera, the copy's world position is converted to screen space and back through
	/// the other camera, so it appears over the original.
	/// </summary>
	protected GameObject ReparentObject(GameObject obj) {
		GameObject bright = Helpers.InstantiateToParent(obj, ReparentContainer);
		
		if(ReparentCamera != null) {
			// Reposition on matching position between cameras
			bright.transform.position = ReparentCamera.ScreenToWorldPoint(CurrentCamera.WorldToScreenPoint(obj.transform.position));
		}
		
		return bright;
	}

	#region implemented abstract members of GUIController
	protected override void OnOpen () {
		AddUnlockedObjects();
	}
	
	protected override void OnClose () {
		if(GameManager.instance != null) {
			GameManager.instance.NotifyClick(null, "upgrade-complete-closed");
		}
	}
	
	protected abstract void AnimateUnlockedObjects();
	
	protected abstract void AddUnlockedObjects();
	protected abstract void ClearUnlockedObjects();
	
	protected abstract void UpdateLayout(bool portrait);
	#endregion
	
	protected void UpdateLayout() {
		// Only the two portrait orientations count as portrait; every other value, including face
		// up or down, is treated as landscape.
		bool portrait = UnityEngine.Screen.orientation == UnityEngine.ScreenOrientation.Portrait || UnityEngine.Screen.orientation == UnityEngine.ScreenOrientation.PortraitUpsideDown;
		UpdateLayout(portrait);
	}
	
	private void HandleOnOrientationChange(ScreenOrientation changed,object args) {
		if (!isOpen) return;
		
		// The active check skips layout when the orientation event arrives while this object is
		// inactive in the hierarchy.
		if(gameObject.activeSelf) {	// When timings are bad we get the new orientation beforetime when this ui not active in hierachie
			UpdateLayout();
		}
	}
	
	private void OnClickClose(GUIEventTarget target, string eventType) {
		// Items are animated before Close so subclasses can start their tweens while the dialog
		// still exists.
		AnimateUnlockedObjects();
		Close(true, null, true);

		GameManager.instance.TryStartTrainStationUpgrade();
	}
}
