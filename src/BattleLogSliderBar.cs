/*
 * Builds one day bar of the battle log and the raid items inside it. SetValues picks one of three
 * layouts: null data makes a filler of the forced width, an empty list shows a no-events label,
 * and otherwise the bar labels the day, keeps that day's raids through GetItems and lays out their
 * items. BattleLogSlider reads the resulting Width to place the next bar, and SetCollider sizes
 * the bar's hit box to it. Items get their edge scaling through GetItemScale, which defers to the
 * owning slider.
 */
using UnityEngine;
using System.Collections.Generic;
using WestModel;
using System;

public class BattleLogSliderBar : MonoBehaviour {
	public UISprite Bar;
	public UILabel Time;
	public UIDragScrollView ScrollView;
	public UIFont Font;
	public GameObject SliderItemPrefab;
	public int RightPadding = 15;
	public int Spacing = 10;
	public float itemYOffset = 40;
	public int Width {
		get;
		protected set;
	}

	private List<BattleLogItem> items;
	private List<RaidResultData> data;
	private DateTime currentDay;
	private BattleLogSlider parent;

	/// <summary>
	/// Sets the values.
	/// </summary>
	/// <param name="data">Data.</param>
	/// <param name="view">View.</param>
	/// <param name="day">Day.</param>
	/// <param name="forceWidth">Force width.</param>
	/// <param name="curDay">Current Day to measure part of day we belong to.</param>
	/// <param name="parent">Parent, is used when calculating the size of items.</param>
	public void SetValues(List<RaidResultData> data, UIScrollView view, int day, int forceWidth, DateTime curDay, BattleLogSlider parent)
	{
		// Clear comes first, so a bar that is set again destroys its old items.
		this.Clear();
		currentDay = curDay;
		this.items = new List<BattleLogItem>();
		// Filler width is the forced width plus RightPadding, raised to Bar.minWidth if smaller;
		// e.g. 324 + 15 = 339.
		int width = forceWidth + RightPadding;
		this.data = data;
		this.ScrollView.scrollView = view;
		this.parent = parent;
		if (data == null) {
			this.Time.text = string.Empty;
			this.Bar.width = width;
			if (width < this.Bar.minWidth) {
				this.Bar.width = this.Bar.minWidth;
				Width = this.Bar.width;
			} else {
				Width = width;
			}
		}
		else if(data.Count == 0)
		{
			this.Time.text = LocalizationManager.GetText("LOC_NO_EVENTS");
			// Label width plus its x position and RightPadding, also raised to Bar.minWidth if
			// smaller.
			int curwidth = (int)this.Time.printedSize.x + RightPadding + (int)Time.transform.localPosition.x;
			if (curwidth < this.Bar.minWidth) {
				this.Bar.width = this.Bar.minWidth;
				Width = this.Bar.width;
			} else {
				this.Bar.width = curwidth;
				Width = curwidth;
			}
		}
		else
		{
			if (day > 0)
				this.Time.text = LocalizationManager.GetText("LOC_TIME_AGO", day);
			else
				this.Time.text = LocalizationManager.GetText("LOC_TIME_TODAY");
			List<RaidResultData> items = this.GetItems (day);
			int barWidth = (int)Time.transform.localPosition.x + (int)Time.printedSize.x;
			int lastItemWidth = 0;
			// Items go from the oldest (last in the newest-first list) at the left to the newest
			// at the right. Each advances by Spacing and then by its own width: with the label
			// ending at 100, Spacing 10 and 60-wide items, they sit at 110 and 180 and the run
			// ends at 230.
			for(int i = items.Count - 1; i >= 0; i--)
			{
				GameObject newCell = Helpers.InstantiateToParent (SliderItemPrefab, ScrollView.gameObject);
				newCell.name = "i " + i;
				BattleLogItem item = newCell.GetComponent<BattleLogItem> ();
				item.SetValues (items[i], view, SliderItemPrefab, this);
				barWidth += Spacing;
				//position
				Vector3 tmpposition = newCell.transform.localPosition;
				tmpposition.y = this.itemYOffset;
				tmpposition.x += barWidth;
				newCell.transform.localPosition = tmpposition;
				barWidth += item.Width;
				lastItemWidth = item.Width;
				this.items.Add (item);
			}
			//recalculate the width of bars if the last is closer than 50 to the open postion
			int rightPadding = RightPadding;
			// When the rightmost item plus RightPadding and TweenLength exceeds ScaleAreaSize, the
			// padding grows by ScaleAreaSize - lastItemWidth + RightPadding + TweenLength; e.g.
			// 60, 15, 10 and 50 give 15 + 15 = 30, making the bar 260 wide.
			if (lastItemWidth != 0 && ((lastItemWidth + (RightPadding) + BattleLogSlider.TweenLength) > BattleLogSlider.ScaleAreaSize)) {
				rightPadding += BattleLogSlider.ScaleAreaSize - lastItemWidth +  RightPadding + BattleLogSlider.TweenLength;
			}
			this.Bar.width = barWidth + rightPadding;
			Width = this.Bar.width;
		}
		this.SetCollider ();
	}

	public void RefreshLogImages ()
	{
		for (int i = 0; i < items.Count; i++)
		{
			items [i].RefreshImage ();
		}
	}
		
	public void SetCollider ()
	{
		if (Bar.gameObject.GetComponent<Collider>() != null) {
			BoxCollider boxcollider = Bar.gameObject.GetComponent<Collider>() as BoxCollider;
			if (boxcollider != null) {
				boxcollider.size = new Vector3 (Width,boxcollider.size.y,boxcollider.size.z);
				// The centre is offset by half the width so the collider grows to the right from
				// the bar's origin.
				boxcollider.center = new Vector3 (Width / 2,boxcollider.center.y,boxcollider.center.z);
			}
		}
	}

	/// <summary>
	/// Keeps the raids whose whole-day age relative to currentDay equals day, using the same floor
	/// as RefreshLog so bars and buckets match; data must be non-null.
	/// </summary>
	public List<RaidResultData> GetItems (int day)
	{
		List<RaidResultData> filter = new List<RaidResultData>();
		for (int i = 0; i < data.Count; i++) {
			DateTime raidEndTime = new DateTime(data[i].RaidTargetEndTime * TimeSpan.TicksPerMillisecond);
			TimeSpan ts = currentDay - raidEndTime;
			int curday = Mathf.FloorToInt((float)ts.TotalDays);
			if (curday == day)
			{
				filter.Add(data[i]);
			}
				
		}
		return filter;
	}

	/// <summary>
	/// Destroys only the item objects; the label and bar sprite stay for reuse.
	/// </summary>
	public void Clear()
	{
		// clear previous data
		if(this.items != null)
		{
			for(int i = 0; i < this.items.Count; i++)
			{
				BattleLogItem item = this.items[i];
				if(item != null)
				{
					GameObject.Destroy(item.gameObject);
				}
			}
			this.items.Clear();
		}
	}

	public float GetItemScale (Vector3 screenPos) {
		return parent.GetItemScale (screenPos);
	}

}
