using UnityEngine;

/// <summary>
/// The loading screen with its doors. It stays up while the town and map scenes build, each step
/// counting one tick, and is hidden by GameManager once the town has loaded.
/// </summary>
public class Loading : MonoBehaviour
{
	public static Loading instance { get; protected set; }

	public Camera doorsCamera;

	public int Progress { get; protected set; }

	void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// Shows the screen again with the count started over, for a scene (re)load.
	/// </summary>
	public void Show()
	{
		Progress = 0;
		gameObject.SetActive(true);
		if (doorsCamera != null)
			doorsCamera.enabled = true;
	}

	public void Hide()
	{
		if (doorsCamera != null)
			doorsCamera.enabled = false;
		gameObject.SetActive(false);
	}

	public void TickProgress()
	{
		Progress++;
		DrillLog.Log("Loading progress " + Progress);
	}
}
