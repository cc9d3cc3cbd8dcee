/*
 * Shows the remaining raid time as minutes and seconds and makes it blink once time runs low.
 * SetEnabled resets the colours and alpha tweens and switches the object on or off, forcing it off
 * while the attacker is still in the tutorial. Update then recomputes the time each frame while
 * Enabled is set and a town and the raid logic exist.
 */
using UnityEngine;
using WestModel;

public class BattleTimer : MonoBehaviour
{
	public UILabel BattleTimerSeconds;
	public UILabel BattleTimerMinutes;
	public UILabel BattleTimerSeparator;
	public TweenAlpha BattleTimerSecondsTween;
	public TweenAlpha BattleTimerMinutesTween;
	public TweenAlpha BattleTimerSeparatorTween;
	public Color BattleTimerAlertColor;
	public Color BattleTimerNormalColor;
	public int BattleTimerAlertTime;

	 private TownModel town;

	public bool Enabled
	{
		get;
		protected set;
	}

	private bool tweenStarted;
	
	public void SetEnabled(bool enabled, TownModel town)
	{	
		// A tutorial step of zero or more counts as a tutorial in progress.
		if(town != null && town.Player != null && town.Player.Attacker != null && town.Player.Attacker.GetTutorialStep() >= 0)
		{
			enabled = false;
		}
		
		this.BattleTimerSecondsTween.enabled = false;
		this.BattleTimerMinutesTween.enabled = false;
		this.BattleTimerSeparatorTween.enabled = false;
		this.BattleTimerSeconds.color = BattleTimerNormalColor;
		this.BattleTimerMinutes.color = BattleTimerNormalColor;
		this.BattleTimerSeparator.color = BattleTimerNormalColor;
		tweenStarted = false;
		this.town = town;
		this.Enabled = enabled;
		this.gameObject.SetActive(enabled);
	}
	
	/// <summary>
	/// Freezes the labels but leaves the object visible.
	/// </summary>
	public void StopUpdate()
	{
		this.Enabled = false;
	}
	
	void Update()
	{
		if(this.Enabled && GameManager.instance != null && GameManager.instance.modelManager.RaidLogic != null && town != null)
		{
			// Milliseconds left: battle length in ms minus the time since raid start; e.g. 180 s
			// with 150000 ms elapsed leaves 30000. BattleTimerAlertTime is compared in the same ms
			// unit.
			long timeleft = town.BattleTimeInSeconds * 1000 - (GameManager.instance.modelManager.Time - GameManager.instance.modelManager.RaidLogic.RaidStartTime);
			this.BattleTimerSeconds.text = Helpers.FormatTimeS(timeleft);
			this.BattleTimerMinutes.text = Helpers.FormatTimeM(timeleft);
			// tweenStarted makes the switch to alert colours and tweens happen only once per
			// SetEnabled.
			if(timeleft < this.BattleTimerAlertTime && !tweenStarted)
			{
				tweenStarted = true;
				this.BattleTimerSeconds.color = BattleTimerAlertColor;
				this.BattleTimerMinutes.color = BattleTimerAlertColor;
				this.BattleTimerSeparator.color = BattleTimerAlertColor;
				this.BattleTimerSecondsTween.enabled = true;
				this.BattleTimerMinutesTween.enabled = true;
				this.BattleTimerSeparatorTween.enabled = true;
			}
		}
	}
}
