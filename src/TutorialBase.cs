/*
 * The base class for scripted tutorials. Subclasses fill stepMethods with coroutine steps, and the
 * current step index is saved in the player model through SetTutorialStepCommand. Initialize must
 * run before anything else, since it wires up the town, the HUD and the click subscription. Run
 * resumes the saved step, and each step ends with CompleteStep, which moves to the next one or
 * ends the tutorial. The helper coroutines wait for clicks, model events or dead attackers, and
 * keep the tutorial arrow shown only while no UI overlay covers it.
 */
using System;
using System.Collections;
using UnityEngine;
using WestModel;

public class TutorialBase : MonoBehaviour
{
	protected PlayerModel player;

	protected TownModel town;

	protected TownManager townManager;

	protected TownView townView;

	protected CameraController cameraController;

	protected TownHUD hud;

	protected TutorialDialog dialog;

	protected UIPosition arrow;

	/// <summary>
	/// The event type that OnClick waits for; only a matching click sets clicked.
	/// </summary>
	protected string waitingClickType;

	protected bool clicked;

	protected int currentStep;

	protected float startTime;

	protected TutorialStep[] stepMethods;

	public bool Running
	{
		get;
		protected set;
	}

	public bool ArrowActive
	{
		get;
		set;
	}

	public bool ForceHideArrow
	{
		get;
		set;
	}

	/// <summary>
	/// WaitChange and WaitClick show the arrow only while this count is 0 or less.
	/// </summary>
	public int UIOverlays
	{
		get;
		set;
	}

	public virtual void Initialize(TownManager townManager)
	{
		this.townManager = townManager;
		this.townView = townManager.townView;
		this.town = this.townView.model;
		this.player = this.town.Player;
		this.cameraController = this.townView.cameraController;
		this.hud = GameObject.FindGameObjectWithTag("HUD").GetComponent<TownHUD>();
		this.dialog = this.hud.tutorialDialog;
		// OnDestroy removes this subscription from GameManager's OnClick event.
		GameManager.instance.OnClick += this.OnClick;
	}

	public void Run()
	{
		// The saved step is written back through a command before it starts.
		int tutorialStep = this.player.GetTutorialStep();
		SetTutorialStepCommand setTutorialStepCommand = new SetTutorialStepCommand(this.player.Tutorial);
		setTutorialStepCommand.Step = tutorialStep;
		this.player.Manager.ExecuteCommand(setTutorialStepCommand);
		this.StartStep(tutorialStep);
	}

	public void Run(string methodName)
	{
		// A guard stops a second named coroutine from starting while one is running.
		if (this.Running)
		{
			return;
		}
		this.Running = true;
		base.StartCoroutine(methodName);
	}

	protected void OnDestroy()
	{
		GameManager.instance.OnClick -= this.OnClick;
	}

	public void OnClick(GUIEventTarget target, string eventType)
	{
		if (eventType == this.waitingClickType)
		{
			DrillLog.Log("TutorialBase.OnClick " + eventType);
			this.clicked = true;
		}
	}

	public virtual bool Allow(string id)
	{
		return true;
	}

	public void CompleteStep(bool startNext = true)
	{
		// The next step is counted from the saved step, not from the currentStep field. With 5
		// steps, a saved 3 becomes 4, and a saved 4 becomes -1, which marks the tutorial complete.
		this.currentStep = this.player.GetTutorialStep();
		if (this.currentStep < this.stepMethods.Length - 1)
		{
			this.currentStep++;
		}
		else
		{
			DrillLog.Log("Tutorial completed");
			this.currentStep = -1;
			this.Running = false;
		}
		SetTutorialStepCommand setTutorialStepCommand = new SetTutorialStepCommand(this.player.Tutorial);
		setTutorialStepCommand.Step = this.currentStep;
		this.player.Manager.ExecuteCommand(setTutorialStepCommand);
		this.player.ForceUpdate();
		// No new step starts after completion (-1), and none starts when the result is 0.
		if (startNext && this.currentStep > 0)
		{
			this.StartStep(this.currentStep);
		}
	}

