/*
 * Requests a posse leaderboard, shows a loading indicator while it waits, and fills a scroll view
 * with pooled score lines. GetPosseLeaderboard runs one request at a time. The request goes over
 * SignalR or, when offline mode is forced, to a delayed local generator. Both paths end in
 * OnPosseLeaderboard, which unpacks the nested JSON and passes the entries to CreateHighScoreList.
 * Lines come from a ComponentPool and go back to it in ClearHighScoreList, which also runs when
 * the component is disabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JsonFx.Json;


public class PosseLeaderboardList : MonoBehaviour 
{
	public GameObject LeaderboardLinePrefab;
	public GameObject HighScoreContainer;
	public GameObject ListStartPosition;
	public float LineHeight;
	public GameObject LoadingPrefab;

	/// <summary>
	/// Lines now on screen; null until the first list is built and again after each clear.
	/// </summary>
	private List<HighScoreLine> HighScoreLines;
	/// <summary>
	/// Created on the first CreateHighScoreList call, so its capacity comes from that call's
	/// maxItems.
	/// </summary>
	private ComponentPool<HighScoreLine> LinePool;

	/// <summary>
	/// Set when a request starts and cleared in OnPosseLeaderboard; while it is set, further
	/// GetPosseLeaderboard calls return at once.
	/// </summary>
	private bool waitingResults = false; // Wait for results
	private PosseLoading loading;
	
	/// <summary>
	/// Number of entries requested from the server, generated offline and drawn on screen.
	/// </summary>
	private int itemCount = 50;

	public void OnDisable()
	{
		// Returns the lines to the pool so a re-enabled list starts empty; results that arrive
		// while disabled are dropped in OnPosseLeaderboard.
		ClearHighScoreList();
	}
	
	public void GetPosseLeaderboard(string leaderboard)
	{
		if(this.waitingResults)
		{
			return;
		}

		GameObject instance = Helpers.InstantiateToParent(LoadingPrefab, HighScoreContainer);
		instance.transform.position = ListStartPosition.transform.position;

		this.loading = instance.GetComponent<PosseLoading>();
		this.loading.SetInfo(LocalizationManager.GetText("LOC_POSSE_SEARCHING"));
		
		waitingResults = true;

		if(GameManager.instance.ForceOffline)
		{
			// Unity's Invoke finds FakeLeaderboard by its name as a string, so renaming that
			// method breaks this call without a compile error.
			Invoke("FakeLeaderboard", 2);
		}
		else
		{
			// Sends the board name and the count as strings; the reply JSON arrives in
			// OnPosseLeaderboard.
			SignalRClient.instance.RequestCommand("GetLeaderboard", leaderboard, itemCount.ToString(), new SignalREventHandler(this.OnPosseLeaderboard));
		}
	}

	// Fake the leaderboard since we don't have the backend
	protected void FakeLeaderboard()
	{
		// Generate fake entries
		WestModel.MessageSerializer serializer = GameManager.MessageSerializer;
		// Each entry holds a serialized posse entry in Details, the same nesting
		// OnPosseLeaderboard unpacks.
		List<BaseModel.LeaderboardEntry> entries= new List<BaseModel.LeaderboardEntry>();

		for(int i = 0; i < this.itemCount; i++)
		{
			WestModel.PosseLeaderboardEntry posseInfo = new WestModel.PosseLeaderboardEntry();
			posseInfo.Name = "Fake Posse " + (i + 1);
			BaseModel.LeaderboardEntry entry = new BaseModel.LeaderboardEntry();
			entry.Id = "fake";
			// With itemCount 50, i = 0 scores 50000 and i = 49 scores 1000.
			entry.Score = (this.itemCount - i) * 1000; // Get score to have posse order
			entry.Details = serializer.SerializeObject(posseInfo);
			entries.Add(entry);
		}

		// Send results
		this.OnPosseLeaderboard(serializer.SerializeObject(entries));
	}
	
	protected void OnPosseLeaderboard(string leaderboardResultJson)
	{
		// The flag is cleared and the indicator removed before any check, so a failed or ignored
		// reply still lets a new request start.
		this.waitingResults = false;
		
		if(this.loading != null)
		{
			Destroy(this.loading.gameObject);
		}
		
		// A pending SignalR error or an empty reply aborts; the error is cleared so it does not
		// also fail the next request.
		if(SignalRClient.instance.lastError != null || String.IsNullOrEmpty(leaderboardResultJson))
		{
			Debug.LogError("GetLeaderboard failed " + SignalRClient.instance.lastError);
			SignalRClient.instance.ClearError();
			return;
		}

		if(!this.enabled)
		{
			DrillLog.Log("ignoring leaderboard results");
			return;
		}
		
		WestModel.MessageSerializer serializer = GameManager.MessageSerializer;
		List<BaseModel.LeaderboardEntry> leaderboard = serializer.DeserializeObject<List<BaseModel.LeaderboardEntry>>(leaderboardResultJson);
		
		// Deserialize
		List<WestModel.PosseLeaderboardEntry> results = new List<WestModel.PosseLeaderboardEntry>();
		
		for(int i = 0; i < leaderboard.Count; ++i)
		{
			// Details holds the posse's own JSON; Id and Score are then copied over from the outer
			// leaderboard entry.
			WestModel.PosseLeaderboardEntry entry = serializer.DeserializeObject<WestModel.PosseLeaderboardEntry>(leaderboard[i].Details);
			entry.Id = leaderboard[i].Id;
			entry.Score = leaderboard[i].Score;
			results.Add(entry);
		}

		CreateHighScoreList(results, this.itemCount);
	}
	
	public void CreateHighScoreList(List<WestModel.PosseLeaderboardEntry> leaderboard, int maxItems)
	{
		if(LinePool == null)
		{
			// Capacity is maxItems + 1, for example 51 for the default 50, and stays fixed after
			// this first call.
			LinePool = new ComponentPool<HighScoreLine>(maxItems+1, LeaderboardLinePrefab, HighScoreContainer);
		}

		ClearHighScoreList();
		
		HighScoreLines = new List<HighScoreLine>();

		UIScrollView scrollView = HighScoreContainer.GetComponent<UIScrollView>();
		scrollView.ResetPosition();

		int position = 1;
		
		for(int i = 0; i < Mathf.Min(leaderboard.Count, maxItems); ++i)
		{
			WestModel.PosseLeaderboardEntry entry = leaderboard[i];

			GameObject highscore_line = LinePool.GetObject().gameObject;
			Vector3 pos = ListStartPosition.transform.localPosition;
			// Lines stack downward from the start marker: with LineHeight 40, the third line (i =
			// 2) sits 80 units below it.
			pos.y = pos.y -(i * LineHeight);
			highscore_line.transform.localPosition = pos;
			
			HighScoreLine line_script = highscore_line.GetComponent<HighScoreLine>();
			
			// Rank starts at 1 and follows list order, so entries must arrive sorted; Score is
			// truncated to int.
			line_script.SetValues(position, (int)entry.Score, entry.Name, entry.Id, false, true);
			
			HighScoreLines.Add(line_script);

			position++;
		}

		// Reset scroll
		scrollView.ResetPosition();
	}
	
	public void ClearHighScoreList()
	{
		if(this.HighScoreLines != null)
		{
			for(int i = 0; i < HighScoreLines.Count; i++)
			{
				HighScoreLine line_script = HighScoreLines[i];

				// Null entries are skipped instead of being pooled.
				if(line_script != null && LinePool != null)
				{
					this.LinePool.PutObject(line_script);
				}
			}

			HighScoreLines.Clear();
			// Nulling the list makes a second clear a no-op.
			HighScoreLines = null;
		}
	}
}
