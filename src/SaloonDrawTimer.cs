/*
 * Saloon countdown display. While the saloon is upgrading, it shows the remaining build time
 * against the build duration. Otherwise it shows the recruit cooldown, easing large drops over
 * about two seconds. At zero, or when an instant deck is set, it shows the open-deck text and
 * empties the meter.
 */
using System;
using UnityEngine;
using WestModel;

public class SaloonDrawTimer : MonoBehaviour
{
	public UILabel DrawTime;

	public UISprite DrawMeter;

	public UISprite CompleteBG;

	private BuildingModel saloon;

	protected long currentTime;

	protected float fastForwardSpeed;

	public SaloonDrawTimer()
	{
	}

	public void Start()
	{
		long newTime = this.GetNewTime();
		this.currentTime = newTime;
	}

	/// <summary>
	/// Uses the saloon's BuildTime when it is nonzero. Otherwise it takes the recruit cooldown plus
	/// pending recruit time, capped at the cooldown duration. Example: 30000 plus 10000 with a
	/// duration of 36000 gives 36000.
	/// </summary>
	private long GetNewTime()
	{
		long newTime = 0L;
		if (this.saloon != null)
		{
			newTime = this.saloon.BuildTime;
		}
		if (newTime == 0L)
		{
			RecruitModel recruit = GameManager.instance.playerModel.Recruit;
			newTime = (long)Mathf.Min(recruit.CooldownTime + GameManager.instance.PendingRecruitTime.GetTotal(), recruit.CooldownDuration);
		}
		return newTime;
	}

	public void SetCollider(bool enable)
	{
		BoxCollider boxCollider = base.gameObject.GetComponent<BoxCollider>();
		if (boxCollider != null)
		{
			boxCollider.enabled = enable;
		}
	}

	public void Update()
	{
		if (base.gameObject != null && GameManager.instance != null && GameManager.instance.townModel != null && GameManager.instance.playerModel != null && GameManager.instance.playerModel.Recruit != null)
		{
			if (base.gameObject.activeSelf)
			{
				long buildTime = 0L;
				int buildDuration = 0;
				// The saloon is fetched lazily. Until the town model has one, Update returns
				// without touching the display.
				if (this.saloon == null)
				{
					this.saloon = GameManager.instance.townModel.GetBuilding(BuildingType.Saloon);
					if (this.saloon == null)
					{
						return;
					}
					if (this.CompleteBG != null)
					{
						this.CompleteBG.enabled = false;
					}
				}
				if (this.saloon != null)
				{
					buildTime = this.saloon.BuildTime;
					buildDuration = this.saloon.BuildDuration;
					if (this.CompleteBG != null)
					{
						this.CompleteBG.enabled = false;
					}
				}
				if (buildTime > 0L)
				{
					this.DrawTime.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds((double)buildTime));
					if (this.DrawMeter != null)
					{
						// InverseLerp from duration to 0 fills 0 at the start and 1 at zero time.
						// For example, a duration of 60000 with 15000 left fills 0.75.
						this.DrawMeter.fillAmount = Mathf.InverseLerp(buildDuration, 0f, buildTime);
					}
					if (this.CompleteBG != null && this.CompleteBG.enabled)
					{
						this.CompleteBG.enabled = false;
					}
				}
				else
				{
					RecruitModel recruit = GameManager.instance.playerModel.Recruit;
					long newTime = this.GetNewTime();
					// Fast-forward starts only when it is not already running and the shown time
					// exceeds the new time by more than 2000 ms. The speed makes the drop take two
					// seconds, so a 10000 ms drop runs at 5000 ms per second.
					if (this.currentTime > 0L && this.fastForwardSpeed == 0f)
					{
						float fastForwardTime = 2f;
						long timeDrop = this.currentTime - newTime;
						if (timeDrop > fastForwardTime * 1000f)
						{
							this.fastForwardSpeed = timeDrop / fastForwardTime;
						}
					}
					if (this.fastForwardSpeed > 0f)
					{
						this.currentTime -= (long)(this.fastForwardSpeed * Time.deltaTime);
						// The time is clamped at the target so it never undershoots, and then
						// fast-forward ends.
						if (this.currentTime <= newTime)
						{
							this.currentTime = newTime;
							this.fastForwardSpeed = 0f;
						}
					}
					else
					{
						this.currentTime = newTime;
					}
					if (this.DrawMeter != null)
					{
						// When a meter exists, currentTime is replaced by a fresh value here, so
						// the eased value is displayed only without a meter.
						this.currentTime = this.GetNewTime();
					}
					// Zero time, or any current instant deck, switches the display to the ready
					// state.
					if (this.currentTime != 0L && recruit.CurrentInstantDeckType == DeckName.None)
					{
						this.DrawTime.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds((double)this.currentTime));
						if (this.DrawMeter != null)
						{
							this.DrawMeter.fillAmount = Mathf.InverseLerp(recruit.CooldownDuration, 0f, this.currentTime);
						}
						if (this.CompleteBG != null && this.CompleteBG.enabled)
						{
							this.CompleteBG.enabled = false;
						}
					}
					else
					{
						if (this.DrawMeter != null)
						{
							this.DrawMeter.fillAmount = 0f;
						}
						this.DrawTime.text = LocalizationManager.GetText("LOC_OPENDECK", new object[0]);
						// The complete background turns on only when the whole HUD chain exists
						// and the recruit choose panel is active.
						if (TownManager.instance != null && TownManager.instance.townView != null && TownManager.instance.townView.hud != null && TownManager.instance.townView.hud.recruitChoose != null && TownManager.instance.townView.hud.recruitChoose.Active && this.CompleteBG != null && !this.CompleteBG.enabled)
						{
							this.CompleteBG.enabled = true;
						}
					}
				}
			}
		}
	}
}
