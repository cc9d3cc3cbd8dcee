/*
 * Drives a train's cars, props, particles and sounds. It keeps two parallel lists of car objects
 * and their livestock types, and works out each car's fill from the daily event's livestock count
 * and the reward level's per-wagon amounts. Each frame it scales the smoke and steam particles by
 * velocity and animation phase, and after dispatch it blows the whistle before it departs. Prop
 * factories under the cars read GetCarType and GetCarFill and hand their spawned objects to
 * AddCattle. UpdateCattle destroys those objects and runs the factories again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WestModel;

public class TrainView : WagonView
{
	public ParticleSystem ParticlesDrive;

	public ParticleSystem ParticlesIdle;

	public ParticleSystem ParticlesWhistle;

	public ParticleSystem ParticlesSteam1;

	public ParticleSystem ParticlesSteam2;

	public AudioClip TrainMovingClip;

	public bool EnableTestCamera;

	public Vector3 TestCameraOffset;

	public float WhistleTime;

	/// <summary>
	/// The next four fields hold the base emission rates read from the particle systems in Awake.
	/// Update multiplies these bases, so the rates never compound from one frame to the next.
	/// </summary>
	private float emissionRateDrive;

	private float emissionRateIdle;

	private float emissionRateSteam1;

	private float emissionRateSteam2;

	/// <summary>
	/// A value of zero means no whistle is playing; otherwise it holds the Time.time at which the
	/// whistle began.
	/// </summary>
	private float whistleStartTime;

	private bool trainDestroyed;

	private bool trainMoving;

	private bool spawnedAtStation;

	/// <summary>
	/// The cars and carTypes lists share indexes: carTypes[i] is the type of cars[i], and AddCar is
	/// the only method that appends to them.
	/// </summary>
	private List<GameObject> cars;

	private List<GameObject> cattle;

	private List<LivestockType> carTypes;

	private AudioSource trainMovingSound;

	public bool Dispatched
	{
		get;
		protected set;
	}

	public override void Awake()
	{
		base.Awake();
		this.ParticlesDrive.enableEmission = false;
		this.ParticlesIdle.enableEmission = false;
		this.ParticlesWhistle.enableEmission = false;
		this.ParticlesSteam1.enableEmission = false;
		this.ParticlesSteam2.enableEmission = false;
		// The inspector rates are captured before StopParticles and Update begin to overwrite
		// emissionRate.
		this.emissionRateDrive = this.ParticlesDrive.emissionRate;
		this.emissionRateIdle = this.ParticlesIdle.emissionRate;
		this.emissionRateSteam1 = this.ParticlesSteam1.emissionRate;
		this.emissionRateSteam2 = this.ParticlesSteam2.emissionRate;
		this.StopParticles();
	}

	public void AddCar(GameObject car, LivestockType type)
	{
		if (this.cars == null)
		{
			this.cars = new List<GameObject>();
		}
		if (this.carTypes == null)
		{
			this.carTypes = new List<LivestockType>();
		}
		this.cars.Add(car);
		this.carTypes.Add(type);
	}

	/// <summary>
	/// Does a linear search by reference and returns None for a car that is not in the list.
	/// </summary>
	public LivestockType GetCarType(GameObject car)
	{
		for (int i = 0; i < this.cars.Count; i++)
		{
			if (this.cars[i] == car)
			{
				return this.carTypes[i];
			}
		}
		return LivestockType.None;
	}

	public int GetCarFill(GameObject car)
	{
		DailyEventModel dailyEventModel = GameManager.instance.playerModel.DailyEventModel;
		RaidSiteType raidSiteType = dailyEventModel.RaidSiteType;
		if (raidSiteType == RaidSiteType.None)
		{
			GameManager instance = GameManager.instance;
			long timeStamp = instance.playerModel.TimeStamp;
			raidSiteType = instance.gameEconomyData.PosseEventData.GetLatestEvent(timeStamp).RaidSiteType;
		}
		// If the daily event has no raid site, the site comes from the latest posse event at the
		// player's timestamp.
		DailyEventRewardData dailyEventRewardData = GameManager.instance.gameEconomyData.GetDailyEventRewardData(raidSiteType);
		DailyEventRewardLevelData levelData = dailyEventRewardData.GetLevelData(dailyEventModel.EventLevel);
		if (levelData == null || (levelData.CowAmountPerWagon == 0 && levelData.HorseAmountPerWagon == 0))
		{
			return 0;
		}
		// The loop counts cars of the same type that sit in front of the target car, so wagons
		// fill up in list order.
		int carIndex = -1;
		int horseWagons = 0;
		int cowWagons = 0;
		for (int i = 0; i < this.cars.Count; i++)
		{
			if (this.cars[i] == car)
			{
				carIndex = i;
				break;
			}
			cowWagons += ((this.carTypes[i] != LivestockType.Cow) ? 0 : 1);
			horseWagons += ((this.carTypes[i] != LivestockType.Horse) ? 0 : 1);
		}
		if (carIndex == -1)
		{
			return 0;
		}
		int livestock = dailyEventModel.GetLivestock(this.carTypes[carIndex]);
		// Any type other than Cow is counted and sized as Horse.
		int wagonsAhead = (this.carTypes[carIndex] != LivestockType.Cow) ? horseWagons : cowWagons;
		int amountPerWagon = (this.carTypes[carIndex] != LivestockType.Cow) ? levelData.HorseAmountPerWagon : levelData.CowAmountPerWagon;
		if (amountPerWagon == 0)
		{
			return 0;
		}
		// fullWagons is the number of completely full wagons of this type.
		int fullWagons = livestock / amountPerWagon;
		// Worked example: with 10 per wagon and 25 animals there are 2 full wagons. The first and
		// second cow wagons (0 or 1 ahead) get 100, the third (2 ahead) gets (25 - 20) * 100 / 10
		// = 50, and the fourth gets 0.
		if (fullWagons > wagonsAhead)
		{
			return 100;
		}
		if (fullWagons < wagonsAhead)
		{
			return 0;
		}
		return (livestock - fullWagons * amountPerWagon) * 100 / amountPerWagon;
	}

	public void AddCattle(GameObject go)
	{
		if (this.cattle == null)
		{
			this.cattle = new List<GameObject>();
		}
		this.cattle.Add(go);
	}

	/// <summary>
	/// Destroys the current props and sets the list to null, then calls every child factory's Start
	/// again. This rebuilds the props against the latest fill values and registers them afresh
	/// through AddCattle.
	/// </summary>
	public void UpdateCattle()
	{
		if (this.cattle != null)
		{
			for (int i = 0; i < this.cattle.Count; i++)
			{
				UnityEngine.Object.Destroy(this.cattle[i]);
			}
			this.cattle.Clear();
			this.cattle = null;
		}
		TrainCarPropFactory[] propFactories = base.GetComponentsInChildren<TrainCarPropFactory>();
		if (propFactories != null)
		{
			for (int j = 0; j < propFactories.Length; j++)
			{
				propFactories[j].Start();
			}
		}
	}

	public override void Collect()
	{
	}

	public override bool CanBeCollected()
	{
		return this.HasArrived();
	}

	protected override void StartParticles()
	{
		// The whistle emitter stays off here; Update turns it on only during the dispatch whistle.
		this.ParticlesDrive.enableEmission = true;
		this.ParticlesIdle.enableEmission = true;
		this.ParticlesWhistle.enableEmission = false;
		this.ParticlesSteam1.enableEmission = true;
		this.ParticlesSteam2.enableEmission = true;
		this.trainMoving = true;
		base.StartParticles();
	}

	protected override void StopParticles()
	{
		this.ParticlesDrive.enableEmission = false;
		// While stopped the idle smoke and the steam keep emitting and the drive smoke stops.
		this.ParticlesIdle.enableEmission = true;
		this.ParticlesWhistle.enableEmission = false;
		this.ParticlesSteam1.enableEmission = true;
		this.ParticlesSteam2.enableEmission = true;
		this.trainMoving = false;
		base.StopParticles();
	}

	protected override void Update()
	{
		base.Update();
		if (this.trainDestroyed)
		{
			return;
		}
		AnimatorStateInfo currentAnimatorStateInfo = this.animator.GetCurrentAnimatorStateInfo(0);
		// Only the fractional part of normalizedTime is kept, so a looping animation gives a phase
		// from 0 to 1 on every cycle.
		float phase = (float)(currentAnimatorStateInfo.normalizedTime - Math.Truncate(currentAnimatorStateInfo.normalizedTime));
		this.ParticlesDrive.emissionRate = this.emissionRateDrive * this.velocity;
		// Idle smoke falls off with the fifth power of the remaining speed. At velocity 0.5 it
		// runs at 1/32 of its base rate, and it stops at velocity 1 or above.
		this.ParticlesIdle.emissionRate = this.emissionRateIdle * Mathf.Pow(Mathf.Max(1f - this.velocity, 0f), 5f);
		if (this.whistleStartTime == 0f)
		{
			// The steam pulses twice per cycle. It peaks at the velocity itself when the phase is
			// 0.18 or 0.68 and drops to zero when the phase is 0.43 or 0.93.
			float steamFactor = this.velocity * (1f - Mathf.Abs(Mathf.Sin((phase - 0.18f) * 2f * Mathf.PI)));
			if (this.trainMoving)
			{
				this.ParticlesSteam1.emissionRate = this.emissionRateSteam1 * steamFactor;
				this.ParticlesSteam2.emissionRate = this.emissionRateSteam2 * steamFactor;
			}
			else
			{
				this.ParticlesSteam1.emissionRate = this.emissionRateSteam1 * 0.1f;
				this.ParticlesSteam2.emissionRate = this.emissionRateSteam2 * 0.1f;
			}
		}
		// After WhistleAndGo sets Dispatched, a stopped train starts the whistle once and
		// half-rate steam. Setting whistleStartTime to a nonzero value keeps this block from
		// firing again.
		if (this.Dispatched && this.whistleStartTime == 0f && !this.trainMoving)
		{
			this.whistleStartTime = Time.time;
			this.ParticlesWhistle.enableEmission = true;
			this.ParticlesSteam1.emissionRate = this.emissionRateSteam1 * 0.5f;
			this.ParticlesSteam2.emissionRate = this.emissionRateSteam2 * 0.5f;
		}
		// When WhistleTime seconds have passed, the whistle ends, the timer goes back to the zero
		// sentinel, and the train moves.
		if (this.whistleStartTime != 0f && Time.time > this.whistleStartTime + this.WhistleTime && !this.trainMoving)
		{
			this.whistleStartTime = 0f;
			this.ParticlesWhistle.enableEmission = false;
			this.Go();
		}
		this.CheckTrainSounds();
		if (this.EnableTestCamera)
		{
			// The test camera turns the normal camera controller off and follows the train at
			// TestCameraOffset.
			TownManager.instance.townView.cameraController.enabled = false;
			Camera testCamera = TownManager.instance.townView.cameraController.GetComponent<Camera>();
			testCamera.transform.position = base.transform.position + this.TestCameraOffset;
			testCamera.transform.LookAt(base.transform);
		}
	}

	protected override void WaypointReached()
	{
		this.animator.speed = 0f;
	}

	protected override void WagonDestroyed()
	{
		// The flag stops all further particle and sound work in Update after the train is gone.
		this.trainDestroyed = true;
		if (this.EnableTestCamera)
		{
			TownManager.instance.townView.cameraController.enabled = true;
		}
		for (int i = 0; i < this.cars.Count; i++)
		{
			UnityEngine.Object.Destroy(this.cars[i]);
		}
		this.cars = null;
		TownManager.instance.townView.townRailroad.TrainDestroyed();
	}

	protected override bool AllowMove()
	{
		return true;
	}

	/// <summary>
	/// Stores spawnedAtStation before moving, because CheckTrainSounds reads it to skip the
	/// stopping sound.
	/// </summary>
	public void Go(bool spawnedAtStation)
	{
		this.spawnedAtStation = spawnedAtStation;
		this.Go();
	}

	public override void Go()
	{
		// Only one looping moving sound is kept; a second Go while it exists does not start
		// another.
		if (this.trainMovingSound == null && AudioManager.instance != null)
		{
			this.trainMovingSound = AudioManager.PlayEffect(AudioManager.instance.TrainMoving, true, false);
		}
		base.Go();
	}

	public void WhistleAndGo()
	{
		// Sets the flag that Update polls; the departure itself waits until the whistle time has
		// run out.
		this.Dispatched = true;
		if (AudioManager.instance != null)
		{
			AudioManager.PlayEffect(AudioManager.instance.TrainLeaving, false, false);
		}
	}

	private void CheckTrainSounds()
	{
		// Past 85 percent of a leg that is not the last, the loop stops and the stopping clip
		// plays. Setting the sound to null makes this happen only once for that sound.
		if (this.fracJourney >= 0.85f && this.trainMoving && !this.isLastWayPoint && !this.spawnedAtStation)
		{
			if (this.trainMovingSound != null && this.trainMovingSound.isPlaying)
			{
				this.trainMovingSound.Stop();
				this.trainMovingSound = null;
				AudioManager.PlayEffect(AudioManager.instance.TrainStopping, false, false);
			}
		}
		else if (this.fracJourney >= 0.6f && this.trainMoving && this.isLastWayPoint && this.trainMovingSound != null && this.trainMovingSound.isPlaying)
		{
			// On the last leg the volume fades linearly between 60 and 100 percent of the journey.
			// At 80 percent, for example, the volume is 0.5.
			this.trainMovingSound.volume = Mathf.Lerp(1f, 0f, (this.fracJourney - 0.6f) / 0.4f);
		}
	}

	private void OnDestroy()
	{
		if (this.trainMovingSound != null)
		{
			this.trainMovingSound.Stop();
			this.trainMovingSound = null;
		}
	}
}
