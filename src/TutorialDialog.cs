using System.Collections;
using UnityEngine;

/// <summary>
/// The tutorial's talking characters: a 3D character slides in, its speech bubble shows a localized
/// line, and the step goes on when the player taps. Say and Hide are coroutines for the tutorial
/// steps to yield on.
/// </summary>
public class TutorialDialog : MonoBehaviour
{
	public Tutorial3dController characterController;
	public GameObject leftBubble;
	public GameObject rightBubble;
	public UILabel leftText;
	public UILabel rightText;
	public GUIEventTarget clickableContinue;
	public TutorialArrow arrow;
	public UIPanel panel;
	public int overUIDepth = 100;
	public float bubbleTime = 0.25f;

	private int normalDepth;
	private Vector2 rightBubbleOffset;
	private bool clicked;

	/// <summary>
	/// True while a character or bubble is moving in or out.
	/// </summary>
	public bool Animating { get; private set; }

	private void Awake()
	{
		if (panel != null)
		{
			normalDepth = panel.depth;
		}
		if (clickableContinue != null)
		{
			clickableContinue.SetEventHandler(OnClickContinue);
		}
	}

	private void OnClickContinue(GUIEventTarget target, string eventType)
	{
		clicked = true;
	}

	/// <summary>
	/// Moves the right bubble away from whatever it would cover; zero puts it back.
	/// </summary>
	public void OffsetRightBubble(Vector2 offset)
	{
		rightBubbleOffset = offset;
	}

	public IEnumerator SayRight(string character, string animation, string locKey, bool overUI, Vector3 offset)
	{
		Vector3 bubbleOffset = offset + new Vector3(rightBubbleOffset.x, rightBubbleOffset.y, 0f);
		return Say(rightBubble, rightText, leftBubble, character, animation, locKey, overUI, bubbleOffset);
	}

	public IEnumerator SayLeft(string character, string animation, string locKey, bool overUI, Vector3 offset)
	{
		return Say(leftBubble, leftText, rightBubble, character, animation, locKey, overUI, offset);
	}

	private IEnumerator Say(GameObject bubble, UILabel text, GameObject otherBubble, string character, string animation, string locKey, bool overUI, Vector3 offset)
	{
		Animating = true;
		if (panel != null)
		{
			panel.depth = overUI ? overUIDepth : normalDepth;
		}
		if (characterController != null)
		{
			characterController.ActivateCharacter(character, animation);
		}
		otherBubble.SetActive(false);
		text.text = LocalizationManager.GetText(locKey);
		Vector3 position = characterController != null ? characterController.GetSpeechBubblePosition(Screen.orientation) : Vector3.zero;
		bubble.transform.localPosition = position + offset;
		bubble.SetActive(true);
		yield return new WaitForSeconds(bubbleTime);
		Animating = false;
		clicked = false;
		while (!clicked)
		{
			yield return null;
		}
	}

	public IEnumerator Hide()
	{
		Animating = true;
		leftBubble.SetActive(false);
		rightBubble.SetActive(false);
		if (characterController != null)
		{
			characterController.BeginDisableCharacter();
		}
		yield return new WaitForSeconds(bubbleTime);
		Animating = false;
	}
}
