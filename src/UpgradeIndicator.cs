/*
 * Countdown badge over a building or map tile for upgrades, healing and raid-site cooldowns. Start
 * picks an icon from the type, and LateUpdate polls the remaining milliseconds from the model
 * through GetNewTime. When the remaining time jumps down by more than two seconds, the displayed
 * value runs down over two seconds instead of jumping. The indicator destroys itself once the time
 * reaches zero.
 */
using UnityEngine;

public class UpgradeIndicator : BuildingIndicator {

	public UISprite spriteIcon;
	public UILabel labelTime;
	
	protected UpgradeType type;
	protected long currentTime;
	protected float fastForwardSpeed;

	public MapTileView MapTile {
		get;
		set;
	}
	
	public void SetType(UpgradeType upgradeType) {
		this.type = upgradeType;
	}

	/// <summary>
	/// Snaps the shown time to the model on enable, so no catch-up animation starts from a stale
	/// value.
	/// </summary>
	void OnEnable() {
		long newTime = GetNewTime();

		this.currentTime = newTime;
	}
	
	// Use this for initialization
	protected override void Start () {
		base.Start();

		switch(type) {
		case UpgradeType.Building:
			spriteIcon.spriteName = "ui_icon_building_upgrade_timer";
			break;
		case UpgradeType.Guard:
			spriteIcon.spriteName = "ui_icon_raider_upgrade_timer";
			break;
		case UpgradeType.Troop:
			spriteIcon.spriteName = "ui_icon_guard_upgrade_timer";
			break;
		case UpgradeType.AbilityUpgrading:
			var ability = Building.model.Town.Player.GetBattleAbilityUpgrading();
			spriteIcon.spriteName = Helpers.GetAbilityUpgradeSpriteName(ability.Type);
			spriteIcon.MakePixelPerfect();
			break;
		case UpgradeType.Recovering:
			spriteIcon.spriteName = "ui_icon_medicinewagon_timer";
			break;
		case UpgradeType.HorseRaidsiteCooldown:
			spriteIcon.spriteName = "ui_icon_map_mission_type_3";
			spriteIcon.MakePixelPerfect();
			break;
		case UpgradeType.CowRaidsiteCooldown:
			spriteIcon.spriteName = "ui_icon_map_mission_type_2";
			spriteIcon.MakePixelPerfect();
			break;
		}
	}

	protected override void LateUpdate() {
		base.LateUpdate();
		
		long newTime = GetNewTime();

		// A catch-up starts only when none is running and the drop exceeds 2000 ms. For a shown
		// 60000 and a new 20000, the diff is 40000 and the speed is 20000 ms per second, so a 0.5
		// s frame removes 10000 ms.
		if(this.currentTime > 0 && fastForwardSpeed == 0) {
			float maxUiTimeSpeedupTime = 2;
			long timeDiff = this.currentTime - newTime;
			if(timeDiff > maxUiTimeSpeedupTime*1000) {
				this.fastForwardSpeed = timeDiff / maxUiTimeSpeedupTime;
			}
		}

		if(fastForwardSpeed > 0) {
			currentTime -= (long)(fastForwardSpeed * Time.deltaTime);
			// The value is clamped to the model time when it overshoots, which ends the catch-up.
			if(currentTime <= newTime) {
				currentTime = newTime;
				fastForwardSpeed = 0;
			}
		}
		else {
			currentTime = newTime;
		}
	
		if(currentTime > 0) {
			this.labelTime.text = Helpers.FormatTime2ofDHMS(System.TimeSpan.FromMilliseconds((double)currentTime));
		}
		else {
			// A non-positive time removes the badge, including for types that GetNewTime does not
			// handle.
			Destroy(this.gameObject);
		}
	}
	
	/// <summary>
	/// Returns milliseconds left. Types without a case, and a missing guard or upgrading ability,
	/// yield 0.
	/// </summary>
	private long GetNewTime() {
		long time = 0;
		
		switch(type) {
		case UpgradeType.Building:
			time = Building.model.BuildTime;
			break;
		case UpgradeType.Guard:
			if(Building.model.Guard != null)
			{
				time = Building.model.Guard.BuildTime;
			}
			break;
		case UpgradeType.AbilityUpgrading:
			var ability = Building.model.Town.Player.GetBattleAbilityUpgrading();
			if(ability != null)
			{
				time = ability.UpgradeTime;
			}
			break;
		case UpgradeType.Recovering:
			time = Building.model.Town.Player.Troops.TotalHealingTime;
			break;
		case UpgradeType.CowRaidsiteCooldown:
		case UpgradeType.HorseRaidsiteCooldown:
			time = MapTile.tileModel.GetRaidSiteCoolDownLeft();
			break;
		}

		return time;
	}

	protected override void OnClick (GUIEventTarget target, string eventType)
	{
		
	}
}
