/*
 * Runs a scripted game tutorial as Unity coroutines and gates player input while it runs. Allow
 * maps string action ids to protected flags. Each coroutine switches a flag on just before a
 * WaitClick or WaitChange and off after it, so only the action being taught gets through.
 * Initialize fills stepMethods with the ordered main steps, which end with CompleteStep. The other
 * coroutines are one-off lessons and reminders that end by setting Running to false, and they
 * record progress through SetTutorialStepCommand followed by ForceUpdate. SetupHUD hides HUD parts
 * by comparing currentStep with fixed thresholds, and steps that need a part back switch it on
 * again after calling SetupHUD.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WestModel;

public class TutorialLogic : TutorialBase
{
	/// <summary>
	/// Each flag below answers one Allow id, mostly a matching name. allowRecruit also opens
	/// "select-none", forceAmman and forceGunslinger answer "recruit-amman" and "recruit-slinger",
	/// and allowTrainClick answers "train-sent". Every flag is false by default except the three
	/// that Start sets.
	/// </summary>
	protected bool allowShop;

	protected bool allowSelectCourthouse;

	protected bool allowSelectSaloon;

	protected bool allowCollect;

	protected bool forceAmman;

	protected bool forceGunslinger;

	protected bool allowRecruit;

	protected bool allowUpgrade;

	protected bool allowCards;

	protected bool allowMap;

	protected bool allowMapToggle;

	protected bool allowMapTile;

	protected bool allowDeselect;

	protected bool allowPremium;

	protected bool allowPremiumDeck;

	protected bool allowTownCards;

	protected bool allowBattleCards;

	protected bool allowSaloon;

	protected bool allowCardInfo;

	protected bool allowCardMerge;

	protected bool allowTabChange;

	protected bool allowTroopDeployment;

	protected bool allowTrainClick;

	protected bool allowCourthouseUpgradeProgress;

	protected bool allowRaidSite;

	/// <summary>
	/// Set only by GunslingerNarrative. TownEncounter later sends this wagon off, so it stays null
	/// when that step runs on an instance where GunslingerNarrative has not run.
	/// </summary>
	private CurrencyWagonView wagon;

	private static Dictionary<string, int> xp;

	/// <summary>
	/// Publishes this component through the static instance and sets the three flags that are
	/// allowed by default. Map tiles, troop deployment and the map toggle stay usable until a step
	/// turns them off; every other flag keeps its default of false.
	/// </summary>
	protected void Start()
	{
		TutorialLogic.instance = this;
		this.allowMapTile = true;
		this.allowTroopDeployment = true;
		this.allowMapToggle = true;
	}

	/// <summary>
	/// Permission check keyed by action id. While base.Running is false every id is allowed. While
	/// it is true only ids whose flag is set get through, and any id not listed here is refused.
	/// For example, "select-none" passes when either allowRecruit or allowDeselect is true, which
	/// is why deselecting code briefly raises allowDeselect.
	/// </summary>
	public override bool Allow(string id)
	{
		if (!base.Running)
		{
			return true;
		}
		switch (id)
		{
		case "shop":
			return this.allowShop;
		case "select-courthouse":
			return this.allowSelectCourthouse;
		case "select-saloon":
			return this.allowSelectSaloon;
		case "select-none":
			return this.allowRecruit || this.allowDeselect;
		case "collect":
			return this.allowCollect;
		case "upgrade":
			return this.allowUpgrade;
		case "recruit-amman":
			return this.forceAmman;
		case "recruit-slinger":
			return this.forceGunslinger;
		case "recruit":
			return this.allowRecruit;
		case "cards":
			return this.allowCards;
		case "map":
			return this.allowMap;
		case "map-toggle":
			return this.allowMapToggle;
		case "map-tile":
			return this.allowMapTile;
		case "premium":
			return this.allowPremium;
		case "premium-deck":
			return this.allowPremiumDeck;
		case "allowTownCards":
			return this.allowTownCards;
		case "allowBattleCards":
			return this.allowBattleCards;
		case "allowSaloon":
			return this.allowSaloon;
		case "card-info":
			return this.allowCardInfo;
		case "card-merge":
			return this.allowCardMerge;
		case "tab-change":
			return this.allowTabChange;
		case "troop-deployment":
			return this.allowTroopDeployment;
		case "train-sent":
			return this.allowTrainClick;
		case "courthouse-upgrade-progress":
			return this.allowCourthouseUpgradeProgress;
		case "raidsite":
			return this.allowRaidSite;
		default:
			return false;
		}
	}

	/// <summary>
	/// Builds the ordered table of main steps after base initialisation. Position 0 is null, so the
	/// first coroutine, GunslingerNarrative, sits at position 1. Positions used by SetupHUD's
	/// comparisons include 10 for UsingCards, 16 for BuildingPonyExpress and 18 for
	/// StartingPvEBattle.
	/// </summary>
	public override void Initialize(TownManager townManager)
	{
		base.Initialize(townManager);
		this.stepMethods = new TutorialStep[]
		{
			null,
			this.GunslingerNarrative,
			this.TownEncounter,
			this.TroopDeployment,
			this.AttackAftermatch,
			this.BuildingProspector,
			this.GettingGold,
			this.BuildingSaloon,
			this.CourthouseUpgrade,
			this.GettingCards,
			this.UsingCards,
			this.OrvilleDrillerIntro,
			this.BuildingSheriff,
			this.BuildingCamp,
			this.TownDefences,
			this.DefenceAftermatch,
			this.BuildingPonyExpress,
			this.MapWithPonyExpress,
			this.StartingPvEBattle,
			this.MapAfterBattle,
			this.FUECompleted
		};
	}

	/// <summary>
	/// Set in Start. FUECompleted reads it to check Running.
	/// </summary>
	public static TutorialLogic instance { get; protected set; }

	/// <summary>
	/// Hides HUD elements cumulatively by step threshold. For example, at currentStep 3 the player
	/// info, settings, shop, every meter, the card buttons, the leaderboard-style buttons, the map
	/// icon and the booster tweener are all hidden. At 10 the card and shop buttons are first
	/// hidden by the "&lt; 10" block being skipped and then turned on by the "== 10" block. Steps
	/// that need more call this first and re-enable afterwards.
	/// </summary>
	public void SetupHUD()
	{
		// Thresholds compare with currentStep, so "<= 4" covers steps up to and including
		// AttackAftermatch's position in stepMethods.
		if (this.currentStep <= 4)
		{
			this.hud.playerInfo.SetActive(false);
			this.hud.SettingsButton.SetActive(false);
		}
		if (this.currentStep <= 5)
		{
			this.hud.clickableShop.gameObject.SetActive(false);
			this.hud.coinsMeter.SetActive(false);
			this.hud.goodsMeter.SetActive(false);
			this.hud.diamondsMeter.SetActive(false);
			this.hud.campSpaceMeter.SetActive(false);
			this.hud.healingMeterContainer.SetActive(false);
		}
		if (this.currentStep < 10)
		{
			this.hud.clickableSaloonDrawTimer.gameObject.SetActive(false);
			this.hud.clickableBattleCardManagement.gameObject.SetActive(false);
			this.hud.clickableTownCardManagement.gameObject.SetActive(false);
		}
		if (this.currentStep <= 16)
		{
			this.hud.HighscoreButton.SetActive(false);
			this.hud.AchievementsButton.SetActive(false);
			this.hud.EventsButton.SetActive(false);
			this.hud.clickableMapToggle.gameObject.SetActive(false);
		}
		// Step 10 brings back the card management, saloon timer and shop buttons, but keeps the
		// map toggle off.
		if (this.currentStep == 10)
		{
			this.hud.clickableSaloonDrawTimer.gameObject.SetActive(true);
			this.hud.clickableBattleCardManagement.gameObject.SetActive(true);
			this.hud.clickableTownCardManagement.gameObject.SetActive(true);
			this.hud.clickableShop.gameObject.SetActive(true);
			this.hud.clickableMapToggle.gameObject.SetActive(false);
		}
		if (this.currentStep == 16)
		{
			this.hud.clickableShop.gameObject.SetActive(false);
			this.hud.clickableShop.gameObject.SetActive(false);
		}
		// The map icon stays hidden up to and including step 18: the "< 18" block handles steps
		// before it and the "== 18" block repeats the hide at 18.
		if (this.currentStep < 18)
		{
			this.hud.mapIcon.gameObject.SetActive(false);
		}
		if (this.currentStep <= 18)
		{
			this.hud.recruitChoose.BoosterTweener.gameObject.SetActive(false);
		}
		if (this.currentStep == 18)
		{
			this.hud.mapIcon.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Spawns the opening raid of two outlaws near the courthouse, unless an outlaw already exists.
	/// TownEncounter and TroopDeployment both call this, and the early return keeps the second call
	/// from adding another pair.
	/// </summary>
	public void SpawnFirstAttackers()
	{
		CharacterModel characterModel = null;
		for (int i = 0; i < this.town.Characters.Count; i++)
		{
			if (this.town.Characters[i].Type == CharacterType.Outlaw)
			{
				return;
			}
		}
		// Anchor is two tiles left of and three tiles along y from the courthouse centre; for
		// example, centre (20, 15) gives (18, 18).
		GridPosition gridPosition = this.town.GetBuilding(BuildingType.Courthouse).CenterPosition + new GridPosition(-2f, 3f);
		int outlawCount = 2;
		for (int j = 0; j < outlawCount; j++)
		{
			// The x position is anchor.x + outlawCount - 1 - j, so with outlawCount 2 the outlaws
			// stand at anchor.x + 1 and anchor.x, one tile apart on the same row.
			characterModel = this.SpawnCharacter(CharacterType.Outlaw, gridPosition.x + outlawCount - 1f - j, gridPosition.y, true, true, 0, CharacterState.Idle);
			// Ticks each new outlaw forward by a different amount so the two do not move in
			// lockstep. j 0 ticks by 0, and j 1 ticks by a random 100 to 300.
			characterModel.Tick((long)(j * UnityEngine.Random.Range(100f, 300f)));
		}
	}

	/// <summary>
	/// Returns the first living outlaw if there is one and spawns nothing. Otherwise it spawns
	/// three outlaws in formation plus one TinMan, all with the given spawn delay, and returns the
	/// TinMan, since result is overwritten last. OrvilleDrillerIntro, BuildingSheriff, BuildingCamp
	/// and TownDefences all call it, so later steps reuse an attack that is still alive instead of
	/// stacking new ones.
	/// </summary>
	public CharacterModel SpawnSecondAttackers(int delayMillis = 0)
	{
		for (int i = 0; i < this.town.Characters.Count; i++)
		{
			CharacterModel characterModel = this.town.Characters[i];
			if (characterModel.Type == CharacterType.Outlaw && characterModel.HitPoints > 0)
			{
				return characterModel;
			}
		}
		int outlawCount = 3;
		CharacterModel result = null;
		for (int j = 0; j < outlawCount; j++)
		{
			// Three outlaws take formation slots 0 to 2 around map position (47, 20). The j % 6
			// wraps only if outlawCount grows past 6.
			GridPosition gridPosition = this.townView.GetTroopFormation(new GridPosition(47f, 20f), j % 6);
			result = this.SpawnCharacter(CharacterType.Outlaw, gridPosition, true, true, delayMillis, CharacterState.Idle);
		}
		// The TinMan stands at (46, 20), one tile left of the formation centre.
		result = this.SpawnCharacter(CharacterType.TinMan, 46f, 20f, true, true, delayMillis, CharacterState.Idle);
		return result;
	}

	/// <summary>
	/// Starts at most one reminder. When both are due, the one reminded longer ago wins. For
	/// example, FortRemindedSession 3 and PonyRemindedSession 7 runs RemindFort. Equal values,
	/// including both 0, run RemindPonyExpress because the second test catches ties.
	/// </summary>
	public void RunBuildingReminders(PlayerModel player, int courtHouseLevel)
	{
		bool isFortReminderOnTime = this.CanFortReminderBeRun(player, courtHouseLevel);
		bool isPonyExpressReminderOnTime = this.CanPonyExpressReminderBeRun(player, courtHouseLevel);
		if (isFortReminderOnTime && isPonyExpressReminderOnTime)
		{
			if (player.Tutorial.FortRemindedSession < player.Tutorial.PonyRemindedSession)
			{
				base.Run("RemindFort");
				return;
			}
			if (player.Tutorial.FortRemindedSession >= player.Tutorial.PonyRemindedSession)
			{
				base.Run("RemindPonyExpress");
				return;
			}
		}
		else
		{
			if (isFortReminderOnTime)
			{
				base.Run("RemindFort");
				return;
			}
			if (isPonyExpressReminderOnTime)
			{
				base.Run("RemindPonyExpress");
			}
		}
	}

	/// <summary>
	/// True when the card-merge lesson may start. The game must be loaded and not in visit mode,
	/// PvE must be completed, merging must not yet be allowed, the recruit cooldown must be
	/// running, the player must own at least one level-1 Gunslinger card and no BuildingMenu may be
	/// open. Any missing manager or model returns false before those fields are read.
	/// </summary>
	public bool CanStartCardMergeTutorial(PlayerModel player)
	{
		if (GameManager.instance == null || GameManager.instance.modelManager == null || GameManager.instance.playerModel == null || GameManager.instance.playerModel.Troops == null || GameManager.instance.playerModel.Recruit == null || GameManager.instance.playerModel.Tutorial == null || TownManager.instance == null)
		{
			return false;
		}
		GameManager instance = GameManager.instance;
		TroopsModel troops = instance.playerModel.Troops;
		return TownManager.instance.Loaded && instance.modelManager.VisitMode == BaseModel.VisitMode.None && player.Tutorial.PVECompleted && !player.MergeAllowed && player.Recruit.CooldownTime > 0L && troops.GetCardAmount(CardData.GetId(CardName.Gunslinger, 1)) >= 1 && !instance.HasOpenMenus(new Type[]
		{
			typeof(BuildingMenu)
		});
	}

	/// <summary>
	/// The fort reminder is due when the courthouse has reached the configured level, no Fort
	/// exists, and either the fort was never reminded (session 0) or both reminders are more than
	/// the interval old. Example: interval 3 at session 10 with fort reminded at 6 and pony at 5
	/// gives 4 &gt; 3 and 5 &gt; 3, so it is due. With pony at 8 the gap is 2 and it is not due.
	/// The check across both reminders keeps the two from firing in nearby sessions.
	/// </summary>
	protected bool CanFortReminderBeRun(PlayerModel player, int courtHouseLevel)
	{
		TownModel town = player.Town;
		GameEconomyData gameEconomyData = player.Manager.GameEconomyData;
		int tutorialReminderInterval = gameEconomyData.TutorialReminderInterval;
		int tutorialReminderCourthouseLevel = gameEconomyData.TutorialReminderCourthouseLevel;
		return courtHouseLevel >= tutorialReminderCourthouseLevel && town.GetBuilding(BuildingType.Fort) == null && (player.Tutorial.FortRemindedSession == 0 || (player.Statistics.SessionCount - player.Tutorial.FortRemindedSession > tutorialReminderInterval && player.Statistics.SessionCount - player.Tutorial.PonyRemindedSession > tutorialReminderInterval));
	}

	/// <summary>
	/// Mirror of CanFortReminderBeRun for the PonyExpress building. It also demands that both
	/// reminders are older than the interval.
	/// </summary>
	protected bool CanPonyExpressReminderBeRun(PlayerModel player, int courtHouseLevel)
	{
		TownModel town = player.Town;
		GameEconomyData gameEconomyData = player.Manager.GameEconomyData;
		int tutorialReminderInterval = gameEconomyData.TutorialReminderInterval;
		int tutorialReminderCourthouseLevel = gameEconomyData.TutorialReminderCourthouseLevel;
		return courtHouseLevel >= tutorialReminderCourthouseLevel && town.GetBuilding(BuildingType.PonyExpress) == null && (player.Tutorial.PonyRemindedSession == 0 || (player.Statistics.SessionCount - player.Tutorial.PonyRemindedSession > tutorialReminderInterval && player.Statistics.SessionCount - player.Tutorial.FortRemindedSession > tutorialReminderInterval));
	}

	/// <summary>
	/// Polls once per frame until no confirmation dialog is open and the Google Play sign-in in
	/// progress flag is clear, so the story does not start under a system prompt.
	/// </summary>
	protected IEnumerator WaitPlayerToCloseDialogs()
	{
		while (this.hud.confirmation.Active || GameManager.instance.gameCenterManager.GooglePlayLoggingInProcess)
		{
			yield return 0;
		}
		yield break;
	}

	/// <summary>
	/// Opening scene: controls off, camera reset and a 3 second pause. Once dialogs are closed it
	/// spawns the tutorial wagon, pans across to it and plays two dialogue lines. The wagon is kept
	/// in the field for the next step.
	/// </summary>
	protected IEnumerator GunslingerNarrative()
	{
		this.SetTownControls(false);
		this.SetupHUD();
		this.cameraController.Reset(new Vector3(50f, 0f, -250f), 400f);
		yield return new WaitForSeconds(3f);
		// Waits here, before the wagon spawns and music starts, so a confirmation or sign-in
		// prompt left open from startup does not cover the scene.
		yield return base.StartCoroutine(this.WaitPlayerToCloseDialogs());
		this.wagon = this.townView.SpawnTutorialWagon();
		AudioManager.instance.PlayAmbient(AudioManager.instance.IntroAntheme, false);
		this.Pan(new Vector3(145f, 0f, -140f), this.cameraController.distance, 10f);
		yield return new WaitForSeconds(2f);
		yield return this.dialog.SayLeft("gunslinger_left", "IntroExcited", "LOC_TUTORIAL_STEP4A", false, default(Vector3));
		base.SetAnalyticsStep("01. We finally");
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP4B", false, default(Vector3));
		base.SetAnalyticsStep("02. Be careful");
		yield return this.dialog.Hide();
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Puts the model manager into Defending, spawns the first outlaws and runs the confrontation
	/// dialogue. It then sends the wagon off if this instance spawned one.
	/// </summary>
	protected IEnumerator TownEncounter()
	{
		this.SetTownControls(false);
		this.SetupHUD();
		this.player.Manager.SetState(DrillModelManagerState.Defending);
		AudioManager.instance.PlayAmbient(AudioManager.instance.AttackMusic, true);
		this.SpawnFirstAttackers();
		yield return new WaitForSeconds(2f);
		this.Pan(new Vector3(10f, 0f, 0f), 400f, 2f);
		yield return this.dialog.SayRight("outlaw_menacing_right", "IntroMenacing", "LOC_TUTORIAL_STEP5A", false, default(Vector3));
		base.SetAnalyticsStep("03. Give up the farm");
		yield return this.dialog.SayLeft("girl_angry_left", "Intro", "LOC_TUTORIAL_STEP5B", false, default(Vector3));
		yield return this.dialog.Hide();
		base.SetAnalyticsStep("04. Get lost dirty");
		if (this.wagon != null)
		{
			this.wagon.Go();
		}
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Guided defence. The player deploys four units, one per tap, while a counter in the
	/// notification goes from 0/4 to 4/4. The step then waits until every attacker is dead and
	/// moves the survivors to idle beside the courthouse.
	/// </summary>
	protected IEnumerator TroopDeployment()
	{
		this.SetTownControls(false);
		this.SetupHUD();
		AudioManager.instance.PlayAmbient(AudioManager.instance.AttackMusic, true);
		this.player.Manager.SetState(DrillModelManagerState.Defending);
		// Repeats TownEncounter's spawn; SpawnFirstAttackers returns early if the outlaws are
		// already present.
		this.SpawnFirstAttackers();
		this.Pan(new Vector3(40f, 0f, -30f), 600f, 1f);
		yield return new WaitForSeconds(0.5f);
		yield return this.dialog.SayRight("sheriff_right", "IntroSerious", "LOC_TUTORIAL_STEP6", false, default(Vector3));
		yield return this.dialog.Hide();
		base.SetAnalyticsStep("05. Alright partner");
		this.SetTownControls(true);
		this.hud.raidUnitButtonsInstance.SetActive(true);
		this.hud.DeploymentPointBar.SetActive(true);
		this.townView.EnableDeployment(true);
		this.hud.raidUnitButtonsInstance.UpdateUnitAmounts();
		this.hud.raidUnitButtonsInstance.EnableTutorialCircles(false);
		this.town.DeploymentDelayInMillis = 86400000L;
		base.ShowArrow("deploy", false);
		string notification = LocalizationManager.GetText("LOC_TAP_TO_DEPLOY", new object[]
		{
			0,
			4
		});
		this.hud.SetNotificationText(notification, 120f, false);
		// Each WaitChange on the town's "characters" resumes after one deployment changes the
		// character list. The arrow and counter are refreshed between waits.
		yield return base.StartCoroutine(this.WaitChange(this.town, "characters", 0, false));
		base.ShowArrow("deploy", false);
		notification = LocalizationManager.GetText("LOC_TAP_TO_DEPLOY", new object[]
		{
			1,
			4
		});
		this.hud.SetNotificationText(notification, 120f, false);
		yield return base.StartCoroutine(this.WaitChange(this.town, "characters", 0, false));
		base.ShowArrow("deploy", false);
		notification = LocalizationManager.GetText("LOC_TAP_TO_DEPLOY", new object[]
		{
			2,
			4
		});
		this.hud.SetNotificationText(notification, 120f, false);
		yield return base.StartCoroutine(this.WaitChange(this.town, "characters", 0, false));
		base.ShowArrow("deploy", false);
		notification = LocalizationManager.GetText("LOC_TAP_TO_DEPLOY", new object[]
		{
			3,
			4
		});
		this.hud.SetNotificationText(notification, 120f, false);
		yield return base.StartCoroutine(this.WaitChange(this.town, "characters", 0, true));
		notification = LocalizationManager.GetText("LOC_TAP_TO_DEPLOY", new object[]
		{
			4,
			4
		});
		// The final 4/4 notice is shown for only 1 second, against 120 for the earlier prompts.
		this.hud.SetNotificationText(notification, 1f, false);
		this.town.DeploymentDelayInMillis = GameManager.instance.gameEconomyData.DeploymentDelayInMillis;
		this.hud.deployCountdownTimer.Header.gameObject.SetActive(false);
		this.hud.deployCountdownTimer.Seconds.text = "GO!";
		this.hud.deployCountdownTimer.gameObject.SetActive(true);
		base.SetAnalyticsStep("06. Deploy 1");
		this.Pan(new Vector3(10f, 0f, 0f), 500f, 5f);
		yield return new WaitForSeconds(2f);
		this.hud.deployCountdownTimer.gameObject.SetActive(false);
		yield return base.StartCoroutine(this.WaitAllAttackersDead());
		this.hud.raidUnitButtonsInstance.SetActive(false);
		this.hud.DeploymentPointBar.SetActive(false);
		this.townView.EnableDeployment(false);
		this.player.Manager.SetState(DrillModelManagerState.Normal);
		// Survivors idle one tile left of the courthouse centre. GridPosition is copied first and
		// then decremented, so centre (20, 15) gives (19, 15). Only characters with HitPoints
		// above 0 get the new target.
		BuildingModel courthouse = this.GetBuilding(BuildingType.Courthouse);
		GridPosition idlePos = new GridPosition(courthouse.CenterPosition);
		idlePos.x--;
		for (int i = 0; i < this.town.Characters.Count; i++)
		{
			CharacterModel characterModel = this.town.Characters[i];
			if (characterModel.HitPoints > 0)
			{
				characterModel.CharacterController.SetIdleTarget(idlePos);
			}
		}
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Plays the victory dialogue only for a player still using the initial default name.
	/// MapAfterBattle is where the name prompt happens, so a player who has already picked a name
	/// skips straight to CompleteStep.
	/// </summary>
	protected IEnumerator AttackAftermatch()
	{
		if (this.player.Name != GameManager.instance.gameEconomyData.InitialPlayerData.Name)
		{
			this.CompleteStep(true);
			yield break;
		}
		this.SetupHUD();
		AudioManager.PlayEffect(AudioManager.instance.SuccessJingle, false, true);
		AudioManager.instance.PlayAmbient(AudioManager.instance.TownAtmosphere, true);
		this.Pan(new Vector3(45f, 0f, -50f), 1000f, 2f);
		yield return new WaitForSeconds(0.5f);
		yield return this.dialog.SayLeft("girl_happy_left", "Intro", "LOC_TUTORIAL_STEP7A", false, default(Vector3));
		base.SetAnalyticsStep("07. Hah, we showed");
		yield return this.dialog.SayRight("gunslinger_right", "IntroSmug", "LOC_TUTORIAL_STEP7B", false, default(Vector3));
		base.SetAnalyticsStep("08. Any time");
		yield return this.dialog.SayLeft("girl_happy_left", "Intro", "LOC_TUTORIAL_STEP7C", false, default(Vector3));
		base.SetAnalyticsStep("09. No saloon 300 miles");
		yield return this.dialog.SayRight("gunslinger_right", "IntroShocked", "LOC_TUTORIAL_STEP7D", false, default(Vector3));
		base.SetAnalyticsStep("10. Not what the travel agent");
		this.SetTownControls(true);
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Reveals player info, settings, every resource meter and the shop. SetupHUD runs first
	/// because at step 5 it hides these same elements, and reversing the order would leave them
	/// hidden.
	/// </summary>
	protected IEnumerator BuildingProspector()
	{
		this.SetupHUD();
		AudioManager.instance.PlayAmbient(AudioManager.instance.TownAtmosphere, true);
		this.hud.playerInfo.SetActive(true);
		this.hud.SettingsButton.SetActive(true);
		this.hud.coinsMeter.SetActive(true);
		this.hud.goodsMeter.SetActive(true);
		this.hud.diamondsMeter.SetActive(true);
		this.hud.campSpaceMeter.SetActive(true);
		this.hud.healingMeterContainer.SetActive(true);
		this.hud.clickableShop.gameObject.SetActive(true);
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Pans to the prospector's cabin and allows only collecting until the player's coin value
	/// changes, then closes collecting again. Analytics labels 12 to 14 are sent back to back with
	/// no wait between them.
	/// </summary>
	protected IEnumerator GettingGold()
	{
		this.SetupHUD();
		AudioManager.instance.PlayAmbient(AudioManager.instance.TownAtmosphere, true);
		yield return this.dialog.SayLeft("girl_happy_left", "Intro", "LOC_TUTORIAL_STEP11A", false, default(Vector3));
		yield return this.dialog.Hide();
		base.SetAnalyticsStep("11. Afraid of blisters?");
		base.SetAnalyticsStep("12. Tap build for cabin");
		base.SetAnalyticsStep("13. Tap cabin");
		base.SetAnalyticsStep("14. Place cabin");
		BuildingModel cabin = this.town.GetBuilding(BuildingType.ProspectorsCabin);
		this.Pan(cabin, this.cameraController.distance, 1f);
		yield return new WaitForSeconds(1f);
		this.allowCollect = true;
		base.ShowArrow("collect-gold", false);
		yield return base.StartCoroutine(this.WaitChange(this.player.Coins, "value", 0, true));
		this.allowCollect = false;
		base.SetAnalyticsStep("15. Tap on cabin");
		yield return this.dialog.SayLeft("girl_happy_left", "Intro", "LOC_TUTORIAL_STEP11B", false, default(Vector3));
		yield return this.dialog.Hide();
		base.SetAnalyticsStep("16. Enough gold");
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Skipped when a Saloon already exists. Otherwise it opens shop tab 1 and leads through three
	/// clicks: open the shop, pick the card, place the building. allowShop covers only the first
	/// click.
	/// </summary>
	protected IEnumerator BuildingSaloon()
	{
		if (this.town.GetBuilding(BuildingType.Saloon) != null)
		{
			this.CompleteStep(true);
			yield break;
		}
		this.SetupHUD();
		AudioManager.instance.PlayAmbient(AudioManager.instance.TownAtmosphere, true);
		this.Pan(new Vector3(25f, 0f, -25f), this.cameraController.distance, 1f);
		this.allowShop = true;
		this.hud.shop.CurrentTab = 1;
		base.ShowArrow("shop", false);
		yield return base.StartCoroutine(this.WaitClick("shop", true));
		this.allowShop = false;
		base.SetAnalyticsStep("17. Tap build for saloon");
		base.ShowArrow("shop-card", true);
		yield return base.StartCoroutine(this.WaitClick("shop-card", true));
		base.SetAnalyticsStep("18. Tap saloon");
		base.ShowArrow("place-building", false);
		yield return base.StartCoroutine(this.WaitClick("place-building", true));
		base.SetAnalyticsStep("19. Place saloon");
		base.SetAnalyticsStep("20. Easy as pie");
		base.SetAnalyticsStep("21. Winter?");
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Skipped when the courthouse is already upgrading (BuildTime above 0) or is level 2 or
	/// higher. Otherwise it walks the player through selecting the courthouse and confirming the
	/// upgrade in two menus.
	/// </summary>
	protected IEnumerator CourthouseUpgrade()
	{
		BuildingModel courthouse = this.town.GetBuilding(BuildingType.Courthouse);
		if (courthouse.BuildTime > 0L || courthouse.Level >= 2)
		{
			this.CompleteStep(true);
			yield break;
		}
		this.SetupHUD();
		AudioManager.instance.PlayAmbient(AudioManager.instance.TownAtmosphere, true);
		this.Pan(courthouse, this.cameraController.distance, 1f);
		yield return new WaitForSeconds(0.5f);
		this.allowUpgrade = true;
		yield return this.dialog.SayLeft("girl_happy_left", "Intro", "LOC_TUTORIAL_STEP13A", false, default(Vector3));
		yield return this.dialog.Hide();
		base.SetAnalyticsStep("22. Next patch courthouse");
		this.allowSelectCourthouse = true;
		base.ShowArrow("building-courthouse", false);
		yield return base.StartCoroutine(this.WaitClick("building-courthouse", true));
		this.allowSelectCourthouse = false;
		base.SetAnalyticsStep("23. Tap courthouse");
		// Town controls go off after the selection so the camera and town cannot be moved while
		// the upgrade menus are showing.
		this.SetTownControls(false);
		this.allowCourthouseUpgradeProgress = false;
		base.ShowArrow("building-menu-upgrade", false);
		yield return base.StartCoroutine(this.WaitClick("building-menu-upgrade", true));
		base.SetAnalyticsStep("24. Tap upgrade");
		base.ShowArrow("courthouse-info-upgrade", false);
		yield return base.StartCoroutine(this.WaitClick("courthouse-info-upgrade", true));
		this.allowUpgrade = false;
		// Allow("select-none") needs allowRecruit or allowDeselect, so the flag is raised only
		// around this programmatic deselect.
		this.allowDeselect = true;
		TownManager.instance.townView.SelectBuilding(null);
		this.allowDeselect = false;
		this.SetTownControls(true);
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Chooses the recruit path from the cards owned. One JakobAmmann_1 and at least five
	/// Gunslinger_1 skip the step. Owning JakobAmmann_1 alone skips the box opening and the
	/// JakobAmmann pick. Anything else, including five gunslingers but no JakobAmmann_1, runs the
	/// full sequence.
	/// </summary>
	protected IEnumerator GettingCards()
	{
		if (this.player.Troops.GetAvailableCardAmount("JakobAmmann_1") >= 1 && this.player.Troops.GetAvailableCardAmount("Gunslinger_1") >= 5)
		{
			this.CompleteStep(true);
			yield break;
		}
		if (this.player.Troops.GetAvailableCardAmount("JakobAmmann_1") >= 1)
		{
			yield return base.StartCoroutine(this.GettingCardsBegin());
			yield return base.StartCoroutine(this.GettingGunslinger());
			yield return base.StartCoroutine(this.GettingCardsEnd());
		}
		else
		{
			yield return base.StartCoroutine(this.GettingCardsBegin());
			yield return base.StartCoroutine(this.BoxOpening());
			yield return base.StartCoroutine(this.GettingJakob());
			yield return base.StartCoroutine(this.GettingGunslinger());
			yield return base.StartCoroutine(this.GettingCardsEnd());
		}
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Marks unseen cards so the saloon indicator appears, pans to the Saloon and waits for it to
	/// open. allowRecruit stays true on exit; the next sub-step turns it off first.
	/// </summary>
	protected IEnumerator GettingCardsBegin()
	{
		this.SetupHUD();
		AudioManager.instance.PlayAmbient(AudioManager.instance.TownAtmosphere, true);
		this.player.Recruit.SetHasUnseenCards(true);
		yield return new WaitForSeconds(0.5f);
		yield return this.dialog.SayLeft("girl_happy_left", "Intro", "LOC_TUTORIAL_STEP14A", false, default(Vector3));
		yield return this.dialog.Hide();
		base.SetAnalyticsStep("25. First visitors");
		this.Pan(this.town.GetBuilding(BuildingType.Saloon), this.cameraController.distance, 1f);
		this.allowRecruit = true;
		this.allowSaloon = true;
		base.ShowArrow("recruit-indicator", false);
		yield return base.StartCoroutine(this.WaitClick("saloon-open", true));
		base.SetAnalyticsStep("26. Open saloon");
		this.allowSaloon = false;
		this.hud.clickableShop.gameObject.SetActive(false);
		yield break;
	}

	/// <summary>
	/// Waits for the player to open the saloon box.
	/// </summary>
	protected IEnumerator BoxOpening()
	{
		base.ShowArrow("saloon-box", false);
		yield return base.StartCoroutine(this.WaitClick("saloon-box", true));
		yield break;
	}

	/// <summary>
	/// Recruit input is off during the 2 second pause so a swipe cannot land early. It is then on
	/// for the swipe, and forceAmman then limits the pick to the JakobAmmann level-1 card, which
	/// every RecruitCard in the scene marks with an arrow. Arrows and forceAmman are cleared once
	/// the card is picked.
	/// </summary>
	protected IEnumerator GettingJakob()
	{
		this.allowRecruit = false;
		yield return new WaitForSeconds(2f);
		base.ShowArrow("saloon-swipe", false);
		this.allowRecruit = true;
		yield return base.StartCoroutine(this.WaitClick("saloon-swipe", true));
		this.allowRecruit = false;
		this.forceAmman = true;
		foreach (object obj in UnityEngine.Object.FindObjectsOfType(typeof(RecruitCard)))
		{
			RecruitCard recruitCard = (RecruitCard)obj;
			recruitCard.GetComponent<RecruitCard>().EnableTutorialArrow(CardData.GetId(CardName.JakobAmmann, 1));
		}
		yield return this.dialog.SayLeft("girl_happy_left", "Intro", "LOC_TUTORIAL_STEP14B", false, default(Vector3));
		base.SetAnalyticsStep("27. Townfolks moving in");
		yield return this.dialog.Hide();
		base.ShowArrow("saloon-card-select", false);
		this.allowRecruit = true;
		yield return base.StartCoroutine(this.WaitClick("saloon-card", true));
		base.SetAnalyticsStep("28. Tap Jakob");
		this.forceAmman = false;
		foreach (object obj in UnityEngine.Object.FindObjectsOfType(typeof(RecruitCard)))
		{
			RecruitCard recruitCard = (RecruitCard)obj;
			recruitCard.GetComponent<RecruitCard>().DisableTutorialArrow();
		}
		yield break;
	}

	/// <summary>
	/// Same pattern as GettingJakob with a 0.7 second pause and the level-1 Gunslinger card. It
	/// then shows the draw-more container until the player taps draw-done.
	/// </summary>
	protected IEnumerator GettingGunslinger()
	{
		this.allowRecruit = false;
		yield return new WaitForSeconds(0.7f);
		this.allowRecruit = true;
		base.ShowArrow("saloon-swipe", false);
		yield return base.StartCoroutine(this.WaitClick("saloon-swipe", true));
		this.allowRecruit = false;
		this.forceGunslinger = true;
		foreach (object obj in UnityEngine.Object.FindObjectsOfType(typeof(RecruitCard)))
		{
			RecruitCard recruitCard = (RecruitCard)obj;
			recruitCard.GetComponent<RecruitCard>().EnableTutorialArrow(CardData.GetId(CardName.Gunslinger, 1));
		}
		yield return this.dialog.SayLeft("girl_happy_left", "Intro", "LOC_TUTORIAL_STEP14C", false, default(Vector3));
		base.SetAnalyticsStep("29. My my, another");
		yield return this.dialog.Hide();
		base.ShowArrow("saloon-card-select", false);
		this.allowRecruit = true;
		yield return base.StartCoroutine(this.WaitClick("saloon-card", true));
		base.SetAnalyticsStep("30. Tap Gunslinger");
		this.forceGunslinger = false;
		foreach (object obj in UnityEngine.Object.FindObjectsOfType(typeof(RecruitCard)))
		{
			RecruitCard recruitCard = (RecruitCard)obj;
			recruitCard.GetComponent<RecruitCard>().DisableTutorialArrow();
		}
		yield return this.dialog.Hide();
		this.allowRecruit = false;
		this.hud.recruitChoose.DrawMoreContainer.SetActive(true);
		base.ShowArrow("draw-done", false);
		yield return base.StartCoroutine(this.WaitClick("draw-done", true));
		this.hud.recruitChoose.DrawMoreContainer.SetActive(false);
		yield break;
	}

	/// <summary>
	/// Enables the map permission and toggle and points at the map, but resumes on the
	/// "close-saloon" click. It then hides the arrow and gives back town controls.
	/// </summary>
	protected IEnumerator GettingCardsEnd()
	{
		yield return this.dialog.SayLeft("girl_happy_left", "Intro", "LOC_TUTORIAL_STEP14D", false, default(Vector3));
		base.SetAnalyticsStep("31. Every few hours");
		yield return this.dialog.Hide();
		this.allowMap = true;
		this.hud.clickableMapToggle.gameObject.SetActive(true);
		base.ShowArrow("map", false);
		yield return base.StartCoroutine(this.WaitClick("close-saloon", true));
		this.allowMap = false;
		base.HideArrow();
		this.SetTownControls(true);
		yield break;
	}

	/// <summary>
	/// Skipped when there is no JakobAmmann_1 card or the courthouse upgrade is finished (BuildTime
	/// 0 and level 2 or higher). For example, level 1 with an upgrade running goes ahead. The step
	/// opens town card management, opens the card's info and activates it.
	/// </summary>
	protected IEnumerator UsingCards()
	{
		BuildingModel courthouse = this.town.GetBuilding(BuildingType.Courthouse);
		if (this.player.Troops.GetAvailableCardAmount("JakobAmmann_1") == 0 || (courthouse.BuildTime == 0L && courthouse.Level >= 2))
		{
			this.CompleteStep(true);
			yield break;
		}
		this.SetupHUD();
		AudioManager.instance.PlayAmbient(AudioManager.instance.TownAtmosphere, true);
		yield return this.dialog.SayLeft("girl_happy_left", "Intro", "LOC_TUTORIAL_STEP15A", false, default(Vector3));
		base.SetAnalyticsStep("32. That new carpenter");
		yield return this.dialog.Hide();
		this.allowCards = true;
		this.allowTownCards = true;
		base.ShowArrow("town-card-management", false);
		yield return base.StartCoroutine(this.WaitClick("town-card-management", true));
		this.allowCards = false;
		this.allowTownCards = false;
		base.SetAnalyticsStep("33. Tap card management");
		yield return new WaitForSeconds(0.1f);
		yield return this.dialog.SayLeft("girl_happy_left", "Intro", "LOC_TUTORIAL_STEP15B", false, default(Vector3));
		base.SetAnalyticsStep("34. Here you can find");
		yield return this.dialog.Hide();
		base.ShowArrow("card-info", true);
		base.SetAnalyticsStep("35. Use the carpenter");
		this.allowCardInfo = true;
		yield return base.StartCoroutine(this.WaitClick("card-info", true));
		base.SetAnalyticsStep("36. Tap Jakob card");
		base.ShowArrow("activate-card", false);
		this.allowMap = true;
		// Opened together with the activate click so the courthouse progress the card affects can
		// be shown.
		this.allowCourthouseUpgradeProgress = true;
		yield return base.StartCoroutine(this.WaitClick("activate-card", true));
		this.allowMap = false;
		base.SetAnalyticsStep("37. Tap activate");
		this.allowCardInfo = false;
		// courthouse.Level is read after activation. While it is still below 2, the step waits for
		// the level change and then for the completion popup to close.
		if (courthouse.Level < 2)
		{
			yield return base.StartCoroutine(this.WaitChange(this.town.GetBuilding(BuildingType.Courthouse), "level", 0, true));
			yield return base.StartCoroutine(this.WaitClick("upgrade-complete-closed", true));
		}
		yield return this.dialog.SayRight("sheriff_right", "IntroSerious", "LOC_TUTORIAL_STEP15D", false, default(Vector3));
		base.SetAnalyticsStep("38. Heads up");
		yield return this.dialog.Hide();
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Hides notifications, switches to attack music and pans out. Between the two lines it spawns
	/// the second attack with a 2000 ms delay.
	/// </summary>
	protected IEnumerator OrvilleDrillerIntro()
	{
		this.SetupHUD();
		this.hud.HideNotification();
		yield return new WaitForSeconds(1f);
		AudioManager.instance.PlayAmbient(AudioManager.instance.AttackMusic, true);
		this.Pan(new Vector3(120f, -35f, 0f), 850f, 2f);
		yield return new WaitForSeconds(1f);
		yield return this.dialog.SayRight("outlaw_defeated_right", "IntroDefeated", "LOC_TUTORIAL_STEP17A", false, default(Vector3));
		base.SetAnalyticsStep("39. Here it is mr driller");
		this.SpawnSecondAttackers(2000);
		yield return this.dialog.SayRight("driller_right", "IntroAngry", "LOC_TUTORIAL_STEP17B", false, default(Vector3));
		yield return this.dialog.Hide();
		base.SetAnalyticsStep("40. Enough of this happy town");
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Skipped when the town has exactly one Sheriff guard. Otherwise it keeps the second attack
	/// present, which reuses a living outlaw, and leads through building from shop tab 2 with the
	/// same three clicks as the saloon.
	/// </summary>
	protected IEnumerator BuildingSheriff()
	{
		if (this.town.GetGuardAmount(CharacterType.Sheriff) == 1)
		{
			this.CompleteStep(true);
			yield break;
		}
		this.SetupHUD();
		AudioManager.instance.PlayAmbient(AudioManager.instance.AttackMusic, true);
		this.Pan(new Vector3(45f, -40f), 850f, 3f);
		this.SpawnSecondAttackers(2000);
		yield return new WaitForSeconds(0.5f);
		yield return this.dialog.SayRight("sheriff_right", "IntroSerious", "LOC_TUTORIAL_STEP17C", false, default(Vector3));
		yield return this.dialog.Hide();
		base.SetAnalyticsStep("41. Driller you crook");
		this.allowShop = true;
		this.hud.shop.CurrentTab = 2;
		this.hud.clickableShop.gameObject.SetActive(true);
		base.ShowArrow("shop", false);
		yield return base.StartCoroutine(this.WaitClick("shop", true));
		this.allowShop = false;
		base.SetAnalyticsStep("42. Tap build for sheriff");
		base.ShowArrow("shop-card", true);
		yield return base.StartCoroutine(this.WaitClick("shop-card", true));
		base.SetAnalyticsStep("43. Tap sheriff");
		base.ShowArrow("place-building", false);
		yield return base.StartCoroutine(this.WaitClick("place-building", true));
		base.SetAnalyticsStep("44. Place sheriff");
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Skipped when a Camp exists. Otherwise it makes every existing attacker target the guard
	/// building so the player sees the sheriff overwhelmed, then leads through building a Camp from
	/// shop tab 1.
	/// </summary>
	protected IEnumerator BuildingCamp()
	{
		if (this.town.GetBuilding(BuildingType.Camp) != null)
		{
			this.CompleteStep(true);
			yield break;
		}
		this.SetupHUD();
		AudioManager.instance.PlayAmbient(AudioManager.instance.AttackMusic, true);
		this.SpawnSecondAttackers(2000);
		BuildingModel sheriffBuilding = null;
		for (int i = 0; i < this.player.Town.Buildings.Count; i++)
		{
			BuildingModel buildingModel = this.player.Town.Buildings[i];
			// Each building with a Guard gets a weapon boost equal to minus its own damage per
			// second, so 12 DPS gives -12. sheriffBuilding ends up as the last such building in
			// list order, or null if there is none.
			if (buildingModel.Guard != null)
			{
				sheriffBuilding = this.player.Town.Buildings[i];
				buildingModel.Guard.Weapon.SetBoost(-buildingModel.Guard.Weapon.DamagePerSecond);
			}
		}
		for (int j = 0; j < this.player.Town.Characters.Count; j++)
		{
			if (this.player.Town.Characters[j].Attacker)
			{
				this.player.Town.Characters[j].CharacterController.SetAttackTarget(sheriffBuilding, false, 0L, 0L);
			}
		}
		yield return new WaitForSeconds(2f);
		yield return this.dialog.SayRight("sheriff_right", "IntroSerious", "LOC_TUTORIAL_STEP17D", false, default(Vector3));
		yield return this.dialog.Hide();
		base.SetAnalyticsStep("45. Can't handle them");
		this.Pan(sheriffBuilding, this.cameraController.distance, 1f);
		this.allowShop = true;
		this.hud.shop.CurrentTab = 1;
		this.hud.clickableShop.gameObject.SetActive(true);
		base.ShowArrow("shop", false);
		yield return base.StartCoroutine(this.WaitClick("shop", true));
		this.allowShop = false;
		base.SetAnalyticsStep("46. Tap build for camp");
		base.ShowArrow("shop-card", true);
		yield return base.StartCoroutine(this.WaitClick("shop-card", true));
		base.SetAnalyticsStep("47. Tap camp");
		base.ShowArrow("place-building", false);
		yield return base.StartCoroutine(this.WaitClick("place-building", true));
		base.SetAnalyticsStep("48. Place camp");
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Final tutorial defence. It takes SpawnSecondAttackers' result as the shared target, which is
	/// either a living outlaw or the newly spawned TinMan, and enters Defending after 3 seconds. It
	/// spawns one gunslinger at the camp's grid position for each Gunslinger card, so five cards
	/// give five gunslingers. It returns to Normal once all attackers are dead.
	/// </summary>
	protected IEnumerator TownDefences()
	{
		this.SetupHUD();
		CharacterModel outlaw = this.SpawnSecondAttackers(0);
		AudioManager.instance.PlayAmbient(AudioManager.instance.AttackMusic, true);
		yield return new WaitForSeconds(3f);
		this.player.Manager.SetState(DrillModelManagerState.Defending);
		BuildingModel camp = this.town.GetBuilding(BuildingType.Camp);
		GridPosition campPos = camp.GridPosition;
		for (int i = 0; i < this.player.Troops.Cards.Count; i++)
		{
			if (this.player.Troops.Cards[i].CardData.CharacterType == CharacterType.Gunslinger)
			{
				CharacterModel gunslinger = this.SpawnCharacter(CharacterType.Gunslinger, campPos.x, campPos.y, false, false, 0, CharacterState.Idle);
				gunslinger.CharacterController.SetAttackTarget(outlaw, true, 0L, 0L);
			}
		}
		yield return base.StartCoroutine(this.WaitAllAttackersDead());
		this.player.Manager.SetState(DrillModelManagerState.Normal);
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Victory jingle and two dialogue lines. No Hide is called here, so the last line stays up
	/// until a later step hides the dialog.
	/// </summary>
	protected IEnumerator DefenceAftermatch()
	{
		this.SetupHUD();
		yield return new WaitForSeconds(2f);
		AudioManager.PlayEffect(AudioManager.instance.SuccessJingle, false, true);
		AudioManager.instance.PlayAmbient(AudioManager.instance.TownAtmosphere, true);
		yield return this.dialog.SayRight("driller_right", "IntroFurious", "LOC_TUTORIAL_STEP18A", false, default(Vector3));
		base.SetAnalyticsStep("49. You fools");
		yield return this.dialog.SayRight("sheriff_right", "IntroSerious", "LOC_TUTORIAL_STEP18B", false, default(Vector3));
		base.SetAnalyticsStep("50. Quite the nemesis");
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Skipped when a PonyExpress exists. After SetupHUD it switches the meters and shop back on,
	/// because step 16 hides the shop again. Then it leads through building from shop tab 1.
	/// </summary>
	protected IEnumerator BuildingPonyExpress()
	{
		if (this.town.GetBuilding(BuildingType.PonyExpress) != null)
		{
			this.CompleteStep(true);
			yield break;
		}
		this.SetupHUD();
		this.hud.coinsMeter.SetActive(true);
		this.hud.goodsMeter.SetActive(true);
		this.hud.diamondsMeter.SetActive(true);
		this.hud.campSpaceMeter.SetActive(true);
		this.hud.healingMeterContainer.SetActive(true);
		this.hud.clickableShop.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.5f);
		yield return this.dialog.SayRight("sheriff_right", "IntroSerious", "LOC_TUTORIAL_STEP18F", false, default(Vector3));
		base.SetAnalyticsStep("51. Get us a Pony");
		yield return this.dialog.Hide();
		this.allowShop = true;
		this.hud.shop.CurrentTab = 1;
		base.ShowArrow("shop", false);
		yield return base.StartCoroutine(this.WaitClick("shop", true));
		this.allowShop = false;
		base.SetAnalyticsStep("52. Tap build for Pony Express");
		base.ShowArrow("shop-card", true);
		yield return base.StartCoroutine(this.WaitClick("shop-card", true));
		base.SetAnalyticsStep("53. Tap Pony Express");
		base.ShowArrow("place-building", false);
		yield return base.StartCoroutine(this.WaitClick("place-building", true));
		base.SetAnalyticsStep("54. Place Pony Express");
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Opens the map with tiles locked so a tile tap cannot come before the dialogue. It then
	/// unlocks tiles for one unrevealed-tile tap and locks them again for the tile menu.
	/// PonyExpressStarted is set directly on the model, and completion goes through a command so it
	/// is stored.
	/// </summary>
	protected IEnumerator MapWithPonyExpress()
	{
		this.SetupHUD();
		this.allowMapTile = false;
		yield return this.dialog.Hide();
		yield return new WaitForSeconds(2.5f);
		this.allowMap = true;
		this.hud.clickableMapToggle.gameObject.SetActive(true);
		base.ShowArrow("map", false);
		yield return base.StartCoroutine(this.WaitClick("map", true));
		this.allowMap = false;
		this.player.Tutorial.PonyExpressStarted = true;
		GameManager gm = GameManager.instance;
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP_SENDPONY", false, default(Vector3));
		base.SetAnalyticsStep("55. Send out a Pony");
		yield return this.dialog.Hide();
		this.allowMapTile = true;
		MapManager.instance.mapView.SetUnrevealedTilesVisible(true);
		base.ShowArrow("map-tile-unrevealed", false);
		yield return base.StartCoroutine(this.WaitClick("map-tile-unrevealed", true));
		base.SetAnalyticsStep("56. Tile unreveal clicked");
		this.allowMapTile = false;
		base.ShowArrow("map-tile-menu", false);
		yield return base.StartCoroutine(this.WaitClick("map-tile-menu", true));
		base.SetAnalyticsStep("57. Pony sent");
		SetTutorialStepCommand command = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		command.PonyExpressCompleted = true;
		// Every recorded flag in this class follows the same pair: ExecuteCommand applies the
		// change and ForceUpdate refreshes listeners on the player model.
		gm.modelManager.ExecuteCommand(command);
		gm.playerModel.ForceUpdate();
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// A player with at least one PvE win gets PVECompleted recorded and the step completes.
	/// Otherwise it makes sure the map is open and hides the map toggle so the map cannot be
	/// closed. It then allows map and tile input until the PvE site is tapped. This path returns
	/// without calling CompleteStep.
	/// </summary>
	protected IEnumerator StartingPvEBattle()
	{
		if (this.player.Statistics.PVEWon >= 1)
		{
			GameManager gm = GameManager.instance;
			SetTutorialStepCommand command = new SetTutorialStepCommand(gm.playerModel.Tutorial);
			command.PVECompleted = true;
			gm.modelManager.ExecuteCommand(command);
			gm.playerModel.ForceUpdate();
			this.CompleteStep(true);
			yield break;
		}
		if (!MapManager.instance.mapActive)
		{
			this.allowMap = true;
			base.ShowArrow("map", false);
			yield return base.StartCoroutine(this.WaitClick("map", true));
			this.allowMap = false;
		}
		this.hud.clickableMapToggle.gameObject.SetActive(false);
		yield return new WaitForSeconds(1f);
		yield return this.dialog.SayRight("sheriff_right", "IntroSerious", "LOC_TUTORIAL_STEP19", false, default(Vector3));
		base.SetAnalyticsStep("58. One of the farms");
		yield return this.dialog.Hide();
		base.ShowArrow("pve", false);
		this.allowMap = true;
		this.allowMapTile = true;
		yield return base.StartCoroutine(this.WaitClick("map-pve", true));
		base.SetAnalyticsStep("59. PvE mission tapped");
		this.allowMap = false;
		this.allowMapTile = false;
		yield break;
	}

	/// <summary>
	/// Battle-side guide. Return and raid buttons are hidden and deployment is blocked during the
	/// opening dialogue. Deployment is then enabled and five taps are counted from 0/5 to 5/5. The
	/// last notice lasts 4 seconds.
	/// </summary>
	protected IEnumerator IntroduceDeployment()
	{
		this.hud.returnButton.SetActive(false);
		this.hud.raidButtonsPlaceHolder.SetActive(false);
		this.hud.DeploymentPointBar.SetActive(false);
		this.allowTroopDeployment = false;
		yield return new WaitForSeconds(2f);
		this.Pan(new Vector3(-8f, 55f), 500f, 1f);
		yield return new WaitForSeconds(1f);
		yield return this.dialog.SayRight("gunslinger_right", "IntroShocked", "LOC_TUTORIAL_STEP19A", false, default(Vector3));
		base.SetAnalyticsStep("60. What in the blazes");
		yield return this.dialog.SayRight("driller_right", "IntroAngry", "LOC_TUTORIAL_STEP19B", false, default(Vector3));
		base.SetAnalyticsStep("61. Beautiful oil derrick");
		yield return this.dialog.SayRight("gunslinger_right", "IntroSmug", "LOC_TUTORIAL_STEP19C", false, default(Vector3));
		base.SetAnalyticsStep("62. We're taking it down");
		base.SetAnalyticsStep("63. Field your gunslingers");
		yield return this.dialog.Hide();
		this.Pan(new Vector3(17f, 33f), 900f, 1f);
		this.allowTroopDeployment = true;
		this.hud.raidButtonsPlaceHolder.SetActive(true);
		this.hud.DeploymentPointBar.SetActive(true);
		base.ShowArrow("deployment-area", false);
		string notification = LocalizationManager.GetText("LOC_TAP_TO_DEPLOY", new object[]
		{
			0,
			5
		});
		this.hud.SetNotificationText(notification, 120f, false);
		yield return base.StartCoroutine(this.WaitChange(this.town, "characters", 0, false));
		notification = LocalizationManager.GetText("LOC_TAP_TO_DEPLOY", new object[]
		{
			1,
			5
		});
		this.hud.SetNotificationText(notification, 120f, false);
		yield return base.StartCoroutine(this.WaitChange(this.town, "characters", 0, false));
		notification = LocalizationManager.GetText("LOC_TAP_TO_DEPLOY", new object[]
		{
			2,
			5
		});
		this.hud.SetNotificationText(notification, 120f, false);
		yield return base.StartCoroutine(this.WaitChange(this.town, "characters", 0, false));
		notification = LocalizationManager.GetText("LOC_TAP_TO_DEPLOY", new object[]
		{
			3,
			5
		});
		this.hud.SetNotificationText(notification, 120f, false);
		yield return base.StartCoroutine(this.WaitChange(this.town, "characters", 0, false));
		notification = LocalizationManager.GetText("LOC_TAP_TO_DEPLOY", new object[]
		{
			4,
			5
		});
		this.hud.SetNotificationText(notification, 120f, false);
		yield return base.StartCoroutine(this.WaitChange(this.town, "characters", 0, true));
		notification = LocalizationManager.GetText("LOC_TAP_TO_DEPLOY", new object[]
		{
			5,
			5
		});
		this.hud.SetNotificationText(notification, 4f, false);
		yield break;
	}

	/// <summary>
	/// Public so code outside the step table can start it. ForceHideArrow is held true for the
	/// duration of the line so no arrow reappears over the dialogue, and is released afterwards.
	/// </summary>
	public IEnumerator PVEBattleEnd()
	{
		yield return new WaitForSeconds(1f);
		this.hud.HideNotification();
		base.ForceHideArrow = true;
		base.HideArrow();
		yield return this.dialog.SayRight("driller_right", "IntroFurious", "LOC_TUTORIAL_STEP21A", false, default(Vector3));
		base.SetAnalyticsStep("64. Curse you, vandals");
		yield return this.dialog.Hide();
		base.ForceHideArrow = false;
		yield break;
	}

	/// <summary>
	/// Waits 3 seconds and then polls every 0.2 seconds until the raid result screen closes. It
	/// makes sure the map is open, plays a thank-you line and waits for the player's name to change
	/// after PromptPlayerName. Because the map is known to be open, the ToggleMap that follows
	/// closes it. The chosen name then fills the newspaper headline, and the step waits for the
	/// newspaper to be clicked.
	/// </summary>
	protected IEnumerator MapAfterBattle()
	{
		yield return new WaitForSeconds(3f);
		while (this.hud.raidResult.Active)
		{
			yield return new WaitForSeconds(0.2f);
		}
		if (!MapManager.instance.mapActive)
		{
			GameManager.instance.ToggleMap();
		}
		this.allowMap = false;
		yield return this.dialog.SayLeft("prospector_left", "Intro", "LOC_TUTORIAL_STEP21B", false, default(Vector3));
		base.SetAnalyticsStep("65. Thanks for saving");
		yield return this.dialog.Hide();
		this.hud.PromptPlayerName();
		yield return base.StartCoroutine(this.WaitChange(this.player, "name", 0, true));
		base.SetAnalyticsStep("66. Name");
		GameManager.instance.ToggleMap();
		string headline = LocalizationManager.GetText("LOC_TUTORIAL_STEP10A", new object[]
		{
			this.player.Name
		});
		this.hud.Newspaper.Headline.text = headline;
		this.hud.Newspaper.Open(true, null, true);
		yield return base.StartCoroutine(this.hud.Newspaper.WaitForClick());
		this.hud.Newspaper.CloseWithAnimation();
		this.CompleteStep(true);
		yield break;
	}

	/// <summary>
	/// Closing step. If the map is still open it waits for the player to toggle it closed. It then
	/// restores player info and settings, plays the final line, reports the tutorial-complete
	/// progress at 100 and waits for the IAP notice to be read. After that it turns every HUD
	/// element hidden earlier back on and completes the step.
	/// </summary>
	protected IEnumerator FUECompleted()
	{
		if (MapManager.instance.mapActive)
		{
			this.allowMap = true;
			base.ShowArrow("map", false);
			yield return base.StartCoroutine(this.WaitClick("map", true));
		}
		this.hud.playerInfo.SetActive(true);
		this.hud.SettingsButton.SetActive(true);
		this.SetTownControls(false);
		this.SetupHUD();
		AudioManager.instance.PlayAmbient(AudioManager.instance.TownAtmosphere, true);
		yield return new WaitForSeconds(2f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP18C", false, default(Vector3));
		yield return this.dialog.Hide();
		base.SetAnalyticsStep("67. Town is shaping up");
		base.SetAnalyticsStep("68. A lot more resources");
		GameManager.instance.gameCenterManager.ReportProgress("CP_WEST_TUTORIAL_COMPLETED", 100f);
		TownManager.instance.townView.PromptIAPNotification();
		yield return base.StartCoroutine(this.WaitClick("IAPRead", true));
		this.SetTownControls(true);
		this.hud.clickableMapToggle.gameObject.SetActive(true);
		this.hud.HighscoreButton.SetActive(true);
		this.hud.AchievementsButton.SetActive(true);
		this.hud.clickableSaloonDrawTimer.gameObject.SetActive(true);
		this.hud.clickableBattleCardManagement.gameObject.SetActive(true);
		this.hud.clickableTownCardManagement.gameObject.SetActive(true);
		this.hud.coinsMeter.SetActive(true);
		this.hud.goodsMeter.SetActive(true);
		this.hud.diamondsMeter.SetActive(true);
		this.hud.campSpaceMeter.SetActive(true);
		this.hud.healingMeterContainer.SetActive(true);
		this.hud.recruitChoose.BoosterTweener.gameObject.SetActive(true);
		this.hud.UpdateTroopAmounts();
		this.CompleteStep(true);
		MapManager.instance.mapView.Init();
		this.hud.UpdateTroopAmounts();
		// Checked after CompleteStep, so the invite dialog opens only when the tutorial no longer
		// reports Running, the player is not visiting and has an inviter who is not yet rewarded.
		if (GameManager.instance.modelManager.VisitMode == BaseModel.VisitMode.None && !TutorialLogic.instance.Running && GameManager.instance.playerModel.Inviter != null && !GameManager.instance.playerModel.Inviter.Rewarded)
		{
			TownManager.instance.townView.hud.FBInviteDialog.Open();
		}
		yield break;
	}

	/// <summary>
	/// Waits one frame, then clears Running before showing the arrow. Allow therefore permits every
	/// id while the arrow waits for a map click, so the player is not locked in.
	/// </summary>
	protected IEnumerator ShowMapArrow()
	{
		yield return 0;
		this.Running = false;
		base.ShowArrow("map", false);
		yield return base.StartCoroutine(this.WaitClick("map", true));
		yield break;
	}

	/// <summary>
	/// Allows map tiles, plays the PvE hint and points at the PvE site, then ends on a map click by
	/// clearing Running.
	/// </summary>
	protected IEnumerator IntroduceMap()
	{
		this.allowMap = false;
		this.allowMapTile = true;
		yield return new WaitForSeconds(1f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP19", false, default(Vector3));
		yield return this.dialog.Hide();
		yield return new WaitForSeconds(0.5f);
		base.ShowArrow("pve", false);
		this.allowMap = true;
		yield return base.StartCoroutine(this.WaitClick("map", true));
		this.Running = false;
		DrillLog.Log("end IntroduceMap");
		yield break;
	}

	/// <summary>
	/// Blocks the map during two lines of dialogue, then records PVECompleted and ends.
	/// </summary>
	protected IEnumerator PVEAftermatch()
	{
		this.allowMap = false;
		yield return new WaitForSeconds(1f);
		yield return this.dialog.SayRight("outlaw_defeated_right", "IntroDefeated", "LOC_TUTORIAL_STEP21A", false, default(Vector3));
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP21B", false, default(Vector3));
		yield return this.dialog.Hide();
		GameManager instance = GameManager.instance;
		SetTutorialStepCommand command = new SetTutorialStepCommand(instance.playerModel.Tutorial);
		command.PVECompleted = true;
		instance.modelManager.ExecuteCommand(command);
		instance.playerModel.ForceUpdate();
		this.Running = false;
		yield break;
	}

	/// <summary>
	/// Shows the raid button tutorial circles only while the explanation is on screen, then records
	/// DeploymentPointsCompleted.
	/// </summary>
	protected IEnumerator IntroduceDeploymentPoints()
	{
		yield return new WaitForSeconds(1f);
		this.hud.raidUnitButtonsInstance.EnableTutorialCircles(true);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP22", false, default(Vector3));
		yield return this.dialog.Hide();
		this.hud.raidUnitButtonsInstance.EnableTutorialCircles(false);
		GameManager instance = GameManager.instance;
		SetTutorialStepCommand command = new SetTutorialStepCommand(instance.playerModel.Tutorial);
		command.DeploymentPointsCompleted = true;
		instance.modelManager.ExecuteCommand(command);
		instance.playerModel.ForceUpdate();
		this.Running = false;
		yield break;
	}

	/// <summary>
	/// Premium deck lesson. It aborts unless PvE is done, the town has loaded on the client, this
	/// is the first draw (or a premium lesson is already under way), the deck is not yet done, the
	/// player is not visiting and no recruit or building menu blocks it.
	/// </summary>
	protected IEnumerator IntroducePremiumDeck()
	{
		GameManager instance = GameManager.instance;
		// The housing test aborts when troops' housing + 3 + 1 with the ExtraDraw booster -
		// CurrentDrawCount + 1 exceeds capacity. Example: troops use 10, no booster, draw count 1,
		// giving 10 + 3 + 0 - 1 + 1 = 13. Capacity 14 continues and 12 aborts.
		if (!instance.playerModel.Tutorial.PVECompleted || !instance.playerModel.Town.ClientLoaded || (instance.playerModel.Recruit.CurrentDrawCount != 1 && !this.player.Tutorial.InPremium) || this.player.Troops.GetHousingSpace() + 3 + (this.player.HasBooster(BoosterType.ExtraDraw) ? 1 : 0) - this.player.Recruit.CurrentDrawCount + 1 > this.player.GetHousingSpace() || instance.playerModel.Tutorial.PremiumDeckCompleted || instance.playerModel.Manager.VisitMode != BaseModel.VisitMode.None || instance.HasOpenMenus(new Type[]
		{
			typeof(RecruitChoose),
			typeof(BuildingMenu)
		}) || (!TownManager.instance.IsEnabled && !TownManager.instance.townView.hud.recruitChoose.isOpen))
		{
			this.Running = false;
			yield break;
		}
		// InPremiumDeck is recorded before any dialogue so the other lessons, which check
		// Tutorial.InPremium, stay away while this one runs.
		SetTutorialStepCommand premiumTutorialCommand = new SetTutorialStepCommand(instance.playerModel.Tutorial);
		premiumTutorialCommand.InPremiumDeck = true;
		instance.modelManager.ExecuteCommand(premiumTutorialCommand);
		instance.playerModel.ForceUpdate();
		this.allowPremium = true;
		// When the recruit screen is closed, it deselects, explains, pans to the Saloon and waits
		// for it to open. When it is already open, this block is skipped.
		if (!TownManager.instance.townView.hud.recruitChoose.isOpen)
		{
			this.allowDeselect = true;
			TownManager.instance.townView.SelectBuilding(null);
			this.allowDeselect = false;
			yield return new WaitForSeconds(1f);
			yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP23A", true, default(Vector3));
			yield return this.dialog.Hide();
			BuildingModel saloon = this.town.GetBuilding(BuildingType.Saloon);
			this.Pan(saloon, this.cameraController.distance, 1f);
			this.allowRecruit = true;
			this.allowSaloon = true;
			base.ShowArrow("recruit-indicator", false);
			yield return base.StartCoroutine(this.WaitClick("saloon-open", true));
			this.allowSaloon = false;
			this.allowRecruit = false;
		}
		this.hud.recruitChoose.CooldownBoxHolder.SetActive(false);
		this.hud.recruitChoose.UpdateLabels();
		this.hud.recruitChoose.SetPremiumDeckAnim(false);
		yield return this.dialog.Hide();
		// The premium box and first pick are taught only on the first draw.
		if (instance.playerModel.Recruit.CurrentDrawCount == 1)
		{
			yield return new WaitForSeconds(1f);
			yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP23B", true, default(Vector3));
			yield return this.dialog.Hide();
			this.allowPremiumDeck = true;
			base.ShowArrow("saloon-box-premium", false);
			yield return base.StartCoroutine(this.WaitClick("saloon-box-premium", true));
			this.allowPremiumDeck = false;
			this.allowRecruit = true;
			yield return base.StartCoroutine(this.WaitClick("saloon-card", true));
		}
		// Each check reads CurrentDrawCount fresh after the previous wait, so the chain goes on
		// only while the count has reached the next value. The fourth wait also needs the
		// ExtraDraw booster, which matches the extra slot in the housing test.
		this.allowRecruit = true;
		if (instance.playerModel.Recruit.CurrentDrawCount == 2)
		{
			yield return base.StartCoroutine(this.WaitClick("saloon-card", false));
		}
		if (instance.playerModel.Recruit.CurrentDrawCount == 3)
		{
			yield return base.StartCoroutine(this.WaitClick("saloon-card", false));
		}
		if (instance.playerModel.Recruit.CurrentDrawCount == 4 && instance.playerModel.HasBooster(BoosterType.ExtraDraw))
		{
			yield return base.StartCoroutine(this.WaitClick("saloon-card", false));
		}
		this.allowRecruit = false;
		// PremiumDeckCompleted is stored before draw-done, so the deck counts as done even if the
		// player leaves during the closing dialogue.
		SetTutorialStepCommand premiumDeckCompletedCommand = new SetTutorialStepCommand(instance.playerModel.Tutorial);
		premiumDeckCompletedCommand.PremiumDeckCompleted = true;
		instance.modelManager.ExecuteCommand(premiumDeckCompletedCommand);
		instance.playerModel.ForceUpdate();
		this.allowPremium = false;
		this.hud.recruitChoose.DrawMoreContainer.SetActive(true);
		base.ShowArrow("draw-done", false);
		yield return base.StartCoroutine(this.WaitClick("draw-done", true));
		this.hud.recruitChoose.CooldownBoxHolder.SetActive(true);
		this.hud.recruitChoose.DrawMoreContainer.SetActive(false);
		yield return new WaitForSeconds(0.5f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP23C", true, default(Vector3));
		yield return new WaitForSeconds(0.5f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP23D", true, default(Vector3));
		yield return this.dialog.Hide();
		this.Running = false;
		this.hud.recruitChoose.UpdateLabels();
		this.hud.recruitChoose.SetPremiumDeckAnim(false);
		yield break;
	}

	/// <summary>
	/// Uses the town's Camp, or an OutlawCamp if there is none, and ends at once when neither
	/// exists. It points at the camp and waits for its "NewDeploymentArea" change before recording
	/// CampsCompleted.
	/// </summary>
	protected IEnumerator IntroduceCamps()
	{
		BuildingModel camp = this.player.Town.GetBuilding(BuildingType.Camp);
		if (camp == null)
		{
			camp = this.player.Town.GetBuilding(BuildingType.OutlawCamp);
		}
		if (camp == null)
		{
			this.Running = false;
			yield break;
		}
		yield return new WaitForSeconds(1f);
		this.cameraController.CancelPan();
		this.Pan(camp, this.cameraController.distance, 1f);
		base.ShowArrow(camp);
		// In portrait orientation the right speech bubble moves up 150 units so it does not cover
		// the camp. It is reset to zero after the line.
		bool portrait = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
		Vector2 offset = portrait ? new Vector2(0f, 150f) : Vector2.zero;
		this.dialog.OffsetRightBubble(offset);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP24", false, default(Vector3));
		yield return this.dialog.Hide();
		this.dialog.OffsetRightBubble(Vector2.zero);
		base.ShowArrow(camp);
		yield return base.StartCoroutine(this.WaitChange(camp, "NewDeploymentArea", 5, true));
		base.HideArrow();
		GameManager instance = GameManager.instance;
		SetTutorialStepCommand command = new SetTutorialStepCommand(instance.playerModel.Tutorial);
		command.CampsCompleted = true;
		instance.modelManager.ExecuteCommand(command);
		instance.playerModel.ForceUpdate();
		this.Running = false;
		yield break;
	}

	/// <summary>
	/// Runs only once the Rally ability is built. The arrow id joins the enum name, giving
	/// "BattleAbility-Rally". The lesson waits for a "battleabilityrally" change on the player and
	/// then records RallyCompleted.
	/// </summary>
	protected IEnumerator IntroduceRally()
	{
		GameManager instance = GameManager.instance;
		BattleAbilityModel ability = instance.playerModel.GetBattleAbility(BattleAbilityType.Rally);
		if (!ability.IsBuilt)
		{
			this.Running = false;
			yield break;
		}
		yield return new WaitForSeconds(1f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP25", false, default(Vector3));
		yield return this.dialog.Hide();
		base.ShowArrow("BattleAbility-" + BattleAbilityType.Rally, false);
		yield return base.StartCoroutine(this.WaitChange(instance.playerModel, "battleabilityrally", 5, true));
		base.HideArrow();
		SetTutorialStepCommand command = new SetTutorialStepCommand(instance.playerModel.Tutorial);
		command.RallyCompleted = true;
		instance.modelManager.ExecuteCommand(command);
		instance.playerModel.ForceUpdate();
		this.Running = false;
		yield break;
	}

	/// <summary>
	/// Standalone version of the pony part of MapWithPonyExpress. It allows one unrevealed-tile
	/// tap, locks tiles for the menu tap and then sets allowMapTile back to its default of true
	/// before recording completion and playing the follow-up line.
	/// </summary>
	protected IEnumerator IntroducePonyExpress()
	{
		this.player.Tutorial.PonyExpressStarted = true;
		GameManager gm = GameManager.instance;
		this.allowMapTile = true;
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP_SENDPONY", false, default(Vector3));
		yield return this.dialog.Hide();
		MapManager.instance.mapView.SetUnrevealedTilesVisible(true);
		base.ShowArrow("map-tile-unrevealed", false);
		yield return base.StartCoroutine(this.WaitClick("map-tile-unrevealed", true));
		this.allowMapTile = false;
		base.ShowArrow("map-tile-menu", false);
		yield return base.StartCoroutine(this.WaitClick("map-tile-menu", true));
		this.allowMapTile = true;
		SetTutorialStepCommand command = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		command.PonyExpressCompleted = true;
		gm.modelManager.ExecuteCommand(command);
		gm.playerModel.ForceUpdate();
		yield return new WaitForSeconds(1.5f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP_INTRODUCEPONY", false, default(Vector3));
		yield return this.dialog.Hide();
		this.Running = false;
		yield break;
	}

	/// <summary>
	/// Aborts during a premium lesson or while a new building is being placed. Otherwise it plays
	/// the fort reminder and stores the current session count in FortRemindedSession, which
	/// CanFortReminderBeRun and CanPonyExpressReminderBeRun compare against the interval.
	/// </summary>
	protected IEnumerator RemindFort()
	{
		if (this.player.Tutorial.InPremium || TownManager.instance.townView.placingNew)
		{
			this.Running = false;
			yield break;
		}
		GameManager gm = GameManager.instance;
		yield return new WaitForSeconds(2f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_FORT_REMIND", false, default(Vector3));
		yield return this.dialog.Hide();
		SetTutorialStepCommand command = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		command.FortRemindedSession = gm.playerModel.Statistics.SessionCount;
		gm.modelManager.ExecuteCommand(command);
		gm.playerModel.ForceUpdate();
		this.Running = false;
		yield break;
	}

	/// <summary>
	/// Same as RemindFort but stores PonyRemindedSession. Example: a reminder in session 12 with
	/// interval 3 keeps both reminders quiet until session 16.
	/// </summary>
	protected IEnumerator RemindPonyExpress()
	{
		if (this.player.Tutorial.InPremium || TownManager.instance.townView.placingNew)
		{
			this.Running = false;
			yield break;
		}
		GameManager gm = GameManager.instance;
		yield return new WaitForSeconds(2f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_PONY_REMIND", false, default(Vector3));
		yield return this.dialog.Hide();
		SetTutorialStepCommand command = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		command.PonyRemindedSession = gm.playerModel.Statistics.SessionCount;
		gm.modelManager.ExecuteCommand(command);
		gm.playerModel.ForceUpdate();
		this.Running = false;
		yield break;
	}

	/// <summary>
	/// Card merge lesson. It marks MergeStarted on the model and flies three Gunslinger card
	/// animations from the screen origin to the battle card button, started at offsets 0, 1/3 and
	/// 2/3. It then leads through card info and two merge clicks. Recording MergeAllowed makes
	/// CanStartCardMergeTutorial return false from then on.
	/// </summary>
	protected IEnumerator IntroduceCardMerge()
	{
		if (this.player.Tutorial.InPremium || TownManager.instance.townView.placingNew)
		{
			this.Running = false;
			yield break;
		}
		GameManager gm = GameManager.instance;
		this.player.Tutorial.MergeStarted = true;
		yield return new WaitForSeconds(1f);
		yield return this.dialog.SayRight("gunslinger_right", "IntroSmug", "LOC_TUTORIAL_CARD_MERGE_STEP1", false, default(Vector3));
		yield return this.dialog.Hide();
		Vector3 endPosition = CameraController.GetScreenPosition(this.hud.hudCamera, this.hud.clickableBattleCardManagement.gameObject.transform.position);
		// The animated card uses the economy's level-1 Gunslinger data, the same card
		// CanStartCardMergeTutorial requires.
		TroopCard card = new TroopCard(gm.modelManager.GameEconomyData.GetCardData(CardData.GetId(CardName.Gunslinger, 1)));
		for (int i = 0; i < 3; i++)
		{
			DeployAnim anim = this.hud.CreateDeployAnim();
			anim.StartAnimation(Vector3.zero, endPosition, card, i / 3f, null, null);
		}
		yield return new WaitForSeconds(2f);
		this.allowCardMerge = true;
		this.allowBattleCards = true;
		base.ShowArrow("battle-card-management", false);
		yield return base.StartCoroutine(this.WaitClick("battle-card-management", true));
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_CARD_MERGE_STEP2", false, default(Vector3));
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_CARD_MERGE_STEP3", false, default(Vector3));
		yield return this.dialog.Hide();
		this.allowCardInfo = true;
		this.hud.troopManagement.SetTutorialArrow(CardName.Gunslinger, 1);
		base.ShowArrow("card-info", false);
		yield return base.StartCoroutine(this.WaitClick("card-info", true));
		this.allowCardInfo = false;
		base.ShowArrow("merge-card", false);
		yield return base.StartCoroutine(this.WaitClick("merge-card", true));
		base.ShowArrow("merge-card", false);
		yield return base.StartCoroutine(this.WaitClick("merge-card", true));
		this.allowCardMerge = false;
		SetTutorialStepCommand command = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		command.MergeAllowed = true;
		gm.modelManager.ExecuteCommand(command);
		gm.playerModel.ForceUpdate();
		this.allowBattleCards = false;
		yield return new WaitForSeconds(4f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_CARD_MERGE_STEP4", false, default(Vector3));
		yield return this.dialog.Hide();
		this.Running = false;
		yield break;
	}

	/// <summary>
	/// Plays two PvP lines and records PVPIntroduced.
	/// </summary>
	protected IEnumerator IntroducePVP()
	{
		GameManager gm = GameManager.instance;
		yield return new WaitForSeconds(2f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP_PVP", false, default(Vector3));
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_STEP_PVP_EXT", false, default(Vector3));
		yield return this.dialog.Hide();
		SetTutorialStepCommand command = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		command.PVPIntroduced = true;
		gm.modelManager.ExecuteCommand(command);
		gm.playerModel.ForceUpdate();
		this.Running = false;
		yield break;
	}

	/// <summary>
	/// Aborts during a premium lesson or while placing a building, otherwise shows the merge
	/// warning once and records MergeWarning.
	/// </summary>
	protected IEnumerator MergeWarning()
	{
		if (this.player.Tutorial.InPremium || TownManager.instance.townView.placingNew)
		{
			this.Running = false;
			yield break;
		}
		GameManager gm = GameManager.instance;
		yield return new WaitForSeconds(0.5f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TUTORIAL_CARD_MERGE_STEP5", false, default(Vector3));
		yield return this.dialog.Hide();
		SetTutorialStepCommand command = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		command.MergeWarning = true;
		gm.modelManager.ExecuteCommand(command);
		gm.playerModel.ForceUpdate();
		this.Running = false;
		yield break;
	}

	/// <summary>
	/// Also aborts while the map is open, because the lesson opens the town shop. Otherwise it
	/// points at shop tab 2 and ends after the shop click without recording a flag.
	/// </summary>
	protected IEnumerator GuardMigration()
	{
		if (this.player.Tutorial.InPremium || TownManager.instance.townView.placingNew || MapManager.instance.mapActive)
		{
			this.Running = false;
			yield break;
		}
		yield return new WaitForSeconds(0.5f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_GUARD_MIGRATION", false, default(Vector3));
		yield return this.dialog.Hide();
		this.allowShop = true;
		this.hud.shop.CurrentTab = 2;
		base.ShowArrow("shop", false);
		yield return base.StartCoroutine(this.WaitClick("shop", true));
		this.allowShop = false;
		this.Running = false;
		yield break;
	}

	/// <summary>
	/// Aborts during a premium lesson or placement, otherwise explains the raid and records
	/// IntroduceTownRaided.
	/// </summary>
	private IEnumerator IntroduceTownRaided()
	{
		if (this.player.Tutorial.InPremium || TownManager.instance.townView.placingNew)
		{
			this.Running = false;
			yield break;
		}
		GameManager gm = GameManager.instance;
		yield return new WaitForSeconds(0.5f);
		yield return this.dialog.SayRight("sheriff_right", "IntroSerious", "LOC_TOWN_RAIDED", false, default(Vector3));
		yield return this.dialog.Hide();
		SetTutorialStepCommand command = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		command.IntroduceTownRaided = true;
		gm.modelManager.ExecuteCommand(command);
		gm.playerModel.ForceUpdate();
		this.Running = false;
		yield break;
	}

	/// <summary>
	/// Same guard. It plays two locked-station lines and records TrainStationTeased.
	/// </summary>
	private IEnumerator TeaseTrainStation()
	{
		if (this.player.Tutorial.InPremium || TownManager.instance.townView.placingNew)
		{
			this.Running = false;
			yield break;
		}
		GameManager gm = GameManager.instance;
		yield return new WaitForSeconds(0.5f);
		yield return this.dialog.SayRight("sheriff_right", "IntroSerious", "LOC_TRAINSTATION_LOCKED1", false, default(Vector3));
		yield return this.dialog.SayRight("sheriff_right", "IntroSerious", "LOC_TRAINSTATION_LOCKED2", false, default(Vector3));
		yield return this.dialog.Hide();
		SetTutorialStepCommand command = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		command.TrainStationTeased = true;
		gm.modelManager.ExecuteCommand(command);
		gm.playerModel.ForceUpdate();
		this.Running = false;
		yield break;
	}

	/// <summary>
	/// Closes the map if open, pans to the RailStation and after the dialogue runs the station
	/// upgrade as a command. Running is cleared before Run starts IntroduceTrainStation, so the
	/// follow-up begins as a new lesson.
	/// </summary>
	private IEnumerator UpgradeTrainStation()
	{
		if (this.player.Tutorial.InPremium || TownManager.instance.townView.placingNew)
		{
			this.Running = false;
			yield break;
		}
		GameManager gm = GameManager.instance;
		yield return new WaitForSeconds(0.5f);
		this.SetTownControls(false);
		if (MapManager.instance.mapActive)
		{
			GameManager.instance.ToggleMap();
		}
		BuildingModel station = this.town.GetBuilding(BuildingType.RailStation);
		this.Pan(station, this.cameraController.distance, 1f);
		yield return new WaitForSeconds(1.5f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TRAINSTATION_UPGRADE1", false, default(Vector3));
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TRAINSTATION_UPGRADE2", false, default(Vector3));
		yield return this.dialog.Hide();
		this.SetTownControls(true);
		UpgradeBuildingCommand upgradeCommand = new UpgradeBuildingCommand(station);
		gm.modelManager.ExecuteCommand(upgradeCommand);
		gm.playerModel.ForceUpdate();
		this.Running = false;
		base.Run("IntroduceTrainStation");
		yield break;
	}

	/// <summary>
	/// The event type comes from the latest posse event at the player's timestamp and picks the
	/// cattle or gold-rush dialogue. While the station is still building, the lesson waits for its
	/// level change. It then spawns a train, pans to it and back, and leads through opening and
	/// starting the event. It ends by closing the event dialog and chaining ShowMapArrow.
	/// </summary>
	private IEnumerator IntroduceTrainStation()
	{
		if (this.player.Tutorial.InPremium || TownManager.instance.townView.placingNew)
		{
			this.Running = false;
			yield break;
		}
		RaidSiteType eventType = GameManager.instance.gameEconomyData.PosseEventData.GetLatestEvent(this.player.TimeStamp).RaidSiteType;
		this.SetTownControls(false);
		BuildingModel station = this.player.Town.GetBuilding(BuildingType.RailStation);
		this.Pan(station, this.cameraController.distance, 2f);
		if (station.BuildTime > 0L)
		{
			Debug.Log("Waiting for RailStation upgrade");
			yield return base.StartCoroutine(this.WaitChange(station, "level", 15, false));
		}
		yield return new WaitForSeconds(1f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TRAINSTATION_INTRO1", false, default(Vector3));
		yield return this.dialog.Hide();
		// The spawned train is part of the lesson, so the camera pans to it after a 1 second
		// delay.
		TownManager.instance.townView.townRailroad.SpawnTrain(2, 0, false);
		yield return new WaitForSeconds(1f);
		this.Pan(new Vector3(-250f, 0f, -100f), 600f, 1f);
		yield return new WaitForSeconds(1f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TRAINSTATION_INTRO2", false, default(Vector3));
		yield return this.dialog.Hide();
		this.Pan(station, this.cameraController.distance, 1f);
		yield return new WaitForSeconds(1f);
		if (eventType == RaidSiteType.CattleBattle)
		{
			yield return this.dialog.SayLeft("townsfolk_left", "IntroSad", "LOC_TRAINSTATION_INTRO3", false, default(Vector3));
			yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TRAINSTATION_INTRO4", false, default(Vector3));
			yield return this.dialog.SayLeft("townsfolk_left", "IntroSad", "LOC_TRAINSTATION_INTRO5", false, default(Vector3));
			yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TRAINSTATION_INTRO6", false, default(Vector3));
			yield return this.dialog.Hide();
		}
		else
		{
			yield return this.dialog.SayLeft("prospector_left", "IntroAngry", "LOC_TRAINSTATION_INTRO3_GOLDRUSH", false, default(Vector3));
			yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TRAINSTATION_INTRO4_GOLDRUSH", false, default(Vector3));
			yield return this.dialog.SayLeft("prospector_left", "IntroAngry", "LOC_TRAINSTATION_INTRO5_GOLDRUSH", false, default(Vector3));
			yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TRAINSTATION_INTRO6_GOLDRUSH", false, default(Vector3));
			yield return this.dialog.Hide();
		}
		this.SetTownControls(true);
		base.ShowArrow("train-station", false);
		yield return base.StartCoroutine(this.WaitClick("open-event", true));
		base.ShowArrow("start-event", false);
		yield return base.StartCoroutine(this.WaitClick("start-event", true));
		yield return new WaitForSeconds(0.5f);
		yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_TRAINSTATION_INTRO7", false, default(Vector3));
		yield return this.dialog.Hide();
		this.hud.PosseEventDialog.Close(true, null, true);
		this.Running = false;
		base.Run("ShowMapArrow");
		yield break;
	}

	/// <summary>
	/// RailRoadIntroStarted is recorded before anything else. The player counts as connected when
	/// any opened tile is not the Home tile. Without one, the map camera pans out and the player is
	/// led to connect a raid site. Every path then records RailRoadIntroduced and locks the map
	/// toggle until the PvE site is tapped.
	/// </summary>
	protected IEnumerator IntroduceRailRoad()
	{
		RaidSiteType eventType = GameManager.instance.gameEconomyData.PosseEventData.GetLatestEvent(this.player.TimeStamp).RaidSiteType;
		this.allowMapTile = false;
		yield return new WaitForSeconds(0.5f);
		GameManager gm = GameManager.instance;
		SetTutorialStepCommand railRoadIntroStartedCommand = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		railRoadIntroStartedCommand.RailRoadIntroStarted = true;
		gm.modelManager.ExecuteCommand(railRoadIntroStartedCommand);
		gm.playerModel.ForceUpdate();
		bool connected = false;
		List<MapTile> mapTiles = this.player.Map.MapTiles;
		for (int j = 0; j < mapTiles.Count; j++)
		{
			if (mapTiles[j].Opened && mapTiles[j].TileType != MapTileType.Home)
			{
				connected = true;
				break;
			}
		}
		if (!connected)
		{
			CameraController mapCamera = MapManager.instance.cameraController;
			mapCamera.StartPan(new Vector3(1540f, 0f, 0f), 600f, 1f);
			if (eventType == RaidSiteType.CattleBattle)
			{
				yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_RAILROAD_INTRO1", false, default(Vector3));
				yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_RAILROAD_INTRO2", false, default(Vector3));
				yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_RAILROAD_INTRO3", false, default(Vector3));
				yield return this.dialog.Hide();
			}
			else
			{
				yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_RAILROAD_INTRO1", false, default(Vector3));
				yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_RAILROAD_INTRO2", false, default(Vector3));
				yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_RAILROAD_INTRO3_GOLDRUSH", false, default(Vector3));
				yield return this.dialog.Hide();
			}
			this.allowRaidSite = true;
			base.ShowArrow("map-raidsite", false);
			yield return base.StartCoroutine(this.WaitClick("map-railroad-connect", true));
			this.allowRaidSite = false;
			base.ShowArrow("map-tile-menu-connect", false);
			yield return base.StartCoroutine(this.WaitClick("map-tile-menu-connect", true));
		}
		if (eventType == RaidSiteType.CattleBattle)
		{
			yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_RAILROAD_INTRO4", false, default(Vector3));
			yield return this.dialog.Hide();
		}
		else
		{
			yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_RAILROAD_INTRO4_GOLDRUSH", false, default(Vector3));
			yield return this.dialog.Hide();
		}
		this.allowRaidSite = true;
		base.ShowArrow("map-raidsite", false);
		railRoadIntroStartedCommand = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		railRoadIntroStartedCommand.RailRoadIntroduced = true;
		gm.modelManager.ExecuteCommand(railRoadIntroStartedCommand);
		gm.playerModel.ForceUpdate();
		this.allowMap = true;
		this.allowMapToggle = false;
		yield return base.StartCoroutine(this.WaitClick("map-pve", true));
		this.allowMapToggle = true;
		this.Running = false;
		yield break;
	}

	private IEnumerator IntroduceRaidSite()
	{
		RaidSiteType eventType = GameManager.instance.visitTile.RaidSiteInfo.RaidSiteType;
		// CattleBattle events point at the Windmill and any other type at the OilDerrick. The
		// lesson ends at once if that building is missing.
		BuildingModel targetBuilding = this.player.Town.GetBuilding((eventType != RaidSiteType.CattleBattle) ? BuildingType.OilDerrick : BuildingType.Windmill);
		if (targetBuilding == null)
		{
			this.Running = false;
			yield break;
		}
		// Deployment is blocked for the whole dialogue and camera sequence and reopened only after
		// RaidSiteIntroduced is stored.
		this.allowTroopDeployment = false;
		yield return new WaitForSeconds(1f);
		GameManager gm = GameManager.instance;
		if (eventType == RaidSiteType.CattleBattle)
		{
			yield return this.dialog.SayRight("outlaw_menacing_right", "IntroMenacing", "LOC_RAIDSITE_INTRO1", false, default(Vector3));
			yield return this.dialog.SayRight("outlaw_menacing_right", "IntroMenacing", "LOC_RAIDSITE_INTRO2", false, default(Vector3));
			yield return this.dialog.SayRight("driller_right", "IntroAngry", "LOC_RAIDSITE_INTRO3", false, default(Vector3));
			yield return this.dialog.SayRight("driller_right", "IntroAngry", "LOC_RAIDSITE_INTRO4", false, default(Vector3));
			yield return this.dialog.SayRight("sheriff_right", "IntroSerious", "LOC_RAIDSITE_INTRO5", false, default(Vector3));
			yield return this.dialog.SayRight("sheriff_right", "IntroSerious", "LOC_RAIDSITE_INTRO6", false, default(Vector3));
		}
		else
		{
			yield return this.dialog.SayRight("outlaw_menacing_right", "IntroMenacing", "LOC_RAIDSITE_INTRO1_GOLDRUSH", false, default(Vector3));
			yield return this.dialog.SayRight("outlaw_menacing_right", "IntroMenacing", "LOC_RAIDSITE_INTRO2_GOLDRUSH", false, default(Vector3));
			yield return this.dialog.SayRight("driller_right", "IntroAngry", "LOC_RAIDSITE_INTRO3_GOLDRUSH", false, default(Vector3));
			yield return this.dialog.SayRight("driller_right", "IntroAngry", "LOC_RAIDSITE_INTRO4_GOLDRUSH", false, default(Vector3));
			yield return this.dialog.SayRight("sheriff_right", "IntroSerious", "LOC_RAIDSITE_INTRO5", false, default(Vector3));
			yield return this.dialog.SayRight("sheriff_right", "IntroSerious", "LOC_RAIDSITE_INTRO6", false, default(Vector3));
		}
		this.cameraController.CancelPan();
		this.Pan(targetBuilding, this.cameraController.distance, 1f);
		yield return new WaitForSeconds(1f);
		if (eventType == RaidSiteType.CattleBattle)
		{
			yield return this.dialog.SayLeft("townsfolk_left", "Intro", "LOC_RAIDSITE_INTRO8", false, default(Vector3));
			yield return this.dialog.Hide();
		}
		else
		{
			yield return this.dialog.SayLeft("prospector_left", "Intro", "LOC_RAIDSITE_INTRO8_GOLDRUSH", false, default(Vector3));
			yield return this.dialog.Hide();
		}
		TownManager.instance.townView.PanToDeploymentArea(1f);
		yield return new WaitForSeconds(1f);
		SetTutorialStepCommand raidSiteIntroduced = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		raidSiteIntroduced.RaidSiteIntroduced = true;
		gm.modelManager.ExecuteCommand(raidSiteIntroduced);
		gm.playerModel.ForceUpdate();
		this.allowTroopDeployment = true;
		this.Running = false;
		yield break;
	}

	/// <summary>
	/// After the cooldown explanation it opens the posse event dialog with train clicks blocked. It
	/// then allows them for the single send-train tap and records EventsIntroduced before the
	/// closing line.
	/// </summary>
	private IEnumerator IntroduceRaidSiteCooldowndAndEvents()
	{
		RaidSiteType eventType = GameManager.instance.gameEconomyData.PosseEventData.GetLatestEvent(this.player.TimeStamp).RaidSiteType;
		yield return new WaitForSeconds(1f);
		GameManager gm = GameManager.instance;
		if (eventType == RaidSiteType.CattleBattle)
		{
			yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_RAIDSITE_INTRO11", false, default(Vector3));
			yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_RAIDSITE_INTRO12", false, default(Vector3));
			yield return this.dialog.SayLeft("townsfolk_left", "IntroSad", "LOC_RAIDSITE_INTRO13", false, default(Vector3));
			yield return this.dialog.SayLeft("townsfolk_left", "IntroSad", "LOC_RAIDSITE_INTRO14", false, default(Vector3));
			yield return this.dialog.Hide();
		}
		else
		{
			yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_RAIDSITE_INTRO11_GOLDRUSH", false, default(Vector3));
			yield return this.dialog.SayRight("sheriff_right", "IntroHappy", "LOC_RAIDSITE_INTRO12_GOLDRUSH", false, default(Vector3));
			yield return this.dialog.SayLeft("prospector_left", "Intro", "LOC_RAIDSITE_INTRO13", false, default(Vector3));
			yield return this.dialog.SayLeft("prospector_left", "Intro", "LOC_RAIDSITE_INTRO14_GOLDRUSH", false, default(Vector3));
			yield return this.dialog.Hide();
		}
		this.allowTrainClick = false;
		this.hud.PosseEventDialog.Open(true, null, true);
		yield return new WaitForSeconds(0.5f);
		if (eventType == RaidSiteType.CattleBattle)
		{
			yield return this.dialog.SayLeft("townsfolk_left", "IntroHappy", "LOC_EVENTS_INTRO1", false, default(Vector3));
			yield return this.dialog.Hide();
		}
		else
		{
			yield return this.dialog.SayLeft("prospector_left", "Intro", "LOC_EVENTS_INTRO1_GOLDRUSH", false, default(Vector3));
			yield return this.dialog.Hide();
		}
		base.ShowArrow("send-train", false);
		this.allowTrainClick = true;
		yield return base.StartCoroutine(this.WaitClick("send-train", true));
		SetTutorialStepCommand raidSiteIntroduced = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		raidSiteIntroduced.EventsIntroduced = true;
		gm.modelManager.ExecuteCommand(raidSiteIntroduced);
		gm.playerModel.ForceUpdate();
		yield return new WaitForSeconds(0.5f);
		if (eventType == RaidSiteType.CattleBattle)
		{
			yield return this.dialog.SayLeft("townsfolk_left", "IntroHappy", "LOC_EVENTS_INTRO2", false, default(Vector3));
			yield return this.dialog.Hide();
		}
		else
		{
			yield return this.dialog.SayLeft("prospector_left", "Intro", "LOC_EVENTS_INTRO2_GOLDRUSH", false, default(Vector3));
			yield return this.dialog.Hide();
		}
		this.Running = false;
		yield break;
	}

	/// <summary>
	/// Plays one posse line and records PossesIntroduced.
	/// </summary>
	private IEnumerator IntroducePosses()
	{
		yield return new WaitForSeconds(1f);
		yield return this.dialog.SayLeft("townsfolk_left", "IntroHappy", "LOC_EVENTS_INTRO3", false, default(Vector3));
		yield return this.dialog.Hide();
		GameManager gm = GameManager.instance;
		SetTutorialStepCommand raidSiteIntroduced = new SetTutorialStepCommand(gm.playerModel.Tutorial);
		raidSiteIntroduced.PossesIntroduced = true;
		gm.modelManager.ExecuteCommand(raidSiteIntroduced);
		gm.playerModel.ForceUpdate();
		this.Running = false;
		yield break;
	}
}
