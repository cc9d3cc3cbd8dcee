using UnityEngine;

/// <summary>
/// One article in the news issue prefab; its texts come from "LOC_NEWS_&lt;ArticleNumber&gt;_..." keys.
/// Link holds the link target; Facebook and Twitter links carry two parts split by ';'.
/// </summary>
public class NewsItem : MonoBehaviour
{
	public int ArticleNumber;
	public string Link;
	public NewsLinkType LinkType;
	public UISprite MediumImage;
	public GameObject NewMarker;
}
