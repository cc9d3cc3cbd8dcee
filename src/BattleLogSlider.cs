/*
 * Drives a horizontal battle log that slides out over the town screen and lists raid results as
 * one bar per day. RefreshLog copies and sorts the player's raid results newest first and rebuilds
 * the day bars through AddBar, which places each bar further left by a running offset. It then
 * adds a filler bar and sizes the scroll clip and drag collider to MaxOpenDistance. Forced moves
 * jump straight to the end position, while toggle clicks run a chain of TweenPosition steps linked
 * by onFinished callbacks, with inTransition blocking clicks until the chain ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WestModel;
using System;

public class BattleLogSlider : MonoBehaviour
{
	//orientation settings
	public int ReservedForMapButton = 200;
	/// <summary>
	/// Extra width given to the clip region and drag collider beyond MaxOpenDistance; half of it
	/// also shifts their centre left.
	/// </summary>
	public float ScrollAreaOffSet = 40;
	/// <summary>
	/// Width of the edge zones where GetItemScale shrinks items; BattleLogSliderBar also uses it
	/// when padding its right end.
	/// </summary>
	public static int ScaleAreaSize = 50;
	/// <summary>
	/// Overshoot distance of the open bounce; day bars also add it to their right padding.
	/// </summary>
	public static int TweenLength = 10;

	//UI elements
	public GUIEventTarget clickableToggle;
	public UISprite toggleButton;
	public GameObject openPosition;
	public GameObject closePosition;
	public float openingSpeed;
	public UIScrollView scrollView;
	public GameObject sliderBarPrefab;
	public BoxCollider DragCollider;

	/// <summary>
	/// Overlap between neighbouring day bars: each bar advances offSet by its width minus this
	/// value.
	/// </summary>
	public int BarOverFlow = 15;

	//values
	private bool expanded;
	private float itemsLength;

	//sprites
	public string OpenSpriteName = "ui_battlelog_open";
	public string CloseSpriteName = "ui_battlelog_close";

	//update
	private List<RaidResultData> raidResults;//changed only when Refresh() is called
	private List<BattleLogSliderBar> bars;
	/// <summary>
	/// Filler bar that pads the row out to MaxOpenDistance; it is kept out of bars, so
	/// RefreshLogImages skips it and Clear destroys it separately.
	/// </summary>
	private BattleLogSliderBar emptyBar;
	/// <summary>
	/// Running leftward distance of the row, built up in AddBar and reset to zero by RefreshLog
	/// before the first bar.
	/// </summary>
	private int offSet;

	//flag to check if we are opening or closing for ending tween
	private bool inTransition;

	//event tracker, so we can reomve it when Coroutine.Stop was useled.
	private EventDelegate currentEventDelegate;

	/// <summary>
	/// Open x position in UI units: screen width divided by the pixel ratio, minus
	/// ReservedForMapButton; e.g. 1280 / 1 - 200 = 1080.
	/// </summary>
	public float MaxOpenDistance {
		get {
			return Screen.width / Helpers.GetPixelRatio () - ReservedForMapButton;
		}
	}

	void Awake ()
	{
		expanded = false;
		toggleButton.spriteName = OpenSpriteName;

	}

	/// <summary>
	/// Removes the subscription made in Start, provided GameManager still exists.
	/// </summary>
	public void OnDestroy ()
	{
		if (GameManager.instance != null)
			GameManager.instance.OnOrientationChange -= OrientationChange;
	}

	/// <summary>
	/// Only an open log is touched: it is rebuilt for the new screen width and tweened to the new
	/// MaxOpenDistance. The closed position does not depend on MaxOpenDistance.
	/// </summary>
	public void OrientationChange (ScreenOrientation changed, System.Object args)
	{

		DrillLog.Log ("Orientation");
		if (expanded) {
			Clear ();
			RefreshLog ();
			Vector3 target = new Vector3 (MaxOpenDistance, openPosition.transform.localPosition.y, openPosition.transform.localPosition.z);
			TweenPosition.Begin (this.gameObject, openingSpeed, target);
		}
	}

	void Start ()
	{
		if (GameManager.instance != null)
			GameManager.instance.OnOrientationChange += OrientationChange;
		this.clickableToggle.SetEventHandler (this.OnClickToggle, null/*no scope needs*/);
	}

	/// <summary>
	/// bars is only created by RefreshLog, so this needs a prior refresh; the filler bar is not in
	/// bars.
	/// </summary>
	public void RefreshLogImages ()
	{
		for (int i = 0; i < bars.Count; i++) {
			bars [i].RefreshLogImages ();
		}
	}

	/// <summary>
	/// Destroys every day bar and the filler bar; each bar's Clear runs first so its item objects
	/// are destroyed too.
	/// </summary>
	public void Clear ()
	{
		if(bars != null)
		{
			// clear previous data
			for(int i = 0; i < bars.Count; i++)
			{
				BattleLogSliderBar bar = bars[i];
				if(bar != null)
				{
					bar.Clear();
					Destroy(bar.gameObject);
				}
			}
			bars.Clear();
		}
		if(emptyBar != null)
		{
			// clear empty sell
			emptyBar.Clear();
			Destroy(emptyBar.gameObject);
			emptyBar = null;
		}
	}

	/// <summary>
	/// Instantiates one day bar under the scroll view, lets SetValues size it, then shifts it left
	/// by the running offSet. isEmpty passes null data, which turns the bar into a filler of
	/// forceWidth; such bars are returned but not stored in bars.
	/// </summary>
	private BattleLogSliderBar AddBar(int day, DateTime curDay, bool isEmpty = false, int forceWidth = 0)
	{
		GameObject newCell = Helpers.InstantiateToParent (sliderBarPrefab, scrollView.gameObject);
		newCell.name = "Day "+ day;
		BattleLogSliderBar item = newCell.GetComponent<BattleLogSliderBar> ();
		item.SetValues (isEmpty ? null : raidResults, scrollView, day, forceWidth, curDay, this);
		//position
		offSet += (item.Width - BarOverFlow);
		// offSet already includes this bar's width, so each bar spans from -offSet to -offSet +
		// Width and overlaps its right neighbour by BarOverFlow; e.g. bars 300 and 250 wide with
		// overflow 15 span -285..15 and -520..-270.
		Vector3 tmpposition = newCell.transform.localPosition;
		tmpposition.x -= offSet;
		newCell.transform.localPosition = tmpposition;
		if (!isEmpty)
			bars.Add (item);
		return item;
	}

	/// <summary>
	/// Space left between the built row and MaxOpenDistance, floored at zero; e.g. 824 - 500 = 324.
	/// </summary>
	private int GetEmptyBarLength ()
	{
		int res = 0;
		if (offSet > MaxOpenDistance)
			res = 0;
		else
			res = (int)MaxOpenDistance - offSet;
		return res;
	}

	private void AddEmptyBar ()
	{
		// Runs after all day bars, so the filler uses the final offSet and is itself placed left
		// of them.
		emptyBar = AddBar(-1, DateTime.UtcNow, true, GetEmptyBarLength());
	}


	/// <summary>
	/// Resizes the existing filler to the current gap without moving it; emptyBar must already
	/// exist from AddEmptyBar.
	/// </summary>
	private void SetEmptyBar ()
	{
		emptyBar.SetValues (null, scrollView, -1, GetEmptyBarLength (),  DateTime.UtcNow, this);
	}

	public List<RaidResultData> GetMockItems(int day)
	{
		return new List<RaidResultData>{
			new RaidResultData(){
				IsNew = true, RaidTargetEndTime = DateTime.Now.Millisecond, UsedTroops  = new List<CharacterType>(), InjuredTroops  = new List<CharacterType>(), ReplayGuid = "empty",
			},
			new RaidResultData(){
				IsNew = true, RaidTargetEndTime = DateTime.Now.Millisecond, UsedTroops  = new List<CharacterType>(), InjuredTroops = new List<CharacterType>(), ReplayGuid = "empty",
			},
			new RaidResultData(){
				IsNew = true, RaidTargetEndTime = DateTime.Now.Millisecond, UsedTroops  = new List<CharacterType>(), InjuredTroops  = new List<CharacterType>(), ReplayGuid = "empty",
			},
			new RaidResultData(){
				IsNew = true, RaidTargetEndTime = DateTime.Now.Millisecond, UsedTroops  = new List<CharacterType>(), InjuredTroops  = new List<CharacterType>(), ReplayGuid = "empty",
			},
			new RaidResultData(){
				IsNew = true, RaidTargetEndTime = DateTime.Now.Millisecond, UsedTroops  = new List<CharacterType>(), InjuredTroops  = new List<CharacterType>(), ReplayGuid = "empty",
			},
			new RaidResultData(){
				IsNew = true, RaidTargetEndTime = DateTime.Now.Millisecond, UsedTroops  = new List<CharacterType>(), InjuredTroops  = new List<CharacterType>(), ReplayGuid = "empty",
			},
			new RaidResultData(){
				IsNew = true, RaidTargetEndTime = DateTime.Now.Millisecond, UsedTroops  = new List<CharacterType>(), InjuredTroops  = new List<CharacterType>(), ReplayGuid = "empty",
			},
			new RaidResultData(){
				IsNew = true, RaidTargetEndTime = DateTime.Now.Millisecond, UsedTroops  = new List<CharacterType>(), InjuredTroops  = new List<CharacterType>(), ReplayGuid = "empty",
			},

		};
	}

	/// <summary>
	/// Rebuilds the whole row from the player's raid results. It returns early when GameManager or
	/// its player model is missing, leaving the old bars in place.
	/// </summary>
	public void RefreshLog ()
	{
		if (GameManager.instance == null || GameManager.instance.playerModel == null)
		{
			return;
		}

		// A copy is sorted, so the player model's list keeps its own order.
		raidResults = new List<RaidResultData>(GameManager.instance.playerModel.RaidResults);
		raidResults.Sort (
			delegate(RaidResultData a, RaidResultData b)
			{
				//reverted order, newer in the begining
				return b.RaidTargetEndTime.CompareTo(a.RaidTargetEndTime);
			}
		);

		// Must run before bars is replaced, since Clear destroys the objects held in the old list.
		this.Clear ();

		bars = new List<BattleLogSliderBar>();
		this.scrollView.ResetPosition ();

		//time
		var lifetimeMs = GameManager.instance.playerModel.LifeTime;
		// LifeTime is in milliseconds and is scaled to ticks; raid end times get the same
		// conversion so the two subtract cleanly.
		var dtNow = new DateTime(lifetimeMs * TimeSpan.TicksPerMillisecond);

		// day holds the last age that got a bar. Results are newest first, so whole-day ages only
		// grow along the loop and each distinct age gets one bar: raids 0.5, 0.7 and 2.3 days old
		// floor to 0, 0, 2 and make bars for day 0 and day 2. A raid ending after dtNow floors
		// below zero and gets no bar, because day starts at -1.
		int day = -1;
		offSet = 0;

		for(int i = 0; raidResults.Count > i; i++)
		{
			DateTime raidEndTime = new DateTime(raidResults[i].RaidTargetEndTime * TimeSpan.TicksPerMillisecond);
			TimeSpan ts = dtNow - raidEndTime;
			int curday = Mathf.FloorToInt((float)ts.TotalDays);
			if (curday > day) {
				day = curday;
				AddBar (curday, dtNow, false, 0);
			}
		}
		// With no results a day -1 bar is still added; it receives an empty list rather than null,
		// so it shows the no-events label.
		if (raidResults.Count == 0) {
			AddBar (-1, dtNow);
		}
		// The filler goes last so GetEmptyBarLength sees every day bar's width.
		this.AddEmptyBar ();
		this.SetScrollArea ();
	}

	/// <summary>
	/// Centres the clip region and drag collider at -(MaxOpenDistance + ScrollAreaOffSet) / 2,
	/// using that sum as their width, so both span from that width left of the origin up to the
	/// origin; e.g. 824 and 40 give centre -432 and width 864.
	/// </summary>
	public void SetScrollArea ()
	{
		scrollView.panel.baseClipRegion = new Vector4 (-(MaxOpenDistance / 2 ) - ScrollAreaOffSet / 2, DragCollider.center.y, MaxOpenDistance + ScrollAreaOffSet, scrollView.panel.height);
		DragCollider.center = new Vector3 (-(MaxOpenDistance / 2 ) - ScrollAreaOffSet / 2, DragCollider.center.y, DragCollider.center.z);
		DragCollider.size = new Vector3 (MaxOpenDistance + ScrollAreaOffSet, DragCollider.size.y, DragCollider.size.z);
		scrollView.ResetPosition ();
	}

	/// <summary>
	/// Instant open; does nothing when the log is already expanded.
	/// </summary>
	public void Open ()
	{
		if(!expanded)
		{
            RefreshLog();
			OpenBar (true);
			expanded = true;
		}
	}

	/// <summary>
	/// Instant close; unlike Open it runs even when already closed, and it always rebuilds the log
	/// first.
	/// </summary>
	public void Shrink ()
	{
        RefreshLog();
        CloseBar(true);
        expanded = false;
	}

	/// <summary>
	/// Closes the bar with a closing effect.
	/// </summary>
	/// <param name="force">If set to <c>true</c> skip all tweenin process and immediately show/hide BattleLog.</param>
	protected void CloseBar(bool force)
	{
		// Cleared at the end of the instant branch, or by OnCloseEndEffect after the tween.
		inTransition = true;
		//allways while close the element HUD are not initialized
		if (force && TownManager.instance != null && TownManager.instance.townView != null && TownManager.instance.townView.hud != null)
		{
			// force only takes effect when the town HUD exists; otherwise the tweened branch runs.
			// Any running TweenPosition is destroyed so it cannot keep moving the panel after the
			// jump.
			TweenPosition tween = this.gameObject.GetComponent<TweenPosition>();
			// remove tween
			if (tween != null)
				GameObject.Destroy(tween);
			
			// close immediatelly
			TownManager.instance.townView.hud.clickableSaloonDrawTimer.gameObject.SetActive(true);
			TownManager.instance.townView.hud.clickableTownCardManagement.gameObject.SetActive(true);
			TownManager.instance.townView.hud.clickableBattleCardManagement.gameObject.SetActive(true);
			this.gameObject.transform.localPosition = closePosition.transform.localPosition;
			this.toggleButton.spriteName = OpenSpriteName;
			this.scrollView.gameObject.SetActive (false);
			inTransition = false;
		}
		else
		{
			// Tweens to x = -toggleButton.width at the closed y and z, and OnCloseEndEffect then
			// finishes at closePosition. Add appends to onFinished rather than replacing it.
			TweenPosition tween = TweenPosition.Begin(this.gameObject, openingSpeed, new Vector3((0 - this.toggleButton.width), closePosition.transform.localPosition.y, closePosition.transform.localPosition.z));

			tween.method = UITweener.Method.EaseInOut;
			currentEventDelegate = EventDelegate.Add(tween.onFinished, new EventDelegate.Callback(OnCloseEndEffect));
		}
	}

	/// <summary>
	/// Opens the bar with open and close effect in after each other 2 tweens.
	/// </summary>
	/// <param name="force">If set to <c>true</c> immediately cut all effects and shows the log.</param>
	protected void OpenBar(bool force)
	{
		// Marks new raid results as viewed through the model command before they are shown.
		inTransition = true;
		if (GameManager.instance.playerModel.HasNewRaidResults) {
			SetRaidResultsAsViewedCommand cmd = new SetRaidResultsAsViewedCommand (GameManager.instance.playerModel);

			DrillModelCommandRespond res = GameManager.instance.modelManager.ExecuteCommand(cmd) as DrillModelCommandRespond;
			DrillModelResult result = res.GetModelResult ();
		}

		//hide some hud buttons
		TownHUD hud = TownManager.instance.townView.hud;
		hud.clickableSaloonDrawTimer.gameObject.SetActive (false);
		hud.clickableBattleCardManagement.gameObject.SetActive (false);
		hud.clickableTownCardManagement.gameObject.SetActive (false);

		// on click open
		Vector3 finalPosition = new Vector3((0 - this.toggleButton.width), openPosition.transform.localPosition.y, openPosition.transform.localPosition.z);
		if (force) {
			this.toggleButton.spriteName = CloseSpriteName;
			this.scrollView.gameObject.SetActive (true); // show the scroll manually, no effect
			finalPosition = new Vector3 (MaxOpenDistance, openPosition.transform.localPosition.y, openPosition.transform.localPosition.z);

			// A leftover tween is destroyed so it cannot pull the panel away from the position it
			// jumped to.
			TweenPosition tween = this.gameObject.GetComponent<TweenPosition>();
			// remove tween
			if (tween != null)
				GameObject.Destroy(tween);
			this.gameObject.transform.localPosition = finalPosition;
			inTransition = false;
		}
		else
		{
			//open
			TweenPosition tween = TweenPosition.Begin(this.gameObject, 0.05f, finalPosition);
			tween.method = UITweener.Method.EaseInOut;
			// Set replaces any existing onFinished callbacks with OnOpenStartEffectEnd.
			currentEventDelegate = EventDelegate.Set(tween.onFinished, new EventDelegate.Callback(OnOpenStartEffectEnd));
		}
	}

	/// <summary>
	/// Waits until the end of the frame, then removes the given callback from the panel's
	/// TweenPosition. The removal therefore happens after the onFinished call that started this
	/// coroutine has returned.
	/// </summary>
	public IEnumerator DelayedDelegateRemove(EventDelegate callBack)
	{
		yield return new WaitForEndOfFrame();
		TweenPosition tween = this.gameObject.GetComponent<TweenPosition>();
		if (tween != null && callBack != null)
		{
			tween.onFinished.Remove(callBack);
		}
	}

	/// <summary>
	/// Second open step: switches the sprite, shows the scroll view, then slides to MaxOpenDistance
	/// over openingSpeed.
	/// </summary>
	protected void OnOpenStartEffectEnd()
	{
		this.toggleButton.spriteName = CloseSpriteName;
		this.scrollView.gameObject.SetActive (true); // show the scroll manually, no effect
		Vector3 finalPosition = new Vector3(MaxOpenDistance, openPosition.transform.localPosition.y, openPosition.transform.localPosition.z);


		// UITweener.current is the tween whose onFinished is firing. Begin on the same object
		// reuses that component, so clearing its callbacks first stops this handler from firing
		// again when the restarted tween finishes.
		UITweener.current.onFinished.Clear ();
		TweenPosition tween = TweenPosition.Begin(UITweener.current.gameObject, this.openingSpeed, finalPosition);
		tween.method = UITweener.Method.EaseInOut;
		StartCoroutine(DelayedDelegateRemove(currentEventDelegate));
		// The chain continues with OnOpenEndEffectStart when the slide finishes.
		currentEventDelegate = EventDelegate.Set(tween.onFinished, new EventDelegate.Callback(OnOpenEndEffectStart));
	}

	/// <summary>
	/// Bounce out: moves TweenLength further right over 0.1 s from wherever the slide ended, e.g.
	/// 824 to 834.
	/// </summary>
	protected void OnOpenEndEffectStart()
	{
		Vector3 target = UITweener.current.gameObject.transform.localPosition;
		UITweener.current.onFinished.Clear ();
		TweenPosition tween1 = TweenPosition.Begin(UITweener.current.gameObject, 0.1f, new Vector3(target.x + TweenLength, target.y, target.z));
		tween1.method = UITweener.Method.EaseOut;
		StartCoroutine(DelayedDelegateRemove(currentEventDelegate));

		currentEventDelegate = EventDelegate.Add(tween1.onFinished, new EventDelegate.Callback(OnOpenEndEffectEnd));
	}

	/// <summary>
	/// Bounce back by TweenLength over 0.1 s, e.g. 834 to 824. This ends the chain: no new callback
	/// is set, and inTransition is cleared as soon as this last tween starts.
	/// </summary>
	protected void OnOpenEndEffectEnd()
	{
		Vector3 target = UITweener.current.gameObject.transform.localPosition;

		// Close effect
		TweenPosition tween1 = TweenPosition.Begin(UITweener.current.gameObject, 0.1f, new Vector3(target.x - TweenLength, target.y, target.z));
		tween1.method = UITweener.Method.EaseIn;
		StartCoroutine(DelayedDelegateRemove(currentEventDelegate));

		inTransition = false;
	}

	/// <summary>
	/// Last close step: a 0.05 s move to closePosition. The scroll view is hidden and the HUD
	/// buttons are restored at once, not after that move.
	/// </summary>
	protected void OnCloseEndEffect()
	{
		// close effect
		TweenPosition tweennew = TweenPosition.Begin(UITweener.current.gameObject, 0.05f, closePosition.transform.localPosition);

		tweennew.method = UITweener.Method.EaseOut;
		// set close action state
		this.toggleButton.spriteName = OpenSpriteName;
		this.scrollView.gameObject.SetActive (false);

		//show some hud buttons
		TownManager.instance.townView.hud.clickableSaloonDrawTimer.gameObject.SetActive(true);
		TownManager.instance.townView.hud.clickableTownCardManagement.gameObject.SetActive(true);
		TownManager.instance.townView.hud.clickableBattleCardManagement.gameObject.SetActive(true);

		StartCoroutine(DelayedDelegateRemove(currentEventDelegate));
		inTransition = false;
	}

	/// <summary>
	/// Ignores clicks during any transition or while the tutorial runs. expanded flips right away,
	/// so while the tween plays it holds the target state.
	/// </summary>
	protected void OnClickToggle(GUIEventTarget eventTarget, string eventType)
	{
		if(inTransition || TutorialLogic.instance.Running)
			return;
		
		if(!expanded)
		{
			OpenBar(false);
		}
		else
		{
			CloseBar(false);
		}
		expanded = !expanded;
	}

	/// <summary>
	/// Shrinks items near both edges of the open area. In the left zone, x from 0 to ScaleAreaSize
	/// maps to 0.4 to 1, e.g. x 25 gives 0.7 and negative x gives 0.4. The right zone begins at
	/// MaxOpenDistance - toggleButton.width - 40; past it the scale falls from 1 to 0.4 over
	/// ScaleAreaSize, e.g. 25 past gives 0.7. Between the zones the scale is 1.
	/// </summary>
	public float GetItemScale (Vector3 screenPos)
	{
		
		float scale = 1f;
		if (screenPos.x < ScaleAreaSize) {
			return Mathf.Lerp (0.4f, 1f, Mathf.Clamp (screenPos.x, 0, ScaleAreaSize) / ScaleAreaSize );
		} else if (screenPos.x > MaxOpenDistance - this.toggleButton.width - 40) {
			return 1f - Mathf.Lerp (0f, 0.6f, Mathf.Clamp (screenPos.x - (MaxOpenDistance - this.toggleButton.width - 40), 0, ScaleAreaSize) / ScaleAreaSize );
		}
		return scale;
	}
}
