/*
 * News-building indicator that sets the colour and visibility of its newspaper, glow and halo
 * sprites in each LateUpdate. An uncollected reward for the latest issue wins over unread updated
 * articles. If neither applies, or the tutorial is running, the sprites are hidden and
 * base.LateUpdate is skipped. Clicking opens the news window when no tutorial is running.
 */
using UnityEngine;

public class NewsIndicator : BuildingIndicator {
	public UISprite Glow;
	public UISprite Halo;
	public UISprite NewsPaper;

	public Color UnCollected;
	public Color UnRead;

	protected override void Start() {
		base.Start();

		this.gameObject.SetActive(true);
	}

	protected override void LateUpdate() {
		// True when the tutorial is not running.
		var tutorialRunning = !TutorialLogic.instance.Running;

		if (GameManager.instance.playerModel.GetLatestRewardedNewsIssue() != GameManager.instance.gameEconomyData.GetLatestNewsIssue() && GameManager.instance.gameEconomyData.NewsIssues.Count > 0 && tutorialRunning && GameManager.instance.gameEconomyData.GetLatestNewsIssueReward() != 0) {
			Glow.color = UnCollected;
			Halo.color = UnCollected;
			
			NewsPaper.gameObject.SetActive(true);
			Glow.gameObject.SetActive(true);
			Halo.gameObject.SetActive(true);

			base.LateUpdate();
		}
		else if(GameManager.instance.HasUnreadUpdatedArticles() && tutorialRunning) {
			Glow.color = UnRead;
			Halo.color = UnRead;

			NewsPaper.gameObject.SetActive(true);
			Glow.gameObject.SetActive(true);
			Halo.gameObject.SetActive(true);

			base.LateUpdate();
		}
		else {
			NewsPaper.gameObject.SetActive(false);
			Glow.gameObject.SetActive(false);
			Halo.gameObject.SetActive(false);
		}
	}
	protected override void OnClick(GUIEventTarget target, string eventType) {
		if(!TutorialLogic.instance.Running) {
			TownManager.instance.townView.hud.News.Open(true);
		}
	}
}
