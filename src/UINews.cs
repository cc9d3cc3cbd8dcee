/*
 * Load replaces any earlier issue view with a new one built from the bundle prefab. It routes each
 * article's tap to the HUD article popup, updates the new-article markers and hides the loading
 * indicator. OnOpen may run the reward command, then updates the markers again from the player
 * model.
 */
using UnityEngine;
using WestModel;

/// <summary>
/// The newspaper: shows the issue loaded from the news bundle; tapping an article opens it in full.
/// Opening it collects the latest issue's diamond reward once.
/// </summary>
public class UINews : GUIController
{
	public GameObject loadingIndicator;
	public GameObject issueParent;
	public GUIEventTarget clickableClose;

	public NewsIssueView newsIssue { get; private set; }

	protected override void Start()
	{
		base.Start();
		Close(false);
		SetEventHandler(clickableClose, OnClickClose);
	}

	public void SetLoading(bool loading)
	{
		if (loadingIndicator != null)
		{
			loadingIndicator.SetActive(loading);
		}
	}

	public void Load(NewsPrefabResource resource)
	{
		// The previous issue is destroyed, so only one issue view sits under issueParent.
		if (newsIssue != null)
		{
			Destroy(newsIssue.gameObject);
		}
		newsIssue = Helpers.InstantiateToParent(resource.prefab, issueParent).GetComponent<NewsIssueView>();
		for (int i = 0; i < newsIssue.NewsItems.Count; i++)
		{
			// The variable is fresh on each pass, so each lambda captures its own article and not
			// the shared loop index.
			NewsItem item = newsIssue.NewsItems[i];
			SetEventHandler(item.GetComponent<GUIEventTarget>(), (target, eventType) => OnClickArticle(item));
		}
		SetIsNew();
		SetLoading(false);
	}

	/// <summary>
	/// Marks the articles not read yet.
	/// </summary>
	public void SetIsNew()
	{
		// Before any Load there is no issue, and the method returns without change.
		if (newsIssue == null)
		{
			return;
		}
		PlayerModel player = GameManager.instance.playerModel;
		for (int i = 0; i < newsIssue.NewsItems.Count; i++)
		{
			NewsItem item = newsIssue.NewsItems[i];
			if (item.NewMarker != null)
			{
				item.NewMarker.SetActive(!player.HasReadArticle(item.ArticleNumber));
			}
		}
	}

	protected override void OnOpen()
	{
		GameManager gm = GameManager.instance;
		int latestIssue = gm.gameEconomyData.GetLatestNewsIssue();
		// The reward runs only if the last rewarded issue differs from the latest, issues exist
		// and the latest reward is nonzero. For example, with 4 rewarded, 5 the latest and a
		// reward of 10, the command runs with Issue 5.
		if (gm.playerModel.GetLatestRewardedNewsIssue() != latestIssue && gm.gameEconomyData.NewsIssues.Count > 0 && gm.gameEconomyData.GetLatestNewsIssueReward() != 0)
		{
			GetNewsRewardCommand reward = new GetNewsRewardCommand(gm.playerModel);
			reward.Issue = latestIssue;
			gm.modelManager.ExecuteCommand(reward);
		}
		SetIsNew();
	}

	private void OnClickArticle(NewsItem item)
	{
		TownManager.instance.townView.hud.NewsItem.Open(item, this);
	}

	private void OnClickClose(GUIEventTarget target, string eventType)
	{
		Close(true);
	}
}
