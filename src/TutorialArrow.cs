/*
 * A screen-space arrow that follows a TutorialArrowParent and switches a tutorial camera on while
 * it is shown.
 */
using UnityEngine;

public class TutorialArrow : MonoBehaviour
{
	public TutorialArrowParent parent;

	public Camera tutorialCamera;

	public TutorialArrow()
		: base()
	{
	}

	protected void Start()
	{
		// The arrow starts hidden, and Show is what activates it.
		base.gameObject.SetActive(false);
	}

	protected void LateUpdate()
	{
		if (this.parent != null)
		{
			// This runs in LateUpdate, after Update has moved objects, so the arrow follows the
			// parent's position for the current frame.
			base.transform.localPosition = this.parent.GetScreenPosition();
		}
	}

	public void Show(TutorialArrowParent parent)
	{
		this.EnableTutorialCamera(true);
		this.parent = parent;
		base.gameObject.SetActive(true);
	}

	public void Hide()
	{
		this.EnableTutorialCamera(false);
		base.gameObject.SetActive(false);
		this.parent = null;
	}

	protected void EnableTutorialCamera(bool enabled)
	{
		if (this.tutorialCamera != null)
		{
			this.tutorialCamera.enabled = enabled;
		}
	}
}
