/*
 * Drives the on-screen form of one character model. It builds sprite, weapon and destroyed visuals
 * from visualization data, then listens to the character model, its controller and its weapon.
 * Their change notifications become pending flags, a copied path and delayed effects. Each
 * LateUpdate first advances the sprite along that path, and only then consumes the flags, so an
 * attack or idle pose starts only after walking ends. GetAngle gives the direction and also stores
 * the move vector and distance that UpdateMoving and the directional animation pickers read. Fire
 * events schedule traces, sounds, projectiles and animation restarts through Invoke and
 * coroutines, timed from the weapon's damage delay or interval.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WestModel;

public class CharacterView : ViewObject<CharacterModel>
{
	public GameObject healEffectPrefab;

	public GameObject recoveryEffectPrefab;

	public GameObject recoveryCompletePrefab;

	public GameObject debugMarker;

	public BoxCollider collisionBox;

	public tk2dAnimatedSprite animatedSprite;

	/// <summary>
	/// Swapped out for other characters' data while RandomUnitAnimation runs, and restored at its
	/// end.
	/// </summary>
	protected CharacterVisualizationData visualizationData;

	protected string currentClip;

	/// <summary>
	/// Mirrors the sprite's FlipX, so SetAnimation writes the flag only when it changes; it also
	/// mirrors the bullet trace offset.
	/// </summary>
	protected bool flipped;

	/// <summary>
	/// Written by SetAnimation6 and SetAnimation8; chooses the bullet trace muzzle offset.
	/// </summary>
	protected AnimationDirection direction;

	/// <summary>
	/// Private copy of the controller's path, walked from its last element down to index 0.
	/// </summary>
	protected List<GridPosition> path;

	/// <summary>
	/// Index of the waypoint being walked to; -1 means not moving, and the moving property reads
	/// only this field.
	/// </summary>
	protected int pathIndex = -1;

	/// <summary>
	/// Set by controller changes; LateUpdate consumes it once the character has stopped moving.
	/// </summary>
	protected bool attackPending;

	protected bool idlePending;

	/// <summary>
	/// A negative damage sets this so the heal prefab is spawned in LateUpdate rather than inside
	/// the model callback.
	/// </summary>
	protected bool healEffectPending;

	protected ProjectileView projectile;

	protected BulletTraceView bulletTraceView;

	protected TownObjectModel attackTarget;

	protected GridPosition attackTargetPos;

	/// <summary>
	/// True for Sheriff, Deputy, DynamiteLady, PinkertonAgent and OutlawGuard; guards skip ground
	/// snapping, the depth offset and the visual offset, and aim from their world position.
	/// </summary>
	protected bool guard;

	/// <summary>
	/// moveDirection, moveDistance and moveAngle are all recomputed as side effects of each
	/// GetAngle call.
	/// </summary>
	protected Vector3 moveDirection;

	protected float moveDistance;

	protected float moveAngle;

	protected List<GameObject> pathMarkers;

	/// <summary>
	/// Set by a "targeted" model change; it forces one health bar refresh and is then cleared.
	/// </summary>
	protected bool targeted;

	/// <summary>
	/// Keeps a repeated "attacking" signal from restarting the red tint tween.
	/// </summary>
	protected bool tweenSet;

	protected TK2DTweenColor cTween;

	private RecoveryEffect recoveryEffect;

	private ParticleSystem hitParticles;

	/// <summary>
	/// Limits hit particles to one emission per frame; LateUpdate resets it.
	/// </summary>
	private bool damageVisualized;

	/// <summary>
	/// Vertical offset from SetDepth, applied in the next LateUpdate and then zeroed, so a caller
	/// must set it every frame to keep it.
	/// </summary>
	private float depth;

	protected float recoveryEffectLastTime;

	protected float recoveryEffectInterval = 2.5f;

	/// <summary>
	/// Seconds per healing queue place, used to stagger the recovery complete effects.
	/// </summary>
	protected float recoveryEffectDelay = 0.05f;

	/// <summary>
	/// Shadow's local y as built; LateUpdate adds depth to it to counter the body offset.
	/// </summary>
	private float originalShadowDepth;

	private Transform shadowTransform;

	public bool moving
	{
		get
		{
			return pathIndex != -1;
		}
	}

	public void SetVisualizationData(CharacterVisualizationData visualizationData)
	{
		this.visualizationData = visualizationData;
	}

	/// <summary>
	/// Builds the visual first, because the shadow search, the weapon visuals and the destroyed
	/// prefab choice all work on the instantiated prefab. Weapon hooks and destroyed visuals are
	/// set up only outside the home view (VisitMode not None) or while a tutorial step is active.
	/// If several renderers have "shadow" in their name, the last one found is used. Defenders in
	/// PVP, ScoutPVP, PVE or ScoutPVE visits get the PVP variant of the destroyed prefab. Graphics
	/// level is clamped to at least 1 for every prefab lookup.
	/// </summary>
	public override void Create(TownView town)
	{
		base.Create(town);
		gameObject.name = model.Type.ToString() + " (" + model.ModelId + ") " + model.GridPosition.x + "," + model.GridPosition.y;
		model.Changed += OnModelChange;
		model.CharacterController.Changed += OnControllerChange;
		if (model.Type == CharacterType.Sheriff || model.Type == CharacterType.Deputy || model.Type == CharacterType.DynamiteLady || model.Type == CharacterType.PinkertonAgent || model.Type == CharacterType.OutlawGuard)
		{
			guard = true;
		}
		CreateVisualization();
		MeshRenderer[] meshRenderers = visualObject.GetComponentsInChildren<MeshRenderer>();
		for (int i = 0; i < meshRenderers.Length; i++)
		{
			if (meshRenderers[i].gameObject.name.Contains("shadow"))
			{
				shadowTransform = meshRenderers[i].transform;
				originalShadowDepth = shadowTransform.localPosition.y;
			}
		}
		if (model.Weapon != null && (model.Manager.VisitMode != BaseModel.VisitMode.None || GameManager.instance.playerModel.GetTutorialStep() != -1))
		{
			model.Weapon.EventHandler += OnWeaponEvent;
			CreateWeaponVisualization();
		}
		if (model.Manager.VisitMode != BaseModel.VisitMode.None || GameManager.instance.playerModel.GetTutorialStep() != -1)
		{
			bool pvpDefender = !model.Attacker && (GameManager.instance.modelManager.VisitMode == BaseModel.VisitMode.PVP || GameManager.instance.modelManager.VisitMode == BaseModel.VisitMode.ScoutPVP || GameManager.instance.modelManager.VisitMode == BaseModel.VisitMode.PVE || GameManager.instance.modelManager.VisitMode == BaseModel.VisitMode.ScoutPVE);
			CreateDestroyedVisualisation((!pvpDefender) ? visualizationData.GetLevelDestroyedPrefab(Mathf.Max(model.LevelData.GfxLevel, 1)) : visualizationData.GetLevelDestroyedPVPPrefab(Mathf.Max(model.LevelData.GfxLevel, 1)));
		}
	}

	public bool IsGuard()
	{
		return guard;
	}

	/// <summary>
	/// The projectile is parented to this view's parent, so it is not carried along as the
	/// character moves. The bullet trace is parented to the sprite. Its whole scale is divided by
	/// the sprite's x scale to cancel that scaling: with a sprite scale of 4, a unit-scale trace
	/// becomes 0.25 locally.
	/// </summary>
	protected void CreateWeaponVisualization()
	{
		if (model.Weapon != null && !(animatedSprite == null))
		{
			if (visualizationData.projectilePrefab != null)
			{
				GameObject projectileObject = Helpers.InstantiateToParent(visualizationData.projectilePrefab, base.transform.parent.gameObject);
				projectile = projectileObject.GetComponent<ProjectileView>();
				projectile.SetCharacter(this, visualizationData);
			}
			if (visualizationData.bulletTracePrefab != null)
			{
				GameObject bulletTraceObject = Helpers.InstantiateToParent(visualizationData.bulletTracePrefab, animatedSprite.gameObject);
				bulletTraceObject.transform.localScale /= animatedSprite.transform.localScale.x;
				bulletTraceView = bulletTraceObject.GetComponent<BulletTraceView>();
				bulletTraceView.SetCharacter(this);
			}
		}
	}

	/// <summary>
	/// Destroys the current alive visuals first, so the rebuilds triggered by "build", "level" and
	/// "random-unit" replace them instead of stacking. A dead unit gets no new visual; in visit
	/// modes its bullet trace is moved onto this object's own transform. A unit still under
	/// construction gets no visual either.
	/// </summary>
	protected void CreateVisualization()
	{
		ClearAliveGameObjects();
		if (model.HitPoints == 0)
		{
			if (model.Manager.VisitMode != BaseModel.VisitMode.None && bulletTraceView != null)
			{
				bulletTraceView.transform.parent = base.transform;
			}
			return;
		}
		if (model.BuildTime > 0)
		{
			return;
		}
		GameObject levelPrefab = visualizationData.GetLevelPrefab(Mathf.Max(model.LevelData.GfxLevel, 1));
		visualObject = Helpers.InstantiateToParent(levelPrefab, base.gameObject);
		if (!guard)
		{
			// Non-guards sit offset inside their object by 2.5 units on x and -2.5 on z.
			visualObject.transform.localPosition = new Vector3(2.5f, 0f, -2.5f);
		}
		animatedSprite = visualObject.GetComponentInChildren<tk2dAnimatedSprite>();
		// A Shaman defending in the home view loses its heal ring child.
		if (model.Type == CharacterType.Shaman && !model.Attacker && model.Manager.VisitMode == BaseModel.VisitMode.None)
		{
			Transform healRing = visualObject.transform.Find("effect_shaman_healring");
			UnityEngine.Object.Destroy(healRing.gameObject);
		}
		if (collisionBox != null && model.Type == CharacterType.Bigfoot)
		{
			collisionBox.center = new Vector3(0f, 13f, 0f);
			collisionBox.size = new Vector3(11f, 21f, 11f);
		}
		if (visualizationData.hitParticles != null && (model.Manager.VisitMode != BaseModel.VisitMode.None || GameManager.instance.playerModel.GetTutorialStep() != -1))
		{
			GameObject hitParticleObject = Helpers.InstantiateToParent(visualizationData.hitParticles.gameObject, visualObject);
			// Particles go above and in front of the collider centre, scaled by the mean of the x
			// and z extents. For example, extents x = 4 and z = 6 give a mean of 5, placing the
			// emitter at the centre plus (0, 2.5, -5).
			Bounds bounds = collisionBox.bounds;
			float meanExtent = (bounds.extents.z + bounds.extents.x) * 0.5f;
			Vector3 position = bounds.center + new Vector3(0f, meanExtent * 0.5f, (0f - meanExtent) * 1f);
			hitParticleObject.transform.position = position;
			hitParticles = hitParticleObject.GetComponent<ParticleSystem>();
		}
	}

	/// <summary>
	/// Syncs the view with whatever state the controller already has when the view starts, using
	/// the same flags the change handler would set.
	/// </summary>
	private void Start()
	{
		ResetPosition();
		if (model.CharacterController.State == CharacterState.Move)
		{
			if (!moving)
			{
				StartMoving();
			}
		}
		else if (model.CharacterController.State == CharacterState.Attack)
		{
			attackPending = true;
		}
		else
		{
			StopMoving();
			idlePending = true;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		model.Changed -= OnModelChange;
		model.CharacterController.Changed -= OnControllerChange;
		if (model.Weapon != null)
		{
			model.Weapon.EventHandler -= OnWeaponEvent;
		}
	}

	/// <summary>
	/// On resume, repositions after a 0.1 s Invoke instead of right away.
	/// </summary>
	private void OnApplicationPause(bool pause)
	{
		if (!pause)
		{
			Invoke("ResetPosition", 0.1f);
		}
	}

	/// <summary>
	/// Runs once per frame after all Update calls. Order matters: walking advances first, so the
	/// !moving checks below see a walk that ended this frame, and the pending attack or idle starts
	/// at once.
	/// </summary>
	private void LateUpdate()
	{
		if (model.HitPoints == 0 || visualObject == null || (MapManager.instance != null && MapManager.instance.mapActive))
		{
			return;
		}
		UpdateMoving();
		if (attackPending && !moving)
		{
			StartAttacking();
			attackPending = false;
		}
		if (idlePending && !moving)
		{
			// Cancels every pending Invoke on this component, including scheduled fire effects and
			// projectile launches.
			CancelInvoke();
			StopAnimation();
			if (model.Type == CharacterType.Girl)
			{
				string clipName = ((UnityEngine.Random.value > 0.5f) ? "idle1" : "idle2");
				SetAnimation(clipName, flipped, false);
			}
			else if (model.Type == CharacterType.Prospector)
			{
				SetAnimation("pan1", flipped, false);
			}
			else if (model.Type == CharacterType.BarrelRoller)
			{
				// A BarrelRoller gets an idle pose only while it attacks and has a target, facing
				// that target with the walk1 clip.
				if (model.Attacker && model.CharacterController.AttackTarget != null)
				{
					float angle = GetAngle(model.CharacterController.AttackTarget.GridPosition);
					SetAnimation8("walk1", angle);
				}
			}
			else if (guard)
			{
				// Guards idle unflipped at a random clip start, so several guards don't animate in
				// step.
				SetAnimation("idle1", true, true);
			}
			else if (model.Type == CharacterType.FortyNiner || model.Type == CharacterType.GatlingGun || model.Type == CharacterType.Gunslinger || model.Type == CharacterType.Mercenary || model.Type == CharacterType.Outlaw || model.Type == CharacterType.Ranger || model.Type == CharacterType.Shaman || model.Type == CharacterType.TinMan || model.Type == CharacterType.Wrangler || model.Type == CharacterType.Bigfoot)
			{
				SetAnimation("idle1", flipped, false);
			}
			idlePending = false;
		}
		// The bar is refreshed while damaged, while already shown, or once after being targeted.
		if (model.HitPoints != model.MaxHitPoints || (hudHealth != null && hudHealth.gameObject.activeSelf) || targeted)
		{
			// In normal play the coloured bar marks attackers; during a tutorial it marks
			// defenders instead. The other side always gets white.
			if ((GameManager.instance.playerModel.GetTutorialStep() == -1) ? model.Attacker : (!model.Attacker))
			{
				// Below half health the bar turns red; with MaxHitPoints 100, HitPoints 49 is red
				// and 50 is green.
				if (model.HitPoints < model.MaxHitPoints / 2)
				{
					UpdateHealth(model.HitPoints, model.MaxHitPoints, Color.red, targeted);
				}
				else
				{
					UpdateHealth(model.HitPoints, model.MaxHitPoints, Color.green, targeted);
				}
			}
			else
			{
				UpdateHealth(model.HitPoints, model.MaxHitPoints, Color.white, targeted);
			}
			targeted = false;
		}
		if (healEffectPending)
		{
			Helpers.InstantiateToParent(healEffectPrefab, visualObject);
			healEffectPending = false;
		}
		// The recovery effect appears only for the unit at the front of the healing queue
		// (position 0), and only one instance at a time.
		if (model.CharacterController.HealingQueuePosition == 0 && model.IsHealing && recoveryEffect == null)
		{
			GameObject recoveryObject = Helpers.InstantiateToParent(recoveryEffectPrefab, visualObject);
			recoveryEffect = recoveryObject.GetComponent<RecoveryEffect>();
		}
		damageVisualized = false;
		if (!guard)
		{
			// The body drops by depth while the shadow's local y rises by the same amount, so the
			// shadow stays put. With depth 2, the body goes to y = -2 and the shadow local y
			// becomes original + 2.
			base.transform.localPosition = new Vector3(base.transform.localPosition.x, 0f - depth, base.transform.localPosition.z);
			if (shadowTransform != null)
			{
				shadowTransform.localPosition = new Vector3(shadowTransform.localPosition.x, originalShadowDepth + depth, shadowTransform.localPosition.z);
			}
			depth = 0f;
		}
	}

	public void PlayTapSound()
	{
		AudioClip random = Helpers.GetRandom(visualizationData.tapSounds);
		AudioManager.PlayEffect(random);
	}

	public void SetDepth(float depth)
	{
		this.depth = depth;
	}

	/// <summary>
	/// Aims at the current waypoint through GetAngle, which also refreshes moveDirection and
	/// moveDistance for the step below. The step is MoveSpeed scaled by the slow percentage and
	/// frame time. For example, speed 2, SlowEffect 25 and deltaTime 0.02 give 2 × 0.75 × 0.02 =
	/// 0.03. When less than step + 0.01 remains, the view moves on to the next waypoint without
	/// moving this frame, so it is not snapped onto the waypoint. Passing index 0 ends the walk.
	/// </summary>
	protected void UpdateMoving()
	{
		if (!moving || pathIndex == -1)
		{
			return;
		}
		// Only logs and bails; the index is left as it is.
		if (path.Count - 1 < pathIndex)
		{
			Debug.LogError("Bad pathIndex :" + pathIndex + " path.Count" + path.Count);
			return;
		}
		float angle = GetAngle(path[pathIndex]);
		if (model.Type == CharacterType.Gunslinger || model.Type == CharacterType.FortyNiner || model.Type == CharacterType.TinMan || model.Type == CharacterType.Bandit || model.Type == CharacterType.Mercenary || model.Type == CharacterType.GatlingGun || model.Type == CharacterType.Shaman || model.Type == CharacterType.Ranger || model.Type == CharacterType.Outlaw || model.Type == CharacterType.Wrangler || model.Type == CharacterType.Bigfoot)
		{
			SetAnimation8("walk", angle);
		}
		else if (model.Type == CharacterType.Barrel)
		{
			SetAnimation8("barrel", angle);
		}
		else if (model.Type != CharacterType.BarrelRoller)
		{
			SetAnimation6("walk", angle);
		}
		float step = model.Data.MoveSpeed * (1f - model.SlowEffect / 100f) * Time.deltaTime;
		if (moveDistance - step < 0.01f)
		{
			pathIndex--;
			if (!moving)
			{
				StopMoving();
			}
		}
		else
		{
			base.transform.localPosition += moveDirection * step * town.gridScale;
		}
	}

	/// <summary>
	/// A clip is restarted only when its name changes or it has stopped, so the per-frame calls
	/// from UpdateMoving don't reset it. randomTime passes a random start value in [0, 1] instead
	/// of 0.
	/// </summary>
	protected void SetAnimation(string clipName, bool flip, bool randomTime)
	{
		if (currentClip != clipName || !animatedSprite.Playing)
		{
			float clipStartTime = ((!randomTime) ? 0f : UnityEngine.Random.value);
			animatedSprite.Play(clipName, clipStartTime);
			currentClip = clipName;
		}
		if (flipped != flip)
		{
			animatedSprite.FlipX = flip;
			flipped = flip;
		}
		// While moving, the clip rate is rescaled from the slow effect. SlowEffect 50 gives a
		// factor of 0.5 and divides the clip fps by (1 + 0.5) × 0.5 = 0.75.
		if (moving)
		{
			float speedFactor = ((model.SlowEffect != 0) ? (1f - model.SlowEffect / 100f) : 0f);
			animatedSprite.ClipFps = ((speedFactor != 0f) ? (animatedSprite.CurrentClip.fps / ((1f + speedFactor) * 0.5f)) : 0f);
		}
	}

	/// <summary>
	/// Also rewinds to frame 0, so the sprite shows the clip's first pose.
	/// </summary>
	protected void StopAnimation()
	{
		if (animatedSprite != null)
		{
			animatedSprite.Stop();
			animatedSprite.SetFrame(0);
		}
	}

	/// <summary>
	/// Drops pending Invokes and the current animation, then copies the controller's path so later
	/// changes to that list can't shift this walk. Walking begins at the last element.
	/// </summary>
	protected void StartMoving()
	{
		CancelInvoke();
		StopAnimation();
		path = new List<GridPosition>(model.CharacterController.Path);
		pathIndex = path.Count - 1;
	}

	protected void StopMoving()
	{
		if (path != null)
		{
			path.Clear();
		}
		pathIndex = -1;
		StopAnimation();
	}

	/// <summary>
	/// A building is aimed at through its centre by adding half its grid size: a building at (10,
	/// 10) of size 3×3 is aimed at (11.5, 11.5). Guards use eight directions, except OutlawGuard,
	/// which uses six. TinMan and Bigfoot start at time 0. Shaman and Barrel get no attack clip.
	/// The sprite is then stopped, holding the pose until a fire event replays the clip.
	/// </summary>
	protected void StartAttacking()
	{
		TownObjectModel attackTarget = model.CharacterController.AttackTarget;
		if (attackTarget == null)
		{
			return;
		}
		GridPosition gridPosition = new GridPosition(attackTarget.GridPosition);
		if (attackTarget is BuildingModel)
		{
			BuildingModel buildingModel = attackTarget as BuildingModel;
			gridPosition.x += buildingModel.GridSize.x * 0.5f;
			gridPosition.y += buildingModel.GridSize.y * 0.5f;
		}
		float angle = GetAngle(gridPosition);
		if (guard)
		{
			if (model.Type == CharacterType.OutlawGuard)
			{
				SetAnimation6("attack1", angle);
			}
			else
			{
				SetAnimation8("attack1", angle);
			}
		}
		else if (model.Type == CharacterType.TinMan || model.Type == CharacterType.Bigfoot)
		{
			SetAnimation6("attack1", angle, false);
		}
		else if (model.Type != CharacterType.Shaman && model.Type != CharacterType.Barrel)
		{
			SetAnimation6("attack1", angle);
		}
		animatedSprite.Stop();
		UpdateAttackTarget();
	}

	/// <summary>
	/// Replays from the start only clips whose wrap mode is Once, so each shot replays a one-shot
	/// attack clip.
	/// </summary>
	protected void RestartAnimation()
	{
		if (!(animatedSprite == null) && !(animatedSprite.gameObject == null))
		{
			tk2dSpriteAnimationClip currentClip = animatedSprite.CurrentClip;
			if (currentClip != null && currentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once)
			{
				animatedSprite.Play(animatedSprite.CurrentClip, 0f);
			}
		}
	}

	/// <summary>
	/// Copies the weapon's current target and target position, then points the bullet trace from
	/// this object to it. The muzzle offset comes from the last facing direction and is mirrored on
	/// x when flipped. A building with a collider is passed itself; a building without one, or any
	/// other target, is passed the world position of the target position. A character target uses
	/// its live grid position and may mark the shot as fake.
	/// </summary>
	protected void UpdateAttackTarget(bool fake = false)
	{
		attackTargetPos = new GridPosition(model.Weapon.TargetPosition);
		attackTarget = model.Weapon.Target;
		if (bulletTraceView == null)
		{
			return;
		}
		Vector3 bulletTraceOffset = visualizationData.GetBulletTraceOffset(direction);
		if (flipped)
		{
			bulletTraceOffset.x *= -1f;
		}
		if (attackTarget is BuildingModel)
		{
			BuildingView building = TownManager.instance.townView.GetBuilding(attackTarget as BuildingModel);
			if (building.buildingCollider != null)
			{
				bulletTraceView.SetEffect(base.transform.position, bulletTraceOffset, building);
			}
			else
			{
				bulletTraceView.SetEffect(base.transform.position, bulletTraceOffset, town.GetWorldPosition(attackTargetPos));
			}
		}
		else if (attackTarget is CharacterModel)
		{
			bulletTraceView.SetEffect(base.transform.position, bulletTraceOffset, town.GetWorldPosition(attackTarget.GridPosition), fake);
		}
		else
		{
			bulletTraceView.SetEffect(base.transform.position, bulletTraceOffset, town.GetWorldPosition(attackTargetPos));
		}
	}

	/// <summary>
	/// Non-guards use their local position as is; guards convert their world position into the town
	/// view's local space. Either way GetAngle receives a town view position.
	/// </summary>
	private Vector3 GetTownPosition()
	{
		if (!guard)
		{
			return base.transform.localPosition;
		}
		TownView townView = TownManager.instance.townView;
		return townView.transform.worldToLocalMatrix.MultiplyPoint(base.transform.position);
	}

	/// <summary>
	/// Only guards facing a non-building target are handled here. A ballistic weapon with a
	/// projectile prefab skips the attack clip; the trace still follows the target's grid position.
	/// </summary>
	protected void UpdateAttacking()
	{
		TownObjectModel attackTarget = model.CharacterController.AttackTarget;
		if (!IsGuard() || attackTarget == null)
		{
			return;
		}
		GridPosition gridPosition = new GridPosition(attackTarget.GridPosition);
		if (!(attackTarget is BuildingModel))
		{
			float angle = GetAngle(gridPosition);
			if (!model.Weapon.IsBallistic || !(visualizationData.projectilePrefab != null))
			{
				if (model.Type == CharacterType.OutlawGuard)
				{
					SetAnimation6("attack1", angle);
				}
				else
				{
					SetAnimation8("attack1", angle);
				}
			}
			if (bulletTraceView != null)
			{
				Vector3 bulletTraceOffset = visualizationData.GetBulletTraceOffset(direction);
				if (flipped)
				{
					bulletTraceOffset.x *= -1f;
				}
				bulletTraceView.SetEffect(base.transform.position, bulletTraceOffset, town.GetWorldPosition(gridPosition));
			}
		}
	}

	/// <summary>
	/// Only non-attacker, non-Shaman units react, and only while the manager is in the Attacking
	/// state. Turning it on pulses the sprite between white and red (PingPong, 0.5 s). The tween is
	/// created once and afterwards only enabled or disabled; turning it off also restores white.
	/// </summary>
	public void SetAttackingEffect(bool isAttacking)
	{
		if (model.Attacker || model.Type == CharacterType.Shaman || GameManager.instance.modelManager.State != DrillModelManagerState.Attacking)
		{
			return;
		}
		if (isAttacking)
		{
			if (tweenSet)
			{
				return;
			}
			tweenSet = true;
			if (cTween == null)
			{
				if (animatedSprite != null)
				{
					cTween = TK2DTweenColor.Begin(animatedSprite.gameObject, 0.5f, new Color(1f, 0f, 0f));
					cTween.from = Color.white;
					cTween.to = Color.red;
					cTween.style = UITweener.Style.PingPong;
					cTween.method = UITweener.Method.EaseIn;
					cTween.PlayForward();
				}
			}
			else
			{
				cTween.enabled = true;
			}
		}
		else
		{
			tweenSet = false;
			if (cTween != null)
			{
				cTween.enabled = false;
				animatedSprite.color = Color.white;
			}
		}
	}

	/// <summary>
	/// Besides returning the angle, this overwrites moveDirection, moveDistance and moveAngle,
	/// which UpdateMoving depends on. For example, from grid (0, 0) toward (1, 1) the angle is 45;
	/// toward (0, -1), Atan2 gives -90, which becomes 270.
	/// </summary>
	protected float GetAngle(GridPosition target)
	{
		Vector2 current = new Vector2();
		Vector3 position = GetTownPosition();
		town.GetGridPosition(ref position, ref current);
		moveDirection = new Vector3(target.x - current.x, 0f, target.y - current.y);
		moveDistance = moveDirection.magnitude;
		moveDirection.Normalize();
		// The angle in degrees is mapped into [0, 360) so the sector
		// tests in SetAnimation6 and SetAnimation8 only need to handle positive angles.
		moveAngle = Mathf.Atan2(moveDirection.z, moveDirection.x) * Mathf.Rad2Deg;
		if (moveAngle < 0f)
		{
			moveAngle += 360f;
		}
		return moveAngle;
	}

	/// <summary>
	/// Six-direction sprites have three clips, each used once mirrored and once not. Sectors: below
	/// 22.5 or above 313 is flipped down; below 67.5 is flipped side; below 137 is flipped up;
	/// below 202.5 is up; below 247.5 is side; the rest is down. For example, 45 plays "_side"
	/// flipped and 180 plays "_up" unflipped.
	/// </summary>
	protected void SetAnimation6(string animation, float angle, bool random = true)
	{
		if (angle < 22.5f || angle > 313f)
		{
			SetAnimation(animation + "_down", true, random);
			direction = AnimationDirection.DownDiagonal;
		}
		else if (angle < 67.5f)
		{
			SetAnimation(animation + "_side", true, random);
			direction = AnimationDirection.Side;
		}
		else if (angle < 137f)
		{
			SetAnimation(animation + "_up", true, random);
			direction = AnimationDirection.UpDiagonal;
		}
		else if (angle < 202.5f)
		{
			SetAnimation(animation + "_up", false, random);
			direction = AnimationDirection.UpDiagonal;
		}
		else if (angle < 247.5f)
		{
			SetAnimation(animation + "_side", false, random);
			direction = AnimationDirection.Side;
		}
		else
		{
			SetAnimation(animation + "_down", false, random);
			direction = AnimationDirection.DownDiagonal;
		}
	}

	/// <summary>
	/// From 22.5 to 337.5 degrees the circle is cut into 45-degree sectors; the wedge around 0
	/// plays a flipped down_diagonal. For example, 130 plays "_up" unflipped and 300 plays "_down".
	/// Clips always start at a random time.
	/// </summary>
	protected void SetAnimation8(string animation, float angle)
	{
		if (!(angle < 22.5f) && !(angle > 337.5f))
		{
			if (angle < 67.5f)
			{
				SetAnimation(animation + "_side", true, true);
				direction = AnimationDirection.Side;
			}
			else if (angle < 112.5f)
			{
				SetAnimation(animation + "_up_diagonal", true, true);
				direction = AnimationDirection.UpDiagonal;
			}
			else if (angle < 157.5f)
			{
				SetAnimation(animation + "_up", false, true);
				direction = AnimationDirection.Up;
			}
			else if (angle < 202.5f)
			{
				SetAnimation(animation + "_up_diagonal", false, true);
				direction = AnimationDirection.UpDiagonal;
			}
			else if (angle < 247.5f)
			{
				SetAnimation(animation + "_side", false, true);
				direction = AnimationDirection.Side;
			}
			else if (angle < 292.5f)
			{
				SetAnimation(animation + "_down_diagonal", false, true);
				direction = AnimationDirection.DownDiagonal;
			}
			else
			{
				SetAnimation(animation + "_down", false, true);
				direction = AnimationDirection.Down;
			}
		}
		else
		{
			SetAnimation(animation + "_down_diagonal", true, true);
			direction = AnimationDirection.DownDiagonal;
		}
	}

	/// <summary>
	/// Snaps a non-guard onto the ground at the model's grid position. If it is walking, its
	/// waypoint index is resynced from the controller so the walk goes on from the model's
	/// progress. Guards are left untouched.
	/// </summary>
	protected void ResetPosition()
	{
		if (!guard)
		{
			Vector3 ground = default(Vector3);
			town.GetGroundPosition(model.GridPosition, ref ground);
			base.transform.localPosition = ground;
			if (moving)
			{
				pathIndex = model.CharacterController.PathIndex;
			}
		}
	}

	protected void PlayHitEffect()
	{
		if (!damageVisualized)
		{
			damageVisualized = true;
			if (hitParticles != null)
			{
				hitParticles.Emit(1);
			}
		}
	}

	/// <summary>
	/// Dispatches on string keys. A death in the home view removes the alive visuals, and only
	/// attackers play a death sound there; in visit modes the destroyed visual is shown instead.
	/// Negative damage counts as healing and defers the heal effect to LateUpdate; any other hit
	/// point change, including one without DamageInfo, plays the hit effect.
	/// </summary>
	private void OnModelChange(BaseModel.ModelObject m, string changed, object args)
	{
		if (changed == "targeted")
		{
			targeted = true;
		}
		if (changed == "hitpoints")
		{
			if (model.HitPoints == 0)
			{
				CancelInvoke();
				if (model.Manager.VisitMode == BaseModel.VisitMode.None)
				{
					ClearAliveGameObjects();
					if (model.Attacker)
					{
						PlayEffect(visualizationData.destroyedSounds, 5);
					}
				}
				else
				{
					ShowDestroyedVisualisation();
				}
				return;
			}
			DamageInfo damageInfo = args as DamageInfo;
			if (damageInfo != null && damageInfo.Damage < 0)
			{
				healEffectPending = true;
			}
			else
			{
				PlayHitEffect();
			}
		}
		if (changed == "build" || changed == "level")
		{
			CreateVisualization();
		}
		if (changed == "random-unit")
		{
			StartCoroutine(RandomUnitAnimation());
		}
	}

	/// <summary>
	/// visualObject is checked before the wait. The effect is placed 9 units up inside the visual
	/// and turned to face the camera.
	/// </summary>
	public System.Collections.IEnumerator DelayedRecoveryCompleteEffect(float wait)
	{
		if (!(visualObject != null))
		{
			DrillLog.Log("VisualObject for character type=" + model.Type + ", model id=" + model.ModelId + " missing");
			yield break;
		}
		yield return new WaitForSeconds(wait);
		GameObject effect = Helpers.InstantiateToParent(recoveryCompletePrefab, visualObject);
		Vector3 pos = effect.transform.localPosition;
		pos.y = 9f;
		effect.transform.localPosition = pos;
		effect.transform.LookAt(TownManager.instance.cameraController.gameObject.transform);
	}

	/// <summary>
	/// Leaving the healing queue (position -1) stops the recovery effect and staggers the
	/// completion effect by queue place: with place 3, the delay is 3 × 0.05 = 0.15 s. A "position"
	/// change only resnaps and skips the state handling below. Move restarts walking and clears
	/// pending actions and targets. Attack while walking replaces the path with the model's current
	/// cell as the single waypoint, so the walk ends there before the attack starts. Idle queues
	/// the idle pose and drops the red tint once no target remains.
	/// </summary>
	private void OnControllerChange(BaseModel.ModelObject m, string changed, object args)
	{
		CharacterControllerModel characterControllerModel = m as CharacterControllerModel;
		if (changed == "PartyQueuePosition" && characterControllerModel.HealingQueuePosition == -1)
		{
			if (recoveryEffect != null)
			{
				recoveryEffect.Stop();
			}
			StartCoroutine(DelayedRecoveryCompleteEffect((float)characterControllerModel.HealingQueueCompletePosition * recoveryEffectDelay));
		}
		if (changed == "AquiredTarget")
		{
			SetAttackingEffect(true);
		}
		if (changed == "position")
		{
			ResetPosition();
			return;
		}
		if (characterControllerModel.State == CharacterState.Move)
		{
			StartMoving();
			attackPending = false;
			idlePending = false;
			attackTarget = null;
			attackTargetPos = null;
			return;
		}
		if (characterControllerModel.State == CharacterState.Attack)
		{
			if (moving)
			{
				path = new List<GridPosition>();
				path.Add(new GridPosition(model.GridPosition));
				pathIndex = 0;
			}
			attackPending = true;
			idlePending = false;
			return;
		}
		if (characterControllerModel.State == CharacterState.Idle)
		{
			attackPending = false;
			idlePending = true;
			attackTarget = null;
			attackTargetPos = null;
			if (model.CharacterController.AttackTarget == null)
			{
				SetAttackingEffect(false);
			}
		}
	}

	/// <summary>
	/// For ballistic weapons, launch time is the damage delay (milliseconds) minus the projectile
	/// flight time, so the projectile lands as damage applies. With DamageDelay 1500 and
	/// flyDuration 1, the launch is at 0.5 s, and the wind-up clip plays at max(0.5 - 0.6, 0) = 0.
	/// </summary>
	private void OnWeaponEvent(Weapon weapon, string eventType)
	{
		if (model.LevelData.IsBallistic)
		{
			if (eventType == "fire" && projectile != null)
			{
				UpdateAttackTarget();
				float windUpTime = 0.6f;
				float launchDelay = Mathf.Max(weapon.DamageDelay * 0.001f - projectile.flyDuration, 0f);
				float time = Mathf.Max(launchDelay - windUpTime, 0f);
				Invoke("PlayLaunchAnim", time);
				Invoke("LaunchProjectile", launchDelay);
			}
			return;
		}
		// Non-ballistic shots are ignored while an attack pose is still pending.
		if (IsInvoking("PlayFireEffects") || attackPending)
		{
			return;
		}
		if (eventType == "fire")
		{
			// TinMan and Bigfoot fire effects come 0.8 s before the damage interval ends, with the
			// sound 0.1 to 0.3 s before it.
			if (model.Type == CharacterType.TinMan || model.Type == CharacterType.Bigfoot)
			{
				Invoke("PlayFireEffectsNoSound", Mathf.Max((float)weapon.DamageInterval - 0.8f, 0f));
				Invoke("PlayWeaponSound", Mathf.Max((float)weapon.DamageInterval - UnityEngine.Random.Range(0.1f, 0.3f), 0f));
			}
		}
		if (eventType == "damage" && (model.Type == CharacterType.TinMan || model.Type == CharacterType.Bigfoot))
		{
			// The hit particle is placed where a ray from this character toward the collider
			// centre meets the collider, falling back to the centre on a miss; Bigfoot also makes
			// the building bounce.
			if (attackTarget is BuildingModel)
			{
				BuildingView building = TownManager.instance.townView.GetBuilding(attackTarget as BuildingModel);
				RaycastHit hitInfo;
				Vector3 point = building.buildingCollider.bounds.center;
				Vector3 direction = point - base.transform.position;
				if (building.buildingCollider.Raycast(new Ray(base.transform.position, direction), out hitInfo, direction.magnitude))
				{
					point = hitInfo.point;
				}
				building.EmitHitParticle(point);
				if (model.Type == CharacterType.Bigfoot)
				{
					building.Bounce();
				}
			}
			return;
		}
		if (eventType == "fire" && model.Type != CharacterType.TinMan && model.Type != CharacterType.Bigfoot)
		{
			// Effects start at a random moment in the last 0.1 s before damage lands: DamageDelay
			// 500 gives 0.4 to 0.5 s, clamped at 0.
			float damageDelay = weapon.DamageDelay / 1000f;
			float delay = UnityEngine.Random.Range(damageDelay - 0.1f, damageDelay);
			StartCoroutine(PlayFireEffects(Mathf.Max(0f, delay)));
			if (model.Type == CharacterType.GatlingGun)
			{
				// The bound is redrawn each pass, and integer Random.Range(1, 3) returns 1 or 2.
				// So the first extra fake trace always fires and the second fires only when the
				// redraw gives 2; extras follow 0.1 s apart.
				for (int i = 0; i < UnityEngine.Random.Range(1, 3); i++)
				{
					StartCoroutine(PlayFireEffects(delay + ((i + 1) * 0.1f), true));
				}
			}
		}
	}

	/// <summary>
	/// Used for TinMan and Bigfoot, whose sound is scheduled separately through PlayWeaponSound.
	/// </summary>
	private void PlayFireEffectsNoSound()
	{
		RestartAnimation();
		if (bulletTraceView != null)
		{
			UpdateAttackTarget();
			bulletTraceView.Fire();
		}
	}

	/// <summary>
	/// Sound is skipped while PlayWeaponSound is already pending through Invoke, so one shot
	/// doesn't play it twice.
	/// </summary>
	private System.Collections.IEnumerator PlayFireEffects(float delay, bool fakeBullet = false)
	{
		yield return new WaitForSeconds(delay);
		RestartAnimation();
		if (!IsInvoking("PlayWeaponSound"))
		{
			PlayWeaponSound();
		}
		if (bulletTraceView != null)
		{
			UpdateAttackTarget(fakeBullet);
			bulletTraceView.Fire();
		}
	}

	private void PlayWeaponSound()
	{
		PlayEffect(visualizationData.weaponSounds, visualizationData.weaponSoundType);
	}

	/// <summary>
	/// Replays the held attack clip as the wind-up, unless the character is walking.
	/// </summary>
	private void PlayLaunchAnim()
	{
		if (!moving)
		{
			animatedSprite.Play(currentClip);
		}
	}

	private void LaunchProjectile()
	{
		projectile.Launch();
	}

	/// <summary>
	/// Shows nine visuals in turn (counter 8 down to 0), 0.12 s apiece, picking types by index
	/// modulo the array length. With 4 types the order is 3,2,1,0,3,2,1,0,3, after 8 % 4 = 0 first.
	/// Then the unit's own data, visual and weapon visuals are restored.
	/// </summary>
	private System.Collections.IEnumerator RandomUnitAnimation()
	{
		CharacterType[] jimCharacterTypes = CardEffects.GetJimCharacterTypes();
		float characterDelay = 0.12f;
		for (int numCharacters = 8; numCharacters >= 0; numCharacters--)
		{
			CharacterType randomType = jimCharacterTypes[numCharacters % jimCharacterTypes.Length];
			visualizationData = town.GetCharacterVisualizationData(randomType);
			CreateVisualization();
			yield return new WaitForSeconds(characterDelay);
		}
		visualizationData = town.GetCharacterVisualizationData(model.Type);
		CreateVisualization();
		CreateWeaponVisualization();
	}

	private void PlotPath()
	{
		if (pathMarkers != null)
		{
			for (int i = 0; i < pathMarkers.Count; i++)
			{
				GameObject marker = pathMarkers[i];
				UnityEngine.Object.Destroy(marker);
			}
		}
		pathMarkers = new List<GameObject>();
		Vector3 ground = default(Vector3);
		for (int j = 0; j < path.Count; j++)
		{
			GridPosition position = path[j];
			town.GetGroundPosition(position, ref ground);
			GameObject marker = Helpers.InstantiateToParent(debugMarker, base.transform.parent.gameObject);
			marker.transform.localPosition = ground;
			pathMarkers.Add(marker);
		}
	}

	/// <summary>
	/// Runs only once, guarded by alreadyDestroying. It always removes the alive visuals, but shows
	/// the destroyed visual and plays its sound only when hit points are 0 and a destroyed visual
	/// exists.
	/// </summary>
	public override void ShowDestroyedVisualisation(bool playSound = true)
	{
		if (!alreadyDestroying)
		{
			alreadyDestroying = true;
			ClearAliveGameObjects();
			if (model.HitPoints == 0 && destroyedVisual != null)
			{
				destroyedVisual.SetActive(true);
				PlayEffect(visualizationData.destroyedSounds, 5);
			}
		}
	}
}