	protected void StartStep(int step)
	{
		TutorialStep tutorialStep = this.stepMethods[step];
		DrillLog.Log(string.Concat(new object[]
		{
			"TutorialLogic.StartStep ",
			step,
			" ",
			tutorialStep.Method.Name
		}));
		this.currentStep = step;
		this.Running = true;
		// Each step is a delegate that returns the enumerator run as a coroutine.
		base.StartCoroutine(tutorialStep());
	}

	protected void SetAnalyticsStep(string analyticsStep)
	{
		SetTutorialStepCommand setTutorialStepCommand = new SetTutorialStepCommand(this.player.Tutorial);
		setTutorialStepCommand.AnalyticsStep = analyticsStep;
		this.player.Manager.ExecuteCommand(setTutorialStepCommand);
	}

	protected CharacterModel SpawnCharacter(CharacterType type, GridPosition position, bool attacker, bool disableDamage, int delayMillis = 0, CharacterState initialState = CharacterState.Idle)
	{
		return this.SpawnCharacter(type, position.x, position.y, attacker, disableDamage, delayMillis, initialState);
	}

	protected CharacterModel SpawnCharacter(CharacterType type, float x, float y, bool attacker, bool disableDamage, int delayMillis = 0, CharacterState initialState = CharacterState.Idle)
	{
		SpawnCharacterCommand spawnCharacterCommand = new SpawnCharacterCommand(this.town);
		spawnCharacterCommand.CharacterType = type;
		spawnCharacterCommand.Level = 1;
		// Adding 0.5 puts the character in the middle of the cell: cell (3, 4) becomes (3.5, 4.5).
		spawnCharacterCommand.GridPosition = new GridPosition(x + 0.5f, y + 0.5f);
		spawnCharacterCommand.Attacker = attacker;
		spawnCharacterCommand.DisableDamage = disableDamage;
		this.town.Manager.ExecuteCommand(spawnCharacterCommand);
		// The newly spawned character is taken to be the last entry in the town's character list.
		CharacterModel characterModel = this.player.Town.Characters[this.player.Town.Characters.Count - 1];
		characterModel.CharacterController.SetState(initialState);
		return characterModel;
	}

	protected BuildingModel GetBuilding(BuildingType type)
	{
		for (int i = 0; i < this.town.Buildings.Count; i++)
		{
			BuildingModel buildingModel = this.town.Buildings[i];
			if (buildingModel.Type == type)
			{
				return buildingModel;
			}
		}
		Debug.LogError("Could not find building " + type);
		return null;
	}

	protected void SetTownControls(bool enable)
	{
		this.townView.selectEnabled = enable;
		this.cameraController.scrollEnabled = enable;
	}

	protected void SetArrowParentCamera(GameObject objectWithArrow, GameObject ui)
	{
		TutorialArrowParent componentInChildren = objectWithArrow.GetComponentInChildren<TutorialArrowParent>();
		if (componentInChildren != null && ui != null)
		{
			componentInChildren.Camera = ui.GetComponentInChildren<Camera>();
		}
	}

	/// <summary>
	/// Checks once per frame for the first attacker still alive. Every gunslinger without a target
	/// is sent after that attacker, and the loop ends when no living attacker is left.
	/// </summary>
	protected IEnumerator WaitAllAttackersDead()
	{
		bool allDead = false;
		while (!allDead)
		{
			allDead = true;
			CharacterModel newTarget = null;
			int i = 0;
			while (i < this.town.Characters.Count)
			{
				CharacterModel character = this.town.Characters[i];
				if (character.Attacker && character.HitPoints > 0)
				{
					newTarget = character;
					allDead = false;
					break;
				}
				i++;
			}
			BaseModel.ModelList<CharacterModel> characters = this.player.Town.Characters;
			if (!allDead)
			{
				int j = 0;
				while (j < ((characters != null) ? characters.Count : 0))
				{
					if (characters[j].Type == CharacterType.Gunslinger)
					{
						if (characters[j].CharacterController.AttackTarget == null)
						{
							characters[j].CharacterController.SetAttackTarget(newTarget, true, 0L, 0L);
						}
					}
					j++;
				}
			}
			yield return 0;
		}
		yield break;
	}

