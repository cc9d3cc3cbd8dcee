/*
 * Shows the time left in a replayed raid. Each frame it checks that the game manager, model
 * manager, replay data and replay logic all exist. It then subtracts the elapsed replay time from
 * the raid's recorded length and writes the minutes and seconds labels.
 */
using UnityEngine;

public class ReplayTimer : MonoBehaviour
{
	public UILabel ReplayTimerSeconds;

	public UILabel ReplayTimerMinutes;

	public UILabel ReplayTimerSeparator;

	public ReplayTimer()
	{
	}

	public bool Enabled
	{
		get;
		protected set;
	}

	/// <summary>
	/// Enabled mirrors the requested state, and the game object is activated or deactivated along
	/// with it.
	/// </summary>
	public void SetEnabled(bool enabled)
	{
		this.Enabled = enabled;
		base.gameObject.SetActive(enabled);
	}

	private void Update()
	{
		if (base.enabled && GameManager.instance != null && GameManager.instance.modelManager != null && GameManager.instance.modelManager.ReplayData != null && GameManager.instance.modelManager.ReplayLogic != null)
		{
			long raidLength = GameManager.instance.modelManager.ReplayData.RaidEndTickTime - GameManager.instance.modelManager.ReplayData.RaidStartTickTime;
			// Example: a raid from tick 1000 to 61000 lasts 60000. With model time 20000 and
			// replay start 5000, 15000 has elapsed, leaving 45000.
			long time = raidLength - (GameManager.instance.modelManager.Time - GameManager.instance.modelManager.ReplayLogic.StartTime);
			this.ReplayTimerSeconds.text = Helpers.FormatTimeS(time);
			this.ReplayTimerMinutes.text = Helpers.FormatTimeM(time);
		}
	}
}
