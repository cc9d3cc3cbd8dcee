using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Root of a news issue prefab: the issue's articles in their order on the front page.
/// </summary>
public class NewsIssueView : MonoBehaviour
{
	public List<NewsItem> NewsItems = new List<NewsItem>();
}
