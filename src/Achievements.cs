/*
 * Lists the player's achievements as scrolling rows and lets the player claim finished ones.
 * Opening sorts the model's achievement list and builds one AchievementItem per entry, and closing
 * destroys them all. Any blackboard change refreshes every row. A successful claim swaps the row
 * for an animated copy. While that copy plays, SortItems rebuilds a row for the claimed
 * achievement and tweens every row into its sorted slot.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using WestModel;
using WestModel.Battle;


public class Achievements  : GUIController {
	public Clickable ClickableCancel, ClickableBG;
	public GameObject Container;
	protected List<AchievementItem> items;
	public GameObject ItemPrefab;
	public UIScrollView ScrollView;
	
	public GameObject BGPanel;

	/// <summary>
	/// Row i sits at y = StartPosition - i*LineHeight; with 100 and 80, the third row (i = 2) sits
	/// at -60.
	/// </summary>
	public int LineHeight;
	public int StartPosition;


	protected override void Start() {
		base.Start();
		SetEventHandler(ClickableCancel, OnCloseClick);
		SetEventHandler (ClickableBG, OnCloseClick);
		items = new List<AchievementItem>();
		// Every row is refreshed on any blackboard change, whatever key changed; the handler is
		// removed again in OnDestroy.
		GameManager.instance.playerModel.Blackboard.BlackboardChanged += HandleBlackboardChanged;
		Close(false);
	}

	void HandleBlackboardChanged (BlackboardEntryType changedType, string keyChanged)
	{
				
		if (items != null && items.Count > 0) {
			for (int i = 0; i < items.Count; i++) {
				items[i].UpdateValues();
			}
		}
	}

	public void OnDestroy() {
		// During teardown the game manager may already be destroyed, and then there is nothing to
		// unsubscribe from.
		if (GameManager.instance == null) {
			return;
		}
		
		GameManager.instance.playerModel.Blackboard.BlackboardChanged -= HandleBlackboardChanged;
	}
	protected override void OnOpen() {
		ScrollView.ResetPosition();

		// CreateItems appends to items without clearing it, so this relies on OnClose having
		// emptied the list.
		CreateItems();
		ScrollView.ResetPosition();
	}

	public void ClearItems() {
		if (items != null) {
			for (int i = 0; i < items.Count; i++) {
				if (items[i] != null){
					GameObject.Destroy(items[i].gameObject);
				}
			}
			items.Clear();
		}
	}

	/// <summary>
	/// Sorts the model's list in place, then creates rows only for achievements whose definition ID
	/// no existing row has. This is how a claimed achievement, whose row was removed from items,
	/// gets a new row in its claimed state.
	/// </summary>
	public void AddMissing() {
		List<Achievement> achieves = GameManager.instance.playerModel.AchievementManager.Achievements;

		achieves.Sort(delegate(Achievement a, Achievement b) {
			// bool.CompareTo puts false before true, so unclaimed achievements come first; among
			// them fewer remaining steps come first (3 left before 7 left), and ties and claimed
			// ones are ordered by definition ID.
			int completeComp = a.RewardClaimed.CompareTo(b.RewardClaimed); 
			if (completeComp == 0) {
				if (a.RewardClaimed) {
					return a.AchievementDefinitionID.CompareTo(b.AchievementDefinitionID);
				} else {
					int progressComp = (a.GetProgressTarget() - a.GetProgressStep()).CompareTo(b.GetProgressTarget() - b.GetProgressStep());
					if (progressComp == 0) {
						return a.AchievementDefinitionID.CompareTo(b.AchievementDefinitionID);
					} else {
						return progressComp;
					}
				}
			} else {
				return completeComp;
			}
		} );

		for (int i = 0; i < achieves.Count; i++) {
			bool alreadyHave = false;
			for (int j = 0; j < items.Count; j++) {
				if (items[j].Achievement.AchievementDefinitionID == achieves[i].AchievementDefinitionID) {
					alreadyHave = true;
					break;
				}
			}

			if (alreadyHave) {
				continue;
			}
			GameObject go = Helpers.InstantiateToParent(ItemPrefab, Container);
			// The new row is placed by its index in the full sorted list, and SortItems then
			// tweens every row to its slot among the rows it actually holds.
			go.transform.localPosition = new Vector3(0, - i*LineHeight + StartPosition);
			AchievementItem achievementItem = go.GetComponent<AchievementItem>();
			achievementItem.SetValues(achieves[i]);
			achievementItem.UpdateValues();
			achievementItem.ClickableClaim.SetEventHandler(OnClaimClick);
			items.Add(achievementItem);
			// New rows dip to 0.9 scale and back, to draw attention to them.
			StartCoroutine(PopNew(achievementItem));
		}
	}

	public void SortItems() {
		AddMissing();
		// Uses the same ordering as the achievement sort, so each row's slot matches the model's
		// order.
		items.Sort(delegate(AchievementItem a, AchievementItem b) {int completeComp = a.Achievement.RewardClaimed.CompareTo(b.Achievement.RewardClaimed); 
				if (completeComp == 0) {
					if (a.Achievement.RewardClaimed) {
						return a.Achievement.AchievementDefinitionID.CompareTo(b.Achievement.AchievementDefinitionID);
					} else {
						int progressComp = (a.Achievement.GetProgressTarget() - a.Achievement.GetProgressStep()).CompareTo(b.Achievement.GetProgressTarget() - b.Achievement.GetProgressStep());
						if (progressComp == 0) {
							return a.Achievement.AchievementDefinitionID.CompareTo(b.Achievement.AchievementDefinitionID);
						} else {
							return progressComp;
						}
					}
				} else {
					return completeComp;
				}
				} );

		for (int i = 0; i<items.Count; i++) {
			if (items[i]!= null) {
				// Each row glides to its new slot over 0.25 seconds rather than jumping.
				TweenPosition.Begin(items[i].gameObject,0.25f,new Vector3(0, - i*LineHeight + StartPosition));
			}
		}

	}

	protected override void OnClose() {
		// Destroying the rows here is what lets OnOpen rebuild them from scratch next time.
		ClearItems();
	}

	public void OnCloseClick(GUIEventTarget eventTarget, string eventType) {
		Close(true);
	}


	/// <summary>
	/// Builds a row for every achievement in sorted order, with no duplicate check; duplicates are
	/// avoided only because OnClose has cleared the list.
	/// </summary>
	void CreateItems() {
		List<Achievement> achieves = GameManager.instance.playerModel.AchievementManager.Achievements;

		// Sort achieves
		achieves.Sort(delegate(Achievement a, Achievement b) {
			int completeComp = a.RewardClaimed.CompareTo(b.RewardClaimed); 
			if (completeComp == 0) {
				if (a.RewardClaimed) {
					return a.AchievementDefinitionID.CompareTo(b.AchievementDefinitionID);
				} else {
					int progressComp = (a.GetProgressTarget() - a.GetProgressStep()).CompareTo(b.GetProgressTarget() - b.GetProgressStep());
					if (progressComp == 0) {
						return a.AchievementDefinitionID.CompareTo(b.AchievementDefinitionID);
					} else {
						return progressComp;
					}
				}
			} else {
				return completeComp;
			}
		} );

		for (int i = 0; i < achieves.Count; i++) {
			GameObject go = Helpers.InstantiateToParent(ItemPrefab, Container);
			go.transform.localPosition = new Vector3(0, - i*LineHeight + StartPosition);
			AchievementItem achievementItem = go.GetComponent<AchievementItem>();
			achievementItem.SetValues(achieves[i]);
			achievementItem.UpdateValues();
			achievementItem.ClickableClaim.SetEventHandler(OnClaimClick);
			items.Add(achievementItem);
		}
	}

	
	public void OnClaimClick(GUIEventTarget eventTarget, string eventType) {
		AchievementItem achievementItem = eventTarget.GetComponent<AchievementItem>();
		if(!achievementItem.Achievement.IsCompleted) {
			return;
		}

		// The command only names the achievement definition; the model decides whether the claim
		// is valid.
		ClaimAchievementCommand ca = new ClaimAchievementCommand(GameManager.instance.playerModel);
		ca.AchievementDefinitionID = achievementItem.Achievement.AchievementDefinitionID;
		// The row leaves items before the command runs; on failure it is added back at the end of
		// the list and a notification shows for 4 seconds.
		items.Remove(achievementItem);
		// The response is cast with 'as' and then used directly, so the command must return a
		// DrillModelCommandRespond.
		DrillModelCommandRespond response = GameManager.instance.modelManager.ExecuteCommand(ca) as DrillModelCommandRespond;
		DrillModelResult result = response.GetModelResult();
		if (result != DrillModelResult.OK) {
			items.Add(achievementItem);
			TownView view = TownManager.instance.townView;
			view.hud.SetNotification("LOC_ACHIEVEMENT_CANNOT_CLAIM", 4f);
		} else {
			// The copy lives under BGPanel and is not in items, so blackboard refreshes and
			// SortItems leave it alone while it animates.
			GameObject go = Helpers.InstantiateToParent(achievementItem.gameObject, BGPanel);
			go.transform.localPosition = achievementItem.gameObject.transform.localPosition;
			AchievementItem animatedAchievementItem = go.GetComponent<AchievementItem>();
			animatedAchievementItem.SetValues(achievementItem.Achievement);
			
			StartCoroutine(ClaimAnimation(animatedAchievementItem));
			GameObject.Destroy(achievementItem.gameObject);
		}
	}

	public IEnumerator PopNew(AchievementItem item) {
		// Unity reports a destroyed object as null, so the row is checked again after each wait in
		// case it was destroyed meanwhile.
		if (item == null) yield break;
		TweenScale.Begin(item.gameObject,0.25f,new Vector3(0.9f,0.9f,0.9f));
		yield return new WaitForSeconds(0.25f);

		if (item == null) yield break;
		TweenScale.Begin(item.gameObject,0.25f,Vector3.one);



	}

	/// <summary>
	/// Timeline: grow to 1.2 over 0.25 s, redraw as claimed and start fading at 0.4 per second,
	/// shrink back over 0.2 s, then tip 90 degrees about x over 0.2 s while SortItems rebuilds the
	/// list, and finally destroy the copy after 0.65 s in all, at about alpha 0.84.
	/// </summary>
	public IEnumerator ClaimAnimation(AchievementItem item) {

		TweenScale.Begin(item.gameObject,0.25f,new Vector3(1.2f,1.2f,1.2f));
		yield return new WaitForSeconds(0.25f);
		item.UpdateValues();
		item.FadeAway(0.4f);
		TweenScale.Begin(item.gameObject,0.2f,Vector3.one);
		yield return new WaitForSeconds(0.2f);
	
		TweenRotation.Begin(item.gameObject,0.2f,Quaternion.Euler(new Vector3(90f,0,0)));
		SortItems();
		yield return new WaitForSeconds(0.2f);
		GameObject.Destroy(item.gameObject);
	}

	
}
