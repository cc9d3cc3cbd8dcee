/*
 * Shows tutorial character models, sliding them on and off screen. Models load on first use from
 * the asset bundle under "TutorialCharacters/", and each is cached in a ten-slot array by the
 * fixed index GetCharacterIndexByName gives its name. ActivateCharacter hides the previous model,
 * loads the new one if needed, makes it current, tweens it to its visible position and plays an
 * animation. BeginDisableCharacter tweens the current model back to its hidden position and
 * deactivates it.
 */
using System;
using System.Collections;
using UnityEngine;

public class Tutorial3dController : MonoBehaviour
{
	private Animator characterAnimator;

	private Vector3 hiddenPosition;

	private Vector3 visiblePosition;

	private GameObject[] characterModelArray;

	private GameObject currentCharacter;

	private TutorialCharacterData currentCharacterData;

	/// <summary>
	/// Tween length in seconds, used both for sliding in and for sliding out.
	/// </summary>
	private float entryDuration = 0.25f;

	public Tutorial3dController()
		: base()
	{
	}

	private void Start()
	{
		this.currentCharacter = null;
		// There are ten slots, matching the indexes 0 to 9 that GetCharacterIndexByName returns.
		this.characterModelArray = new GameObject[10];
	}

	public void ChangeAnimation(string animation)
	{
		// The animator is the one that SetCurrentCharacter took from the current model's first
		// child.
		this.characterAnimator.Play(animation);
	}

	private IEnumerator DisableCharacter()
	{
		if (this.currentCharacter != null)
		{
			// The reference is copied before the wait, so the model that gets deactivated is the
			// one that slid out, even if the current character changes in the meantime.
			GameObject character = this.currentCharacter;
			TweenPosition.Begin(character.gameObject, this.entryDuration, this.currentCharacterData.HiddenPosition);
			yield return new WaitForSeconds(this.entryDuration);
			character.SetActive(false);
		}
		yield break;
	}

	public void BeginDisableCharacter()
	{
		base.StartCoroutine(this.DisableCharacter());
	}

	private IEnumerator MoveCharacterToScreen()
	{
		TweenPosition.Begin(this.currentCharacter.gameObject, this.entryDuration, this.currentCharacterData.VisiblePosition);
		yield return new WaitForSeconds(this.entryDuration);
		yield break;
	}

	public void ActivateCharacter(string model, string animation)
	{
		// The parent anchor's z is set back to 0 before each activation.
		this.ResetCharacterAnchorZ();
		if (this.currentCharacter != null && this.currentCharacter.name != model)
		{
			this.currentCharacter.SetActive(false);
		}
		// A model that is already cached is reused instead of being loaded a second time.
		if (this.characterModelArray[this.GetCharacterIndexByName(model)] == null)
		{
			this.LoadCharacter(model);
		}
		// The index is looked up again because LoadCharacter has just filled the slot.
		this.SetCurrentCharacter(this.characterModelArray[this.GetCharacterIndexByName(model)]);
		if (this.currentCharacter != null)
		{
			this.currentCharacter.SetActive(true);
			base.StartCoroutine(this.MoveCharacterToScreen());
			this.characterAnimator.Play(animation);
		}
	}

	/// <summary>
	/// Maps each known model name to a fixed slot. An unknown name logs an error and returns -1.
	/// </summary>
	private int GetCharacterIndexByName(string name)
	{
		if (name == "gunslinger_left")
		{
			return 0;
		}
		if (name == "gunslinger_right")
		{
			return 1;
		}
		if (name == "sheriff_right")
		{
			return 2;
		}
		if (name == "outlaw_menacing_right")
		{
			return 3;
		}
		if (name == "girl_angry_left")
		{
			return 4;
		}
		if (name == "girl_happy_left")
		{
			return 5;
		}
		if (name == "prospector_left")
		{
			return 6;
		}
		if (name == "outlaw_defeated_right")
		{
			return 7;
		}
		if (name == "driller_right")
		{
			return 8;
		}
		if (name == "townsfolk_left")
		{
			return 9;
		}
		Debug.LogError("Invalid character name! " + name);
		return -1;
	}

	public void LoadCharacter(string model)
	{
		GameObject gameObject = null;
		PrefabResource prefabResource = AssetBundleLoader.LoadResource("TutorialCharacters/" + model) as PrefabResource;
		if (prefabResource != null && prefabResource.prefab != null)
		{
			gameObject = UnityEngine.Object.Instantiate<GameObject>(prefabResource.prefab);
		}
		if (gameObject == null)
		{
			Debug.LogError("Character model: " + model + " not found!");
		}
		else
		{
			// The prefab's scale and rotation are saved before reparenting and then applied again
			// as local values. The model starts at its HiddenPosition so that it can slide in.
			Vector3 localScale = gameObject.transform.localScale;
			Quaternion rotation = gameObject.transform.rotation;
			gameObject.transform.SetParent(base.transform);
			gameObject.transform.localPosition = gameObject.GetComponent<TutorialCharacterData>().HiddenPosition;
			gameObject.transform.localRotation = rotation;
			gameObject.transform.localScale = localScale;
			this.characterModelArray[this.GetCharacterIndexByName(model)] = gameObject;
		}
	}

	public Vector3 GetSpeechBubblePosition(ScreenOrientation orientation)
	{
		if (this.currentCharacter != null)
		{
			TutorialCharacterData component = this.currentCharacter.GetComponent<TutorialCharacterData>();
			// The landscape position is returned whatever the orientation passed in.
			return component.SpeechbubblePositionLandscape;
		}
		return Vector3.zero;
	}

	private void SetCurrentCharacter(GameObject newCharacter)
	{
		if (newCharacter != null)
		{
			this.currentCharacter = newCharacter;
			// The Animator is expected on the model's first child, not on its root.
			this.characterAnimator = this.currentCharacter.transform.GetChild(0).GetComponent<Animator>();
			this.currentCharacterData = this.currentCharacter.GetComponent<TutorialCharacterData>();
		}
		else
		{
			Debug.LogError("Cannot set currentCharacter to null!");
		}
	}

	private void ResetCharacterAnchorZ()
	{
		// Only the z coordinate of the parent's local position changes; x and y are kept.
		Vector3 localPosition = base.transform.parent.transform.localPosition;
		localPosition.z = 0f;
		base.transform.parent.transform.localPosition = localPosition;
	}
}
