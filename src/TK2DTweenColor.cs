/*
 * Tweens a tk2d animated sprite's color from one value to another by the tween factor.
 */
using UnityEngine;

public class TK2DTweenColor : UITweener
{
	tk2dAnimatedSprite mSprite;

	public Color from = Color.white;
	public Color to = Color.white;

	/// <summary>
	/// The setter writes only after the getter has cached the sprite; Begin reads value first,
	/// which caches it.
	/// </summary>
	public Color value { get { if (mSprite == null) mSprite = GetComponent<tk2dAnimatedSprite>(); return mSprite.color; } set { if (mSprite != null) mSprite.color = value; } }

	/// <summary>
	/// Tween function.
	/// </summary>

	override protected void OnUpdate (float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }

	/// <summary>
	/// Start the tweening operation.
	/// </summary>

	static public TK2DTweenColor Begin (GameObject go, float duration, Color color)
	{
		TK2DTweenColor comp = UITweener.Begin<TK2DTweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;

		// A zero or negative duration jumps straight to the end color and disables the tween.
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
