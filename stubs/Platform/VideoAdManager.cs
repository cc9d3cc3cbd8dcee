// Stand-in for the video ad service: no ad is ever available.
public class VideoAdManager
{
	public void Init()
	{
	}

	public bool IsAdAvailable()
	{
		return false;
	}
}
