/*
 * Newspaper overlay that starts closed with its camera off. Opening plays the enter animation and
 * turns the camera on. Closing waits for the exit animation's length before closing. Callers can
 * yield on WaitForClick until the background is clicked.
 */
using UnityEngine;
using System.Collections;

public class Newspaper : GUIController {
	public Animator Animator;
	public UILabel Headline;
	public Camera Camera;
	public GUIEventTarget clickableBackground;

	private bool clicked;
	
	protected override void Start() {
		base.Start();
		Close(false);
		SetEventHandler(clickableBackground, OnClickBackground);
		Camera.enabled = false;
	}

	protected override void OnOpen() {
		base.gameObject.SetActive(true);
		Animator.Play("ui_newspaper_enter");
		Camera.enabled = true;
	}

	public void CloseWithAnimation() {
		StartCoroutine(Exit());
	}

	protected IEnumerator Exit() {
		// Waits one frame before starting the exit animation.
		yield return 0;
		DrillLog.Log("play ui_newspaper_exit");
		Animator.Play("ui_newspaper_exit");
		var info = Animator.GetCurrentAnimatorStateInfo(0);
		yield return new WaitForSeconds(info.length);
		Close(false);
	}

	protected void OnClickBackground(GUIEventTarget target, string eventType) {
		clicked = true;
	}

	public IEnumerator WaitForClick() {
		while(!clicked) {
			yield return 0;
		}
	}
}
