using System.Collections;
using UnityEngine;
using WestModel;

/// <summary>
/// Tree, rock or bush in town. Once its removal finishes in the model it plays the completed
/// effect and leaves the town.
/// </summary>
public class VegetationView : ViewObject<VegetationModel>
{
	public float selectBounceScale = 1.1f;
	public float selectBounceTime = 0.1f;

	protected VegetationVisualizationData visualizationData;

	public void SetVisualizationData(VegetationVisualizationData visualizationData)
	{
		this.visualizationData = visualizationData;
	}

	public override void Create(TownView town)
	{
		needsHealthBar = false;
		base.Create(town);
		gameObject.name = model.Type + " " + model.GridPosition.x + "," + model.GridPosition.y;
		if (visualizationData != null && visualizationData.prefab != null)
		{
			visualObject = Helpers.InstantiateToParent(visualizationData.prefab, gameObject);
		}
	}

	private void Update()
	{
		if (model == null || !model.Removed)
		{
			return;
		}
		if (visualizationData != null && visualizationData.completedPrefab != null)
		{
			GameObject effect = Helpers.InstantiateToParent(visualizationData.completedPrefab, transform.parent.gameObject);
			effect.transform.position = transform.position;
		}
		town.vegetations.Remove(this);
		Destroy(gameObject);
		enabled = false;
	}

	/// <summary>
	/// Selection feedback: the particle effect and a short bounce of the visual.
	/// </summary>
	public IEnumerator DoSelectedAnimation()
	{
		if (visualizationData != null && visualizationData.SelectParticleEffect != null)
		{
			Helpers.InstantiateToParent(visualizationData.SelectParticleEffect, gameObject);
		}
		if (visualObject == null)
		{
			yield break;
		}
		Transform target = visualObject.transform;
		Vector3 scale = target.localScale;
		for (float t = 0f; t < selectBounceTime * 2f; t += Time.deltaTime)
		{
			float f = t < selectBounceTime ? t / selectBounceTime : 2f - t / selectBounceTime;
			target.localScale = scale * Mathf.Lerp(1f, selectBounceScale, f);
			yield return null;
		}
		target.localScale = scale;
	}
}
