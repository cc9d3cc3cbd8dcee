/*
 * Controls the town scene. Without a GameManager, Start sends the player back to the "Startup"
 * scene. Otherwise it registers the instance, hooks settings changes and runs CreateTown.
 * CreateTown loads the Audio, HUD and (own town only) Map scenes additively, builds the town view,
 * sets Loaded, starts at most one tutorial, runs building reminders and starts ambient audio.
 * SetEnabled toggles the camera controller and retries some tutorials. PlaceBuilding checks the
 * purchase before placement begins.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WestModel;

public class TownManager : MonoBehaviour 
{
	public bool loadTown = true;
	public string hudScene;
	public CameraController cameraController;
	public TownView townView;
	
	public PlayerModel playerModel { get; protected set; }
	
	public static TownManager instance { get; protected set; }
	
	public bool IsEnabled { get; protected set; }
	
	public bool Loaded { get; private set; }
	
	public void SetEnabled(bool enabled)
	{
		IsEnabled = enabled;
		// The camera controller's active state follows the enabled flag, so a disabled town takes
		// no camera input.
		cameraController.gameObject.SetActive(enabled);
		
		if(enabled)
		{
			GameManager gameManager = GameManager.instance;
            gameManager.TryStartPremiumTutorial();
			gameManager.TryStartTrainStationUpgrade();
			gameManager.TryStartTrainStationIntro();
		}
	}
	
	void Start() 
	{
		Loaded = false;
		
		if(GameManager.instance == null)
		{
			Application.LoadLevel("Startup");
		}
		else
		{
			Loading.instance.TickProgress();
			GameManager.instance.Settings.OnSettingsChange = OnSettingsChangeHandler;

			// instance is only assigned when a GameManager exists; the Startup branch leaves it
			// untouched.
			instance = this;
			IsEnabled = true;
			StartCoroutine(CreateTown());
	        DrillLog.Log("Created TownManager instance");
		}
	}
	
	private IEnumerator CreateTown()
	{
		Loading.instance.TickProgress();
		// Each yield return 0 waits one frame, so the steps and scene loads happen on separate
		// frames.
		yield return 0;
		DrillLog.Log("CreateTown");
		
		var gm = GameManager.instance;
		playerModel = gm.playerModel;

        Application.LoadLevelAdditive("Audio");
		yield return 0;

		Application.LoadLevelAdditive(hudScene);
		Loading.instance.TickProgress();
		yield return 0;

		// The Map scene is only loaded in the own town (VisitMode None).
		if(gm.modelManager.VisitMode == BaseModel.VisitMode.None)
		{
			Application.LoadLevelAdditive("Map");
			Loading.instance.TickProgress();
		}

		yield return 0;
		gm.SetUIResolution();
		
		townView.SetModel(gm.townModel);
		// With loadTown false, the view gets its model but is disabled and never created.
		if(loadTown) {
			yield return StartCoroutine(townView.Create());
		}
		else {
			townView.enabled = false;
		}
		
		yield return 0;
		
		// Last step, check tutorial state.
		Loaded = true;
		
		TutorialLogic.instance.Initialize(this);
		
		// The else-if chain starts at most one tutorial, in this order: the running tutorial step
		// outside PVE, PVE deployment, deployment points, camps, rally, then raid site.
		if(playerModel.GetTutorialStep() > 0 && playerModel.Manager.VisitMode != BaseModel.VisitMode.PVE)
		{
			TutorialLogic.instance.Run();
		}
		else if (playerModel.Manager.VisitMode == BaseModel.VisitMode.PVE && playerModel.Tutorial.PVECompleted == false)
		{
			TutorialLogic.instance.Run("IntroduceDeployment");
		}
		else if (ShowDeploymentPointsIntroduction())
		{
			TutorialLogic.instance.Run("IntroduceDeploymentPoints");
		}
		else if ((playerModel.Manager.VisitMode == BaseModel.VisitMode.PVE || playerModel.Manager.VisitMode == BaseModel.VisitMode.PVP) && 
			playerModel.Tutorial.CampsCompleted == false && 
				(townView.model.GetBuilding(BuildingType.Camp) != null || townView.model.GetBuilding(BuildingType.OutlawCamp) != null))
		{
			TutorialLogic.instance.Run("IntroduceCamps");
		}
		else if ((playerModel.Manager.VisitMode == BaseModel.VisitMode.PVE || playerModel.Manager.VisitMode == BaseModel.VisitMode.PVP) && 
			playerModel.Tutorial.RallyCompleted == false && 
				playerModel.GetBattleAbility (BattleAbilityType.Rally) != null)
		{
			TutorialLogic.instance.Run ("IntroduceRally");
		}
		else if(playerModel.Manager.VisitMode == BaseModel.VisitMode.PVE && gm.visitTile != null && 
				gm.visitTile.RailroadType == MapRailroadType.RaidSite && playerModel.Tutorial.RaidSiteIntroduced == false)
		{
			TutorialLogic.instance.Run("IntroduceRaidSite");
		}
		
		// Reminders are skipped while a new building is being placed. This step needs a Courthouse
		// to exist, because its Level is read directly.
		if (townView.placingNew == false) {
			TutorialLogic.instance.RunBuildingReminders (playerModel, playerModel.Town.GetBuilding(BuildingType.Courthouse).Level);
		}
		
		//Play audio
		if(gm.modelManager.State == DrillModelManagerState.Attacking) {
			if(AudioManager.instance.RaidClip != null) {
				AudioManager.instance.PlayAmbient(AudioManager.instance.RaidClip, true);
			}
		} else if(AudioManager.instance.TownClip != null) {
			// Town music starts only when the tutorial step is negative; raid music does not check
			// the step.
			if(playerModel.GetTutorialStep() < 0) {
				AudioManager.instance.PlayAmbient(AudioManager.instance.TownClip, true);
			}
		}
	}
	
	public int GetSaloonLevel()
	{
		BuildingModel savloon = GameManager.instance.playerModel.Town.GetBuilding(BuildingType.Saloon);
		
		if(savloon != null)
		{
			return savloon.Level;
		} else {
			// A town with no Saloon reports level 1.
			return 1;
		}
	}
	
	/// <summary>
	/// Returns true in PVE or PVP when the summed deployment cost of unused non-hero cards exceeds
	/// the player's maximum deployment points. With costs 3, 4 and 2 and a maximum of 8, the total
	/// of 9 gives true.
	/// </summary>
	private bool ShowDeploymentPointsIntroduction()
	{
		if(playerModel.Tutorial.DeploymentPointsCompleted)
		{
			return false;
		}
		
		if(playerModel.Manager.VisitMode != BaseModel.VisitMode.PVE && playerModel.Manager.VisitMode != BaseModel.VisitMode.PVP)
		{
			return false;
		}
		
		List<TroopCard> troopCards = playerModel.Troops.Cards;
		int totalUnavailableCost = 0;
		
		for (int i = 0; i < troopCards.Count; ++i)
		{
			TroopCard card = troopCards[i];
			
			if(card.CardData.CharacterType != CharacterType.Hero && !card.Used)
			{			
				totalUnavailableCost += card.CardData.DeploymentCost;
			}
		}
		
		return totalUnavailableCost > playerModel.GetMaxDeploymentPoints();
	}

	private void OnSettingsChangeHandler(string change, object args)
	{
		if(change == "music")
		{
			// For "music", args must be a bool. True restarts the ambient clip that fits the
			// current state; false stops ambient audio.
			if((bool)args && AudioManager.instance != null)
			{
				if(GameManager.instance.modelManager.State == DrillModelManagerState.Attacking) 
				{
					if(AudioManager.instance.RaidClip != null) 
					{
						AudioManager.instance.PlayAmbient(AudioManager.instance.RaidClip, true);
					}
				}
				else if(AudioManager.instance.TownClip != null) 
				{
					AudioManager.instance.PlayAmbient(AudioManager.instance.TownClip, true);
				}
			}
			else if(AudioManager.instance != null)
			{
				AudioManager.instance.StopAmbient();
			}
		}
	}

	public DrillModelResult PlaceBuilding(BuildingType buildingType) 
	{	
		DrillModelResult buildResult = DrillModelResult.OK;
		
		// The purchase check runs only when the migrated guard amount for this building's guard is
		// 0. Otherwise placement starts with OK, and the result is returned to the caller.
		if (playerModel.GetMigratedGuardAmount(GameManager.instance.gameEconomyData.GetBuildingData(buildingType).Guard) == 0)
		{
			buildResult = playerModel.CanBuyBuilding(buildingType);
		}
		
		if(buildResult == DrillModelResult.OK) 
		{
			townView.StartPlaceBuilding(buildingType, null);
		}
		
		return buildResult;
	}
}
