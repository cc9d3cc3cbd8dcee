using UnityEngine;
using WestModel;

/// <summary>
/// Ballistic shot (dynamite, cannon ball) of one character: launched at its attack target, it
/// lands flyDuration seconds later, when the weapon's damage hits.
/// </summary>
public class ProjectileView : MonoBehaviour
{
	public float flyDuration = 0.5f;
	public float arcHeight = 20f;

	private CharacterView character;
	private CharacterVisualizationData visualizationData;
	private Vector3 from;
	private Vector3 to;
	private float time;

	public void SetCharacter(CharacterView character, CharacterVisualizationData visualizationData)
	{
		this.character = character;
		this.visualizationData = visualizationData;
		gameObject.SetActive(false);
	}

	public void Launch()
	{
		TownObjectModel target = character.model.CharacterController.AttackTarget;
		if (target == null)
		{
			return;
		}
		from = character.transform.position;
		to = character.town.GetWorldPosition(target.GridPosition);
		time = 0f;
		transform.position = from;
		gameObject.SetActive(true);
	}

	private void Update()
	{
		time += Time.deltaTime;
		float f = Mathf.Min(time / flyDuration, 1f);
		transform.position = Vector3.Lerp(from, to, f) + Vector3.up * arcHeight * 4f * f * (1f - f);
		if (f >= 1f)
		{
			gameObject.SetActive(false);
		}
	}
}
