/*
 * Shows this building's indicator icon only while the player can upgrade the Rally or Deployment
 * battle ability, the building is not under construction and no tutorial is running. Clicking it
 * opens the fort screen.
 */
using UnityEngine;
using WestModel;
using WestModel.Definitions;

public class AbilityIndicator : BuildingIndicator {
	public GameObject icon;

	protected override void LateUpdate() {
		if (Building != null &&
		    (Building.model.Town.Player.CanUgradeBattleAbility(BattleAbilityType.Rally) ||
		    Building.model.Town.Player.CanUgradeBattleAbility(BattleAbilityType.Deployment)) &&
		    !Building.model.IsBuilding() &&
		    !TutorialLogic.instance.Running) {
			icon.SetActive(true);
			// The base update runs only while the icon is visible, so a hidden indicator skips it.
			base.LateUpdate();
		} else {
			icon.SetActive(false);
		}
	}

	protected override void OnClick(GUIEventTarget target, string eventType) {
		Building.town.hud.fort.Open(true);
	}
}
