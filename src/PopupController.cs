/*
 * Popup base that bounces its panel on every open or close. The panel scales up by 0.05 over 0.1
 * seconds, then back over 0.1 seconds, for example 1 to 1.05 to 1. The scaleReady flag blocks a
 * new bounce while one runs. It is cleared when the effect starts and set again only when the
 * scale-down tween finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class PopupController : GUIController {
	public UIPanel panel;

	/// <summary>
	/// The scale the bounce returns to. It is fixed at one, not read from the panel.
	/// </summary>
	private Vector3 originalPanelScale = Vector3.one;
	private bool scaleReady = true;

	public override void Open(bool playDefaultSound = true, GUIController parent = null, bool fade = true) {
		base.Open(playDefaultSound, parent, fade);

		if (!scaleReady) { return; }

		StartCoroutine(ScalePanelEffect());
	}

	public override void Close(bool playDefaultSound = true, GUIEventHandler closeHandler = null, bool fade = true) {
		base.Close(playDefaultSound, closeHandler, fade);

		if (!scaleReady) { return; }

		StartCoroutine(ScalePanelEffect());
	}

	protected void ScalePanelUp() {
		if (panel == null) { return; }

		TweenScale t = TweenScale.Begin(panel.gameObject, 0.1f,
			new Vector3(originalPanelScale.x + 0.05f, originalPanelScale.y + 0.05f, originalPanelScale.z + 0.05f));
		t.method = UITweener.Method.EaseIn;
		t.style = UITweener.Style.Once;
		EventDelegate.Add(t.onFinished, ScalePanelDown);
	}

	protected void ScalePanelDown() {
		TweenScale t = TweenScale.Begin(panel.gameObject, 0.1f, originalPanelScale);
		t.method = UITweener.Method.EaseIn;
		t.style = UITweener.Style.Once;
		EventDelegate.Add(t.onFinished, ScalePanelDownReady);
	}

	protected void ScalePanelDownReady() {
		scaleReady = true;
	}

	protected IEnumerator ScalePanelEffect() {
		scaleReady = false;
		
		ScalePanelUp();

		while(!scaleReady)
			yield return null;
	}
}