	protected IEnumerator WaitChange(BaseModel.ModelObject model, string eventType, int timeout = 0, bool hideArrow = true)
	{
		this.startTime = Time.time;
		bool changeNotified = false;
		BaseModel.ModelChangeEventHandler onChange = null;
		// The handler unsubscribes itself on the first matching event, so it fires only once.
		onChange = delegate(BaseModel.ModelObject m, string changed, object args)
		{
			if (changed == eventType)
			{
				model.Changed -= onChange;
				changeNotified = true;
			}
		};
		model.Changed += onChange;
		bool timedOut = false;
		while (!changeNotified && !timedOut)
		{
			// A timeout of 0 means wait forever. Elapsed time is truncated to whole seconds, so a
			// timeout of 3 ends the wait at 4 seconds.
			if (timeout != 0 && (int)(Time.time - this.startTime) > timeout)
			{
				timedOut = true;
			}
			if (this.ArrowActive)
			{
				bool enableArrow = this.UIOverlays <= 0 && !this.ForceHideArrow;
				this.dialog.arrow.gameObject.SetActive(enableArrow);
			}
			yield return 0;
		}
		if (hideArrow)
		{
			this.dialog.arrow.Hide();
			this.ArrowActive = false;
		}
		yield break;
	}

	protected IEnumerator WaitClick(string type, bool hideArrow)
	{
		this.waitingClickType = type;
		// The overlay count and the clicked flag are reset so that an earlier click or overlay
		// does not end this wait.
		this.UIOverlays = 0;
		this.clicked = false;
		while (!this.clicked)
		{
			if (this.ArrowActive)
			{
				bool enableArrow = this.UIOverlays <= 0 && !this.ForceHideArrow;
				this.dialog.arrow.gameObject.SetActive(enableArrow);
			}
			yield return 0;
		}
		if (hideArrow)
		{
			this.dialog.arrow.Hide();
			this.ArrowActive = false;
		}
		// One more frame passes before the caller continues.
		yield return 0;
		yield break;
	}

	protected void ShowArrow(BuildingModel building)
	{
		this.ShowArrow("building-arrow-" + building.ModelId, false);
	}

	protected void ShowArrow(string parentId, bool rotated = false)
	{
		// Only objects tagged TutorialArrowParent are searched, and the first one whose Id matches
		// is used.
		GameObject[] array = GameObject.FindGameObjectsWithTag("TutorialArrowParent");
		for (int i = 0; i < array.Length; i++)
		{
			TutorialArrowParent component = array[i].GetComponent<TutorialArrowParent>();
			if (component.Id == parentId)
			{
				this.ArrowActive = true;
				// When rotated is set, the arrow turns 90 degrees about z.
				this.dialog.arrow.transform.localEulerAngles = ((!rotated) ? Vector3.zero : new Vector3(0f, 0f, 90f));
				this.dialog.arrow.Show(component);
				return;
			}
		}
		Debug.LogError("Could not find TutorialArrowParent Id " + parentId);
	}

	public void HideArrow()
	{
		if (this.dialog == null || this.dialog.arrow == null)
		{
			Debug.LogError("Trying to hide non existing tutorial arrow");
		}
		else
		{
			this.dialog.arrow.Hide();
		}
	}

	protected void Pan(BuildingModel target, Vector3 offset, float distance, float time)
	{
		Vector3 worldPosition = this.townView.GetWorldPosition(target.CenterPosition);
		this.Pan(worldPosition + offset, distance, time);
	}

	protected void Pan(BuildingModel target, float distance, float time)
	{
		Vector3 worldPosition = this.townView.GetWorldPosition(target.CenterPosition);
		this.Pan(worldPosition, distance, time);
	}

	protected void Pan(Vector3 worldPosition, float distance, float time)
	{
		// A negative distance keeps the camera's current distance.
		if (distance < 0f)
		{
			distance = this.cameraController.distance;
		}
		this.cameraController.StartPan(worldPosition, distance, time);
	}
}
