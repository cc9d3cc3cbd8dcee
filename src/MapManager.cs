/*
 * Owns the map's camera, base and view and switches the map on or off. Start goes back to the
 * Startup scene when no GameManager exists; otherwise it hides the map and runs CreateMap, which
 * builds the local player's map view, then restores or hides it. The static fields outlive the
 * component: SetEnabled records whether the map is showing, OnDestroy saves the camera target and
 * distance, and the next CreateMap restores them unless Reset cleared them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapManager : MonoBehaviour {
	
	private static bool returnToMap = false;
	private static Vector3 cameraTarget = Vector3.zero;
	private static float cameraDistance = 0;
	
	public bool mapActive { get; protected set; }
	
	public CameraController cameraController;
	

	public MapView mapView;
	public GameObject mapBase;
	public Vignetting vignetting;
	

	public bool Loaded { get; private set; }

	public static MapManager instance { get; protected set; }
	
	[HideInInspector]
	public TownHUD hud;

	private void Start() {
		if (GameManager.instance == null) {

			Application.LoadLevel("Startup");
			return;
		}

		instance = this;
		cameraController.TiltEnabled = true;
		
		cameraController.gameObject.SetActive(false);
		mapBase.SetActive(false);
		
		mapActive = false;

		StartCoroutine(CreateMap());
		// StartCoroutine runs CreateMap up to its first yield, so hud is assigned before the
		// coroutine resumes on a later frame.
		hud = GameObject.FindGameObjectWithTag("HUD").GetComponent<TownHUD>();

		DrillLog.Log("Created MapManager instance");
	}

	private void OnDestroy() {
		if (returnToMap) {
			cameraTarget = cameraController.target;
			cameraDistance = cameraController.distance;
		}
	}
	
	/**
	*	Forgets current map view
	*
	*/
	public static void Reset() {
		returnToMap = false;
		cameraTarget = Vector3.zero;
		cameraDistance = 0f;
	}
	
	/**
	*	Loads map
	*
	*/
	private IEnumerator CreateMap() {
		Loading.instance.TickProgress();
		yield return 0;

		// Create map view, local player only
		if (GameManager.instance.modelManager.VisitMode == BaseModel.VisitMode.None) {
			
			WestModel.PlayerModel playerModel = GameManager.instance.playerModel;
			mapView.SetModel(playerModel.Map);
			mapView.Init();

			Loading.instance.TickProgress();
			yield return 0;
			
			// Waits for the town, since SetEnabled(false) can update the town HUD through
			// TownManager.
			while (!TownManager.instance.Loaded) {
				yield return 0;
			}
			
			if (returnToMap) {
				cameraController.target = cameraTarget;
				cameraController.distance = cameraDistance;
				GameManager.instance.ToggleMap();
			}
			else {
				SetEnabled(false);
			}
			
			mapView.RefreshPlayerOppopnentLevels();
		}

		Loading.instance.TickProgress();
		yield return 0;
		// Loaded is set in every visit mode, even when no map view was built.
		Loaded = true;
	}
	
	/**
	*	Enables / Disables the map
	*
	*/
	public void SetEnabled(bool enabled) {
		
		// Tilt is on only while the map is hidden, the opposite of the map's own state.
		cameraController.TiltEnabled = !enabled;
		cameraController.gameObject.SetActive(enabled);
		mapBase.SetActive(enabled);
		
		//Cancel all pending rewards.
		if (!enabled) {
			mapView.ClosePopups();
			// Pending rewards are cleared only when a reward effect tile is set; the town HUD is
			// then refreshed.
			if (mapView.RewardFXTile != null) {
				mapView.RewardFXTile.CancelFX();
				GameManager.instance.PendingCoins.Clear();
				GameManager.instance.PendingGoods.Clear();
				GameManager.instance.PendingSteel.Clear();
				GameManager.instance.PendingDiamonds.Clear();
				
				GameManager.instance.PendingRecruitTime.Clear();
				
				GameManager.instance.PendingStars.Clear();
				GameManager.instance.PendingCows.Clear();
				GameManager.instance.PendingHorses.Clear();
				
				TownManager.instance.townView.hud.UpdateHUD();
			}
		}
		
		mapView.gameObject.SetActive(enabled);
		
		mapActive = enabled;
		
		GameManager gm = GameManager.instance;
		if (gm.modelManager.VisitMode != BaseModel.VisitMode.PVE && gm.modelManager.VisitMode != BaseModel.VisitMode.PVP) {
			mapView.ToggleMapTileMenu(enabled);
		}
		
		// Remembered so OnDestroy saves the camera only if the map was showing.
		returnToMap = enabled;


		WestModel.GameEconomyData gameEconomyData = gm.gameEconomyData;

		// Example: if level 0 reveal costs 100 gold, opening the map runs this tutorial only with
		// 100 or more coins.
		if (enabled && gm.playerModel.Tutorial.CanStartPonyExpress() && gm.playerModel.Coins.Value >= gameEconomyData.MapData.GetMapLevelData(0).RevealCostGold) 
		{
			TutorialLogic.instance.Run("IntroducePonyExpress");		
		}
		
		// Runs when closing the map for a player whose tutorial step is -1 and who has no PVE wins
		// or losses.
		if (!enabled && !gm.playerModel.Tutorial.PVECompleted && gm.playerModel.Tutorial.Step == -1 && gm.playerModel.Statistics.PVEWon == 0 && gm.playerModel.Statistics.PVELost == 0) {		
			TutorialLogic.instance.Run("ShowMapArrow");
		}
			
		
		if (enabled && !gm.playerModel.Tutorial.PVECompleted) {
			// Only turned on here; this method never hides unrevealed tiles again.
			mapView.SetUnrevealedTilesVisible(true);	
		}

		if (enabled && mapView.HasOpponentOnMap() && !mapView.model.Player.Tutorial.PVPIntroduced) {
			TutorialLogic.instance.Run("IntroducePVP");
		}

		//rail road
		if (enabled && !gm.playerModel.Tutorial.RailRoadIntroduced && gm.playerModel.Tutorial.TrainStationIntroduced && gm.playerModel.Town.IsRailStationUpgraded())
		{
			TutorialLogic.instance.Run("IntroduceRailRoad");
		}

		if (enabled && mapView.CanStartCooldownAndEventsTutorial())
		{
			TutorialLogic.instance.Run("IntroduceRaidSiteCooldowndAndEvents");	
		}
		
	}
	
}
