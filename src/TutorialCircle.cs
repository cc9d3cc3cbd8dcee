/*
 * Makes a tutorial circle sprite flash by fading its alpha from 1 to 0 over flashDuration seconds,
 * then jumping back to 1.
 */
using UnityEngine;

public class TutorialCircle : MonoBehaviour
{
	protected UISprite sprite;

	protected float t;

	public float flashDuration = 1f;

	public TutorialCircle()
		: base()
	{
	}

	private void Start()
	{
		this.sprite = base.GetComponent<UISprite>();
		this.t = 1f;
	}

	private void Update()
	{
		Color color = this.sprite.color;
		color.a = this.t;
		this.sprite.color = color;
		// With a flashDuration of 1, the alpha falls by one per second, and the cycle repeats.
		this.t -= Time.deltaTime / this.flashDuration;
		if (this.t < 0f)
		{
			this.t = 1f;
		}
	}
}
