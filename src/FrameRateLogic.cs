using UnityEngine;

/* Attached to a GameObject in order to manage Application.targetFrameRate.
 *
 * This is a singleton and can simply be attached to multiple scenes in the Unity editor,
 * just don't go into Play mode with multiple instances attached to the current scene.
 */
public class FrameRateLogic : MonoBehaviour {

	public static FrameRateLogic instance { get; private set; }

	/// <summary>
	/// The first instance survives scene loads; any later copy destroys its own GameObject before
	/// registering.
	/// </summary>
	void Awake() {
		if (FrameRateLogic.instance != null) {
			Destroy(gameObject);
			return;
		}

		DontDestroyOnLoad(gameObject);
		FrameRateLogic.instance = this;
	}

	void Update() {
		// Default is 30 fps; any moving camera, moving HUD, animating tutorial dialog or active
		// loading doors raises it to 60.
		bool shouldLowFPS = true;
		
		if (TownManager.instance != null && TownManager.instance.IsEnabled) {
			CameraController cameraController = TownManager.instance.cameraController;
			if (cameraController.inMotion) {
				shouldLowFPS = false;
			}
		}
		
		if (MapManager.instance != null && MapManager.instance.mapActive) {
			CameraController cameraController = MapManager.instance.cameraController;
			if (cameraController.inMotion) {
				shouldLowFPS = false;
			}
		}

		// Checked regardless of IsEnabled, since the HUD can animate while the town view is off.
		if (TownManager.instance != null && TownManager.instance.townView.hud != null) {
			if (TownManager.instance.townView.hud.IsInMotion) {
				shouldLowFPS = false;
			}
			if (TownManager.instance.townView.hud.tutorialDialog.Animating) {
				shouldLowFPS = false;
			}
		}
		
		if (Loading.instance != null && Loading.instance.doorsCamera.enabled) {
			shouldLowFPS = false;
		}

		Application.targetFrameRate = shouldLowFPS ? 30 : 60;
	}
}
