/*
 * Shows one town building in the scene and keeps that display in step with the building's model.
 * Create subscribes to change events on the building, its producer, its storages and sometimes the
 * player; OnDestroy removes the same handlers. Most events rebuild the display through
 * CreateVisualization, which clears the old HUD indicators, creates the level prefab, and attaches
 * indicators, guard markers, damage effects and hit particles. LateUpdate plays the queued work
 * each frame: the drop-in of a new building, pending collect effects, the health bar and the timed
 * recovery of a destroyed building. Collecting and guard placement run as model commands, and the
 * display is rebuilt afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using BaseModel;

using WestModel;

public class BuildingView : ViewObject<BuildingModel>
{
	/// <summary>
	/// Fill ratio of the producer, from 0 to 1, at or above which autoCollect reports true.
	/// </summary>
	public float collectVisualizationTreshold;
	public GameObject collectCoinsEffect;
	public GameObject collectGoodsEffect;
	public GameObject upgradeFlag;
	public GameObject secondaryUpgradeFlag;
	public GameObject dropEffect;
	public GameObject decal;
	public Vector3 GuardOffset = new Vector3(0f, 2f, -2f);
	public float RecoverTime = 3f;
	public float RecoverStartDelay = 3f;
	public float RecoverScaleUpTime = 0.2f;
	public Vector3 RecoverStartScale = new Vector3(0.2f, 0.2f, 0.2f);
	public Shader editModeShader;
	public TutorialArrowParent tutorialArrowParent;
	public BuildingVisualizationData visualizationData;
	public Collider buildingCollider;
	public Animation BounceAnimation;

	/// <summary>
	/// Scaffolding shown while the building is under construction, created under the visual object.
	/// </summary>
	protected GameObject constructionObject;
	/// <summary>
	/// HUD indicators created for this building; ClearAliveGameObjects destroys every entry and
	/// empties the list before each rebuild.
	/// </summary>
	protected List<BuildingIndicator> indicators = new List<BuildingIndicator>();
	protected GuardPlacement guardPlacement;
	/// <summary>
	/// Set by producer or storage events and consumed in the next LateUpdate, so the effect spawns
	/// once per frame at most.
	/// </summary>
	protected bool coinsEffectPending;
	protected bool goodsEffectPending;
	/// <summary>
	/// Downward speed of the drop-in animation; any value above zero makes LateUpdate move the
	/// visual down until it lands.
	/// </summary>
	protected float dropSpeed;
	protected Transform guardPlacementGO;
	protected List<BuildingRenderer> renderers = new List<BuildingRenderer>();
	/// <summary>
	/// Remembers the last SetEditMode value; while true, autoCollect reports false.
	/// </summary>
	protected bool editMode;
	protected bool targeted;
	/// <summary>
	/// Set once in Create for the home town outside visit modes; HUD indicators and guard markers
	/// are only built when it is true.
	/// </summary>
	protected bool showIndicators;
	DamageFX damageFX;
	ParticleSystem hitParticles;
	/// <summary>
	/// Makes SetDamageFX run at most once per frame; LateUpdate clears it.
	/// </summary>
	bool damageVisualized;
	/// <summary>
	/// Time.time at which the recovery animation begins; ShowRecovering sets it in the future.
	/// </summary>
	float recoveringStart;
	GameObject deploymentArea;

	public GridPosition gridPosition { get; set; }

	public bool autoCollect
	{
		get
		{
			// Divides as float so integer counts give a fraction: Amount 30 and Capacity 100 give
			// 0.3, which passes a threshold of 0.25.
			if (model.Producer != null && !editMode)
			{
				float amount = model.Producer.Amount / (float)model.Producer.Capacity;

				return amount >= collectVisualizationTreshold && !model.IsBuilding();
			}
			else
			{
				return false;
			}
		}
	}

	public bool InSelectAnimation { get; protected set; }

	public void Bounce()
	{
		// Skips the bounce while one is already playing, so repeated calls neither restart it nor
		// stack camera shakes.
		if (BounceAnimation != null && BounceAnimation.isPlaying == false) { 
			BounceAnimation.Play();
			TownManager.instance.townView.cameraController.Shake(2.0f, 0.7f);
		}
	}

	public void SetVisualizationData(BuildingVisualizationData visualizationData)
	{
		this.visualizationData = visualizationData;
	}

	public override void Create(TownView town)
	{
		// Buildings that cannot be attacked get no health bar; this flag is set before base.Create
		// runs.
		if (!model.CanBeAttacked)
		{
			needsHealthBar = false;
		}

		base.Create(town);

		InSelectAnimation = false;

		tutorialArrowParent.Id = "building-arrow-" + model.ModelId;

		gameObject.name = model.Type.ToString() + " (" + model.ModelId + ") " + model.GridPosition.x + "," + model.GridPosition.y;

		gridPosition = new GridPosition(model.GridPosition);

		// Turns the root half a turn around the vertical axis before the visual is built under it.
		transform.Rotate(new Vector3(0f, 180f, 0f));

		VisitMode visitmode = GameManager.instance.modelManager.VisitMode;

		if (visitmode == VisitMode.None && model.Town != null)
		{
			showIndicators = true;
		}

		CreateVisualization();

		model.Changed += OnModelChange;

		if (model.Producer != null)
		{
			model.Producer.Changed += OnProducerChange;
		}

		for (int i = 0; i < model.Storages.Count; i++)
		{
			StorageModel storage = model.Storages[i];

			storage.Changed += OnStorageChange;
		}

		if (model.Type == BuildingType.Saloon && GameManager.instance.playerModel.Recruit != null)
		{
			GameManager.instance.playerModel.Recruit.Changed += OnRecruitChange;
		}

		if (model.Type == BuildingType.Fort)
		{
			GameManager.instance.playerModel.Changed += OnPlayerModelChange;
		}

		// && binds tighter than ||: the destroyed prefab is prepared when the building is
		// recovering, or in any visit mode other than None, ScoutPVE and ScoutPVP.
		if (model.Recovering || visitmode != VisitMode.None && visitmode != VisitMode.ScoutPVE && visitmode != VisitMode.ScoutPVP)
		{
			CreateDestroyedVisualisation(visualizationData.destroyedPrefab);
		}
	}

	/// <summary>
	/// Returns true only when the collect command succeeds. The tutorial gate, the empty-producer
	/// check and the full-storage check run first, each with its own notification, so no command is
	/// sent for them. Expects a building with a Producer.
	/// </summary>
	public bool Collect()
	{
		if (!TutorialLogic.instance.Allow("collect")) return false;

		if (model.Producer.Amount == 0)
		{
			town.hud.SetNotification("LOC_PRODUCER_EMPTY", 4.0f);

			return false;
		}
		else
		{
			CurrencyModel currency = model.Town.Player.GetCurrency(model.Producer.Type);
			// A currency already at its maximum cannot take more, so the command is not sent.
			if (currency.Value == currency.Max)
			{
				town.DisplayStorageFullNotification(model.Producer.Type);

				return false;
			}

			CollectBuildingCommand collectCommand = new CollectBuildingCommand(model);

			DrillModelCommandRespond respond = GameManager.instance.modelManager.ExecuteCommand(collectCommand) as DrillModelCommandRespond;

			DrillModelResult result = respond.GetModelResult();

			if (result != DrillModelResult.OK)
			{
				town.hud.SetNotification("LOC_UNABLE_TO_COLLECT", 4.0f);

				return false;
			}
			else
			{
				town.hud.HideNotification();

				return true;
			}
		}
	}

	/// <summary>
	/// Maps the producer currency to a reward type; currencies other than coins, goods and steel
	/// fall through as None.
	/// </summary>
	public void AnimateCollect(int amount)
	{
		RewardType rewardType = RewardType.None;

		if (model.Producer.Type == CurrencyType.Coins)
		{
			rewardType = RewardType.Coins;
		}
		else if (model.Producer.Type == CurrencyType.Goods)
		{
			rewardType = RewardType.Goods;
		}
		else if (model.Producer.Type == CurrencyType.Steel)
		{
			rewardType = RewardType.Steel;
		}

		CollectAnim anim = town.hud.CreateCollectAnim(rewardType);

		Vector3 position = visualObject.transform.position;

		// Raised 20 units so the flying reward starts above the building and not at its base.
		position.y += 20f;

		Vector3 screenPosition = town.cameraController.GetScreenPosition(position);

		anim.StartAnimation(screenPosition, amount, rewardType, 1);
	}

	/// <summary>
	/// Points to the right edge of the footprint at half its depth: position (10,4) with size (4,4)
	/// gives (14,6).
	/// </summary>
	public GridPosition GetArrowPosition()
	{
		return new GridPosition(model.GridPosition.x + model.GridSize.x, model.GridPosition.y + model.GridSize.y / 2);
	}

	/// <summary>
	/// Rebuilds the whole display from the model. The old visual and indicators are cleared first,
	/// so calling it again does not duplicate them. When scale is true, the new visual grows from
	/// 0.2 and then wobbles through RecoverEndScaleStart.
	/// </summary>
	public void CreateVisualization(bool scale = false)
	{
		ClearAliveGameObjects();

		// While being repositioned without a target cell, the building is hidden and nothing else
		// is built.
		if (model.RepositionInProgress && GameManager.instance.GetRepositionBuildingById(model.ModelId).NewPosition == null)
		{
			if (visualObject != null)
			{
				visualObject.SetActive(false);
			}

			return;
		}
		else if (model.RepositionInProgress && GameManager.instance.GetRepositionBuildingById(model.ModelId).NewPosition != null)
		{
			if (visualObject != null)
			{
				visualObject.SetActive(true);
			}
		}

		float gridScale = town.gridScale;

		GridSize size = model.Data.GridSize;
		Vector3 pos = new Vector3();

		// Shifts the visual back by half the footprint so the prefab's corner origin lines up with
		// the root: size 3x2 at gridScale 10 gives x -15, z -10.
		pos.x = -size.x * gridScale * 0.5f;
		pos.z = -size.y * gridScale * 0.5f;

		// A level-1 building whose remaining build time equals the full level build time, scaled
		// by 1000, is placed 150 units up and dropped in by LateUpdate.
		if (model.BuildLevel == 1 && model.BuildTime > 0L && model.BuildTime == model.LevelData.BuildTime * 1000)
		{
			DrillLog.Log("dropping building");

			pos.y = 150f;

			dropSpeed = 250f;
		}

		GameObject prefab = null;

		// PVP views use the PVP prefab for the graphics level and fall back to the normal one when
		// it is missing.
		if (GameManager.instance.modelManager.VisitMode == VisitMode.PVP || GameManager.instance.modelManager.VisitMode == VisitMode.ScoutPVP)
		{
			prefab = visualizationData.GetLevelPVPPrefab(model.LevelData.GfxLevel);
			if (prefab == null)
			{
				DrillLog.Log("PVP Visualization data missing! " + model.Type + " lvl " + model.Level + " gfx lvl " + model.LevelData.GfxLevel);
				prefab = visualizationData.GetLevelPrefab(model.LevelData.GfxLevel, model.Town.GetBuildingLocalId(model));
			}
		}
		else
		{
			// Without a town, local id 0 is passed to pick the prefab variant.
			prefab = visualizationData.GetLevelPrefab(model.LevelData.GfxLevel, model.Town == null ? 0 : model.Town.GetBuildingLocalId(model));
		}

		if (prefab == null)
		{
			DrillLog.Log("Visualization data missing! " + model.Type + " lvl " + model.Level + " gfx lvl " + model.LevelData.GfxLevel);
		}

		visualObject = Helpers.InstantiateToParent(prefab, gameObject);

		if (scale)
		{
			Vector3 targetScale;
			if (model.Orientation == BuildingOrientation.Left)
			{
				visualObject.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
				targetScale = Vector3.one;
			}
			else
			{
				// A negative z scale mirrors the building for the right orientation; the grow
				// tween keeps that sign so the mirror is not undone.
				visualObject.transform.localScale = new Vector3(0.2f, 0.2f, -0.2f);
				targetScale = new Vector3(1f, 1f, -1f);;
			}

			TweenScale growTween = TweenScale.Begin(visualObject, RecoverScaleUpTime, targetScale);
			// Chains the overshoot step when the grow tween finishes.
			EventDelegate.Add(growTween.onFinished, RecoverEndScaleStart);
		}

		UpdateOrientation();

		buildingCollider = visualObject.transform.GetComponentInChildren<Collider>();

		// Set after UpdateOrientation, so the footprint offset is applied last.
		visualObject.transform.localPosition = pos;

		// A guard is attached only once it has finished building, and only when the building is
		// done or the model manager is not in its Normal state.
		if (model.Guard != null && model.Guard.BuildTime == 0L)
		{
			if (model.BuildTime == 0L || model.Manager.State != DrillModelManagerState.Normal)
			{
				guardPlacementGO = visualObject.transform.Find("GuardPlacement");

				if (guardPlacementGO != null)
				{
					PositionGuard();
				}
			}
		}

		if (showIndicators)
		{
			if (model.Type != BuildingType.Road)
			{
				Transform upgradeParent = visualObject.transform.Find("UpgradeParent");

				if (upgradeParent == null)
				{
					Debug.LogError("No UpgradeParent defined for " + model.Type + " level " + model.Level);

					upgradeParent = gameObject.transform;
				}

				// The upgrade flag hangs under the visual, so it is removed together with it; it
				// is not added to indicators.
				GameObject upgradeFlagGO = Helpers.InstantiateToParent(upgradeFlag, upgradeParent.gameObject);

				BuildingUpgradeableIndicator building = upgradeFlagGO.GetComponent<BuildingUpgradeableIndicator>();

				building.Building = this;
			}

			if (model.Producer != null && model.Manager.State == DrillModelManagerState.Normal)
			{
				Transform currencyParent = visualObject.transform.Find("CurrencyParent");

				if (currencyParent == null)
				{
					Debug.LogError("No CurrencyParent defined for " + model.Type + " level " + model.Level);

					currencyParent = gameObject.transform;
				}

				// HUD indicators live outside the building hierarchy, so each is added to
				// indicators for ClearAliveGameObjects to destroy.
				CollectIndicator indicator = town.hud.CreateCollectIndicator(this);

				indicator.Anchor = currencyParent.gameObject;

				indicators.Add(indicator);
			}

			if (model.Type == BuildingType.TownGate && model.Manager.State == DrillModelManagerState.Normal)
			{
				Transform currencyParent = visualObject.transform.Find("CurrencyParent");

				if (currencyParent == null)
				{
					Debug.LogError("No CurrencyParent defined for " + model.Type + " level " + model.Level);

					currencyParent = gameObject.transform;
				}

				NewsIndicator indicator = town.hud.CreateNewsIndicator(this);

				indicator.Anchor = currencyParent.gameObject;

				indicators.Add(indicator);
			}

			if (model.IsBuilding())
			{
				GameObject scaffoldingPrefab = visualizationData.GetLevelScaffoldingPrefab(model.LevelData.GfxLevel);

				if (scaffoldingPrefab == null)
				{
					Debug.LogError("No scaffoldingPrefab defined for " + model.Type + " level " + model.Level + " GFX level " + model.LevelData.GfxLevel);
				}
				else
				{
					constructionObject = Helpers.InstantiateToParent(scaffoldingPrefab, visualObject);
					constructionObject.transform.localPosition = Vector3.zero;
				}

				AudioManager.PlayEffect(AudioManager.instance.ClickBuildingUpgrade, false);

				//inidcator
				{
					UpgradeIndicator upgrade = town.hud.CreateUpgradeIndicator(this);
					upgrade.SetType(UpgradeType.Building);

					indicators.Add(upgrade);
				}
			}

			if (model.Type == BuildingType.MedicineWagon && town.model.Player.Troops != null && town.model.Player.Troops.TotalHealingTime > 0L)
			{
				UpgradeIndicator upgrade = town.hud.CreateUpgradeIndicator(this);

				upgrade.Anchor = visualObject.transform.Find("CollectParent").gameObject;

				upgrade.SetType(UpgradeType.Recovering);

				upgrade.Offset = new Vector3(0f, 40f, 0f);

				indicators.Add(upgrade);
			}

			if (model.Type == BuildingType.Fort && town.model.Player.IsBattleAbilityUpgrading())
			{
				UpgradeIndicator secondaryUpgrade = town.hud.CreateUpgradeIndicator(this);

				Transform collectParent = visualObject.transform.Find("CollectParent");

				// Without a CollectParent the ability-upgrading indicator gets no anchor and is
				// not tracked in indicators.
				if (collectParent != null)
				{
					secondaryUpgrade.Anchor = collectParent.gameObject;

					secondaryUpgrade.SetType(UpgradeType.AbilityUpgrading);

					secondaryUpgrade.Offset = new Vector3(0f, 40f, 0f);

					indicators.Add(secondaryUpgrade);
				}
			}

			if (model.Type == BuildingType.Fort)
			{
				Transform abilityParent = visualObject.transform.Find("AbilityParent");

				if (abilityParent == null)
				{
					Debug.LogError("No AbilityParent defined for " + model.Type + " level " + model.Level);

					abilityParent = gameObject.transform;
				}

				AbilityIndicator indicator = town.hud.CreateAbilityIndicator(this);

				indicator.Anchor = abilityParent.gameObject;

				indicators.Add(indicator);
			}

			if (model.Type == BuildingType.Saloon)
			{
				Transform troopCardParent = visualObject.transform.Find("TroopCardParent");

				if (troopCardParent == null)
				{
					Debug.LogError("No TroopCardParent defined for " + model.Type + " level " + model.Level);

					troopCardParent = gameObject.transform;
				}

				RecruitIndicator indicator = town.hud.CreateRecruitIndicator(this);

				indicator.Anchor = troopCardParent.gameObject;

				indicators.Add(indicator);
			}

			if (model.IsUpgradingGuard())
			{
				UpgradeIndicator upgrade = town.hud.CreateUpgradeIndicator(this);
				upgrade.SetType(UpgradeType.Guard);
				upgrade.Offset = new Vector3(0f, 40f, 0f);
				indicators.Add(upgrade);
			}

			// Guard markers appear only on buildings with a free garrison slot, in one of two
			// modes: moving an existing guard or placing a new one.
			if (CanPlaceGuard())
			{
				if (town.IsMovingGuard())
				{
					guardPlacement = town.hud.CreateGuardPlacement();

					guardPlacement.SetListener(OnClickSetGuard);
				}
				else if (town.isPlacingGuard)
				{
					guardPlacement = town.hud.CreateGuardPlacement();

					guardPlacement.SetListener(OnClickPlaceGuard);
				}
			}
		}

		if (decal != null)
		{
			// The decal is reparented under the new visual so it follows its position and scale.
			decal.transform.parent = visualObject.transform;
		}

		if (model.CanBeAttacked)
		{
			Transform fx = visualObject.transform.Find("DamageFX");

			if (fx == null)
			{
				damageFX = null;
				DrillLog.Log("Damage FX not found! " + model.Type + " level " + model.Level);
			}
			else
			{
				damageFX = fx.gameObject.GetComponent<DamageFX>();

				if (damageFX.Effects != null)
				{
					// Sorts the damage effects by start percentage, highest first; SetDamageFX
					// depends on this order to stop early.
					damageFX.Effects.Sort((DamageFXType a, DamageFXType b) =>
					                      {
						return b.StartDMGPercent.CompareTo(a.StartDMGPercent);
					});
				}
				else
				{
					damageFX = null;
					Debug.LogWarning("Damage FX List not found! " + model.Type + " level " + model.Level);
				}
			}

			//particles for booming directly on building
			if (visualizationData.hitParticles != null && damageFX != null)
			{
				GameObject hitParGO = Helpers.InstantiateToParent(visualizationData.hitParticles.gameObject, fx.gameObject);
				Bounds bounds = buildingCollider.bounds;

				// Averages the horizontal half-extents: extents x 4 and z 6 give 5, so particles
				// sit at center plus (0, 2.5, -5), raised and pulled toward the front.
				float avgCenter = (bounds.extents.z + bounds.extents.x) * 0.5f;

				Vector3 position = bounds.center + new Vector3(0f, avgCenter * 0.5f, -avgCenter);

				hitParGO.transform.position = position;

				hitParticles = hitParGO.GetComponent<ParticleSystem>();
			}
		}

		// Run last, so renderers created during this rebuild, such as the scaffolding, are
		// collected for edit-mode shader swaps.
		GetRenderers();
	}

	private void UpdateOrientation()
	{
		BuildingFlipper flipper = visualObject.GetComponent<BuildingFlipper>();

		if (flipper != null)
		{
			flipper.Flip(town, model.Orientation);
		}
		else
		{
			DrillLog.Log("Flipped textures missing " + model.Type + " " + model.Level);
		}
	}

	/// <summary>
	/// Emits the particles for booming directly on building
	/// </summary>
	public void EmitHitParticle(Vector3 position)
	{
		if (hitParticles != null)
		{
			hitParticles.Emit(position, Vector3.zero, hitParticles.startSize, hitParticles.startLifetime, hitParticles.startColor);
		}
	}

	/// <summary>
	/// Starts or stops each damage effect from the current health percentage. With effects ordered
	/// 75, 50, 25 and health at 60%, the 75 effect starts; the loop reaches 50, sees it is below
	/// the current health and stops. An effect starts only once because HasStarted is set, and it
	/// stops when health falls to its stop percentage.
	/// </summary>
	private void SetDamageFX()
	{
		if (damageVisualized)
		{
			return;
		}

		damageVisualized = true;

		if (damageFX == null)
		{
			return;
		}

		float percentAsFloat = model.HitPoints / (float)model.MaxHitPoints * 100f;

		for (int i = 0; i < damageFX.Effects.Count; i++)
		{
			DamageFXType fx = damageFX.Effects[i];

			if (fx.Effect == null)
			{
				continue;
			}

			if (percentAsFloat <= fx.StartDMGPercent && !fx.HasStarted)
			{
				fx.Effect.Play();
				fx.HasStarted = true;
			}

			if (percentAsFloat <= fx.StopDMGPercent && fx.Effect.isPlaying)
			{
				fx.Effect.Stop();
			}

			if (fx.StartDMGPercent < percentAsFloat)
			{
				break;
			}
		}
	}

	private bool CanPlaceGuard()
	{
		return model.Guard == null && model.LevelData.GarrisonSlots > 0;
	}

	/// <summary>
	/// Removes exactly the handlers Create added, under the same conditions, so the models keep no
	/// references to a destroyed view.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();

		model.Changed -= OnModelChange;

		if (model.Producer != null)
		{
			model.Producer.Changed -= OnProducerChange;
		}

		for (int i = 0; i < model.Storages.Count; i++)
		{
			StorageModel storage = model.Storages[i];

			storage.Changed -= OnStorageChange;
		}

		if (model.Type == BuildingType.Saloon && GameManager.instance.playerModel.Recruit != null)
		{
			GameManager.instance.playerModel.Recruit.Changed -= OnRecruitChange;
		}

		if (model.Type == BuildingType.Fort)
		{
			GameManager.instance.playerModel.Changed -= OnPlayerModelChange;
		}

		if (deploymentArea != null)
		{
			Destroy(deploymentArea);
		}
	}

	private void LateUpdate()
	{
		// A building with zero hit points that is not recovering is not animated at all.
		if (model.HitPoints == 0 && !model.Recovering)
		{
			return;
		}

		if (dropSpeed > 0f)
		{
			Vector3 position = visualObject.transform.localPosition;

			// Moves down at the current speed, then speeds up by 200 units per second each second;
			// from 150 units at a start speed of 250 it lands in well under a second.
			position.y -= dropSpeed * Time.deltaTime;
			dropSpeed += 200f * Time.deltaTime;

			// On landing the height is clamped to exactly zero and the speed reset, which ends the
			// drop for later frames.
			if (position.y <= 0f)
			{
				DrillLog.Log("dropped building");

				position.y = 0f;
				dropSpeed = 0f;

				town.cameraController.Shake(1.5f, 0.6f);

				Helpers.InstantiateToParent(dropEffect, visualObject);

				AudioManager.PlayEffect(AudioManager.instance.ConstructionPlacement, false);
			}

			visualObject.transform.localPosition = position;
		}

		if (coinsEffectPending)
		{
			Helpers.InstantiateToParent(collectCoinsEffect, visualObject);

			coinsEffectPending = false;
		}

		if (goodsEffectPending)
		{
			Helpers.InstantiateToParent(collectGoodsEffect, visualObject);

			goodsEffectPending = false;
		}

		// && binds tighter than ||: the health bar shows when the building is damaged but alive,
		// or when it is targeted.
		if (model.HitPoints > 0 && model.HitPoints != model.MaxHitPoints || targeted)
		{
			UpdateHealth(model.HitPoints, model.MaxHitPoints, Color.white, targeted);
		}

		if (guardPlacement != null && guardPlacement.gameObject != null)
		{
			UpdateGuardPlacementArrow();
		}

		if (model.Recovering)
		{
			// Before recoveringStart, the bar holds at the recovery hit points; afterwards a
			// destroyed visual is swapped for the normal one with the scale-in animation.
			if (Time.time - recoveringStart > 0)
			{
				if (visualObject == destroyedVisual || visualObject == null)
				{
					CreateVisualization(visualObject == destroyedVisual);
				}
				float dt = Time.time - recoveringStart;

				// Mathf.Lerp clamps its factor to 0..1. With recovery hit points 200, max 1000 and
				// RecoverTime 3, after 1.5 seconds the bar shows 600.
				UpdateHealth((int)Mathf.Lerp(model.RecoveryHitPoints, model.MaxHitPoints, (model.MaxHitPoints / (float)model.MaxHitPoints) * (dt / RecoverTime)), model.MaxHitPoints, Color.white, true);

				if (dt >= RecoverTime)
				{
					model.Recovering = false;
					if (hudHealth != null)
					{
						hudHealth.Show(false);
					}
				}
			}
			else
			{
				UpdateHealth(model.RecoveryHitPoints, model.MaxHitPoints, Color.white, true);
			}
		}

		damageVisualized = false;
	}

	/// <summary>
	/// Records each mesh renderer with its shader from sharedMaterial, so SetEditMode can put back
	/// the shader that was there before edit mode.
	/// </summary>
	protected void GetRenderers()
	{
		renderers.Clear();

		MeshRenderer[] childRenderers = visualObject.GetComponentsInChildren<MeshRenderer>();

		for (int i = 0; i < childRenderers.Length; i++)
		{
			BuildingRenderer buildingRenderer = new BuildingRenderer();

			buildingRenderer.renderer = childRenderers[i];
			buildingRenderer.originalShader = childRenderers[i].sharedMaterial.shader;

			renderers.Add(buildingRenderer);
		}
	}

	public void SetEditMode(bool editMode)
	{
		this.editMode = editMode;

		for (int i = 0; i < renderers.Count; i++)
		{
			Shader shader = editMode ? editModeShader : renderers[i].originalShader;
			// Reading material and not sharedMaterial gives each renderer its own material
			// instance, so the swap does not reach other objects that share the asset.
			renderers[i].renderer.material.shader = shader;
		}
	}

	/// <summary>
	/// Places the guard marker at the building's screen point 20 units up, scales it with the
	/// camera zoom so it tracks the world size, then lifts it by the town's arrow offset.
	/// </summary>
	protected void UpdateGuardPlacementArrow()
	{
		Vector3 screenPos = GetScreenPosition(20.0f);

		guardPlacement.gameObject.transform.localPosition = screenPos;

		float zoom = town.cameraController.GetWorldZoom();

		guardPlacement.gameObject.transform.localScale = new Vector3(zoom, zoom, 1.0f);
		Vector3 targetPoint = guardPlacement.transform.localPosition;
		targetPoint.y += town.guardArrowOffset;
		guardPlacement.transform.localPosition = targetPoint;
	}

	/// <summary>
	/// Needs guardPlacementGO, which CreateVisualization finds in the prefab before calling this.
	/// </summary>
	public void PositionGuard()
	{
		if (model.Guard != null && model.BuildTime == 0L)
		{
			CharacterView guardView = town.CreateGuard(model.Guard);

			guardView.transform.parent = visualObject.transform;

			Vector3 position = guardPlacementGO.position;

			guardView.transform.position = position;
		}
	}

	/// <summary>
	/// Selection is turned off during the move and turned back on half a second later by a
	/// coroutine. The town then clears the move source and rebuilds every visualization, which also
	/// removes this marker.
	/// </summary>
	protected void OnClickSetGuard(GUIEventTarget target, string eventType)
	{
		town.selectEnabled = false;

		MoveGuardCommand command = new MoveGuardCommand(model);

		command.MoveSourceId = town.guardMoveSource.ModelId;

		DrillModelCommandRespond respond = GameManager.instance.modelManager.ExecuteCommand(command) as DrillModelCommandRespond;

		DrillModelResult result = respond.GetModelResult();

		if (result != DrillModelResult.OK)
		{
			town.hud.SetNotification("LOC_UNABLE_TO_MOVE_GUARD", 4.0f);
		}

		StartCoroutine(town.DelayedSelectEnabled(true, 0.5f));

		town.SetGuardMoveSource(null);
		town.CreateVisualizations();
	}

	protected void OnClickPlaceGuard(GUIEventTarget target, string eventType)
	{
		town.selectEnabled = false;

		CreateGuardCommand command = new CreateGuardCommand(model);

		command.CharacterType = town.guardNewType;

		// The cost is taken from the level-1 data of the chosen guard type, with no diamonds and
		// no carpenter.
		CharacterLevelData levelData = GameManager.instance.gameEconomyData.GetCharacterData(town.guardNewType).GetLevelData(1);

		command.CostCoins = levelData.CostCoins;
		command.CostGoods = levelData.CostGoods;
		command.CostDiamonds = 0;
		command.NeedCarpenter = false;

		// The callback only reports failure. The town state is reset and visuals rebuilt straight
		// away, without waiting for the callback.
		GameManager.instance.ExecuteConsumeCurrencyCommand(command, delegate(DrillModelResult result)
		                                                   {
			if (result != DrillModelResult.OK)
			{
				town.hud.SetNotification("LOC_UNABLE_TO_PLACE_GUARD", 4.0f);
			}
		}, null, true);

		StartCoroutine(town.DelayedSelectEnabled(true, 0.5f));

		town.SetGuardMoveSource(null);
		town.isPlacingGuard = false;

		town.CreateVisualizations();
	}

	public void PlaySelectSound()
	{
		AudioManager.PlayEffect(visualizationData.selectSound);
	}

	public void ShowCompleteEffect()
	{
		GameObject GO = Helpers.InstantiateToParent(visualizationData.completedPrefab, visualObject);
		// Reparenting under the town keeps the world position set by the visual but takes the
		// effect out of the building's hierarchy.
		GO.transform.parent = town.transform;

		AudioManager.PlayEffect(AudioManager.instance.UpgradeComplete, false);
	}

	private void OnPlayerModelChange(ModelObject m, string changed, object args)
	{
		if (changed == "abilityUpgrading")
		{
			CreateVisualization();
		}
	}

	void OnModelChange(ModelObject m, string changed, object args)
	{
		if (changed == "reposition-start" || changed == "reposition-end")
		{
			CreateVisualization();
		}

		// A "level" change rebuilds first, then ShowCompleteEffect spawns under the new visual.
		if (changed == "build" || changed == "level" || changed == "guard")
		{
			CreateVisualization();
		}

		if (changed == "flip")
		{
			UpdateOrientation();
		}

		if (changed == "level")
		{
			ShowCompleteEffect();
		}

		if (changed == "hitpoints")
		{
			SetDamageFX();

			if (model.HitPoints == 0)
			{
				ShowDestroyedVisualisation();
			}
		}

		// Targeting is ignored while the tutorial runs; once set, targeted stays true here and
		// keeps the health bar visible.
		if (changed == "targeted" && !TutorialLogic.instance.Running)
		{
			targeted = true;
		}

		if (changed == "collected")
		{
			BuildingModel buildingModel = m as BuildingModel;

			if (buildingModel != null)
			{
				AnimateCollect(buildingModel.LastCollectAmount);
			}
		}

		if (changed == "position")
		{
			PositionGuard();
		}

		if (changed == "NewDeploymentArea")
		{
			deploymentArea = town.CreateDeploymentArea(args as DeploymentArea);
		}

		// && binds tighter than ||: a Mine reacts to its countdown start and a MudPit reacts to
		// troops inside it.
		if (changed == "EffectTriggerCountDownStarted" && model.Type == BuildingType.Mine
		    || changed == "EffectTroops" && model.Type == BuildingType.MudPit)
		{
			TrapEffect trapEffect = transform.GetComponentInChildren<TrapEffect>();
			if (trapEffect != null)
			{
				trapEffect.Trigger();
			}
		}
	}

	/// <summary>
	/// Squashes and stretches the visual once after a 0.1-second pause. The curve (cos((t/d -
	/// 0.5)·2π) + 1) / 2 is 0 at the start, 1 halfway and 0 at the end, so the scale goes out to
	/// (1.04, 0.9, 1.04) and back. The end scale is set exactly, and the z sign keeps the
	/// mirroring.
	/// </summary>
	public IEnumerator DoSelectedAnimation()
	{
		InSelectAnimation = true;

		yield return new WaitForSeconds(0.1f);

		float duration = 0.3f;
		float time = 0f;

		Vector3 targetScale;
		Vector3 targetStartScale;

		if (model.Orientation == BuildingOrientation.Left)
		{
			targetScale = new Vector3(1.04f, 0.9f, 1.04f);
			targetStartScale = new Vector3(1f, 1f, 1f);
		} else {
			targetScale = new Vector3(1.04f, 0.9f, -1.04f);
			targetStartScale = new Vector3(1f, 1f, -1f);	
		}

		Transform child = this.visualObject.transform;

		while (time < duration)
		{
			time += Time.deltaTime;

			float s = (Mathf.Cos((time / duration - 0.5f) * Mathf.PI * 2f) + 1f) / 2f;

			// The visual can be destroyed by a rebuild during the animation, so each access is
			// checked.
			if (child != null)
			{
				child.localScale = Vector3.Lerp(targetStartScale, targetScale, s);
			}

			yield return null;
		}

		if (child != null)
		{
			child.localScale = targetStartScale;
		}

		InSelectAnimation = false;
	}

	private void OnRecruitChange(ModelObject m, string changed, object args)
	{
		if (changed == "cooldown")
		{
			CreateVisualization();
		}
	}

	private void OnProducerChange(ModelObject m, string changed, object args)
	{
		if (changed == "collect"
		    || changed == "loot")
		{
			ProducerModel producerModel = m as ProducerModel;

			SetCollectEffecPending(producerModel.Type);
		}
	}

	private void OnStorageChange(ModelObject m, string changed, object args)
	{
		if (changed == "loot")
		{
			StorageModel storageModel = m as StorageModel;

			SetCollectEffecPending(storageModel.Type);
		}
	}

	/// <summary>
	/// Only coins and goods have collect effects; other currencies queue nothing.
	/// </summary>
	void SetCollectEffecPending(CurrencyType currencyType)
	{
		if (currencyType == CurrencyType.Coins)
		{
			coinsEffectPending = true;
		}
		else if (currencyType == CurrencyType.Goods)
		{
			goodsEffectPending = true;
		}
	}

	public override void ShowDestroyedVisualisation(bool playSound = true)
	{
		// alreadyDestroying makes this run once per destruction, even when several hit point
		// events arrive.
		if (alreadyDestroying == false)
		{
			alreadyDestroying = true;

			if (model.Type == BuildingType.CowPaddock)
			{
				// Cattle and mine carts are handed to the town before the alive objects are
				// cleared.
				CattleView[] cattles = GetComponentsInChildren<CattleView>();

				town.FreeCattle(cattles);
			}
			else if (model.Type == BuildingType.CartStation)
			{
				MineCartView[] mineCarts = GetComponentsInChildren<MineCartView>();

				town.FreeMineCarts(mineCarts);
			}

			ClearAliveGameObjects();

			// The rubble is shown only for a building at zero hit points that can be destroyed and
			// has a destroyed visual.
			if (model.HitPoints == 0 && model.CanBeDestroyed && destroyedVisual != null)
			{
				float gridScale = town.gridScale;

				GridSize size = model.Data.GridSize;

				Vector3 pos = new Vector3();

				pos.x = -size.x * gridScale * 0.5f;
				pos.z = -size.y * gridScale * 0.5f;

				//destroyed visual:
				Transform container = destroyedVisual.transform.FindChild("effect_building_drop");
				container.gameObject.SetActive(true);

				destroyedVisual.SetActive(true);

				Transform container1 = destroyedVisual.transform.FindChild("effect_explosion_building");
				if (container1 != null) { 
					container1.gameObject.SetActive(true);
				}

				Transform container2 = destroyedVisual.transform.FindChild("debris");
				if (container2 != null) { 
					container2.gameObject.SetActive(true);
				}

				visualObject = destroyedVisual;

				visualObject.transform.localPosition = pos;

				if (playSound)
				{
					PlayEffect(visualizationData.destroyedSounds, 4);
				}

				if (model.Type == BuildingType.OutlawCamp || model.Type == BuildingType.Camp)
				{
					Transform tf = destroyedVisual.transform.FindChild("prop_crater4x");
					if (tf != null)
					{
						tf.gameObject.SetActive(false);		
					}
				}
			}
		}
	}

	/// <summary>
	/// Sets up a destroyed building for recovery. With no recovery hit points it shows rubble until
	/// the animation starts; otherwise the current visual stays.
	/// </summary>
	public void ShowRecovering()
	{
		if (model.CanBeAttacked && destroyedVisual != null)
		{
			if (model.RecoveryHitPoints == 0)
			{
				ClearAliveGameObjects();
			}

			float gridScale = town.gridScale;

			GridSize size = model.Data.GridSize;

			Vector3 pos = new Vector3();

			pos.x = -size.x * gridScale * 0.5f;
			pos.z = -size.y * gridScale * 0.5f;

			//destroyed visual:
			Transform container = destroyedVisual.transform.FindChild("effect_building_drop");
			container.gameObject.SetActive(false);

			// Recovery begins after the delay plus a tenth of the distance to the town gate: delay
			// 3 at distance 20 starts 5 seconds from now, so farther buildings recover later.
			recoveringStart = Time.time + RecoverStartDelay + GetDistanceFromBuilding(BuildingType.TownGate) / 10f;

			UpdateHealth(model.RecoveryHitPoints, model.MaxHitPoints, Color.white, true);

			if (model.RecoveryHitPoints == 0)
			{
				destroyedVisual.SetActive(true);

				visualObject = destroyedVisual;
			}

			visualObject.transform.localPosition = pos;
		}
	}

	/// <summary>
	/// Also destroys the HUD objects that live outside the building hierarchy, checking each for
	/// null and for a destroyed game object.
	/// </summary>
	protected override void ClearAliveGameObjects()
	{
		base.ClearAliveGameObjects();

		//hud:
		if (guardPlacement != null && guardPlacement.gameObject != null)
		{
			Destroy(guardPlacement.gameObject);
		}

		for (int i = 0; i < indicators.Count; i++)
		{
			if (indicators[i] != null && indicators[i].gameObject != null)
			{
				Destroy(indicators[i].gameObject);
			}
		}

		indicators.Clear();
	}

	/// <summary>
	/// Straight-line distance between the two buildings' center positions, in grid units; a
	/// building of the given type must exist in the town.
	/// </summary>
	float GetDistanceFromBuilding(BuildingType type)
	{
		BuildingModel otherBuilding = town.model.GetBuilding(type);

		Vector2 p1 = new Vector2(otherBuilding.CenterPosition.x, otherBuilding.CenterPosition.y);
		Vector2 p2 = new Vector2(model.CenterPosition.x, model.CenterPosition.y);

		return Vector2.Distance(p1, p2);
	}

	/// <summary>
	/// Second step of the scale-in: overshoots to 1.05 in 0.1 seconds, keeping the z sign for
	/// orientation, on the tween that just finished.
	/// </summary>
	void RecoverEndScaleStart()
	{
		Vector3 targetScale;

		if (model.Orientation == BuildingOrientation.Left)
		{
			targetScale = new Vector3(1.05f, 1.05f, 1.05f);
		}
		else
		{
			targetScale = new Vector3(1.05f, 1.05f, -1.05f);
		}

		TweenScale growTween = TweenScale.Begin(UITweener.current.gameObject, 0.1f, targetScale);
		growTween.method = UITweener.Method.EaseOut;
		// Set replaces the callbacks and does not add to them, so each step triggers only the next
		// one.
		EventDelegate.Set(growTween.onFinished, RecoverEndScaleStop);
	}

	void RecoverEndScaleStop()
	{
		Vector3 targetScale;

		if (model.Orientation == BuildingOrientation.Left)
		{
			targetScale = Vector3.one;
		}
		else
		{
			targetScale = new Vector3(1f, 1f, -1f);
		}

		TweenScale growTween = TweenScale.Begin(UITweener.current.gameObject, 0.1f, targetScale);
		growTween.method = UITweener.Method.EaseOut;
		// Setting an empty delegate replaces the callback, so the chain ends at normal scale.
		EventDelegate.Set(growTween.onFinished, new EventDelegate());
	}
}
