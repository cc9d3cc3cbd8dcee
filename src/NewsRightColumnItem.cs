/*
 * Right-column news entry showing one article's image and localized title. Clicking it loads that
 * article into the paired UINewsItem.
 */
using UnityEngine;

public class NewsRightColumnItem : MonoBehaviour {
	public UISprite Image;
	public UILabel Title;
	public GUIEventTarget ClickableArea;

	private NewsItem newsItem;
	private UINewsItem uiNewsItem;

	/// <summary>
	/// SetNews must run before any click, because the handler reads the fields it sets.
	/// </summary>
	public void Start() {
		ClickableArea.SetEventHandler(OnClickIssue);
	}
	
	public void SetNews(UINews newsUI, NewsItem newsItem, UINewsItem uiNewsItem) {
		this.newsItem = newsItem;
		this.uiNewsItem = uiNewsItem;
		
		Image.atlas = newsItem.MediumImage.atlas;
		Image.spriteName = newsItem.MediumImage.spriteName;
		
		// Key example: article 5 reads LOC_NEWS_5_TITLE.
		Title.text = LocalizationManager.GetText("LOC_NEWS_" + newsItem.ArticleNumber + "_TITLE");
	}

	protected void OnClickIssue(GUIEventTarget target, string eventType) {
		uiNewsItem.SetContent(newsItem);
	}
}
