using System.Collections.Generic;
using UnityEngine;
using WestModel;

/// <summary>
/// View of one town object: its live visual, the rubble shown once destroyed and a HUD health bar.
/// </summary>
public class ViewObject<T> : BaseViewObject where T : TownObjectModel
{
	public T model;
	public TownView town;
	public GameObject visualObject;
	public float healthBarOffset = 20f;

	protected GameObject destroyedVisual;
	protected HealthBar hudHealth;
	protected bool alreadyDestroying;
	protected bool needsHealthBar = true;

	// At most this many sounds of one sound type play at once, so a volley doesn't stack up.
	public const int MaxSoundsPerType = 3;

	private static Dictionary<int, List<AudioSource>> playingEffects = new Dictionary<int, List<AudioSource>>();

	public override TownObjectModel baseModel { get { return model; } }

	public void SetModel(T model)
	{
		this.model = model;
	}

	/// <summary>
	/// Subclasses that need no health bar clear needsHealthBar before calling this.
	/// </summary>
	public virtual void Create(TownView town)
	{
		this.town = town;
		if (needsHealthBar)
		{
			hudHealth = town.hud.CreateHealthBar();
			hudHealth.Show(false);
		}
	}

	protected virtual void OnDestroy()
	{
		// The health bar lives in the HUD, not under this object.
		if (hudHealth != null)
		{
			Destroy(hudHealth.gameObject);
		}
	}

	/// <summary>
	/// Removes the live visual; a rubble visual stays in place but hidden until it is shown again.
	/// </summary>
	protected virtual void ClearAliveGameObjects()
	{
		if (visualObject != null && visualObject != destroyedVisual)
		{
			Destroy(visualObject);
		}
		if (destroyedVisual != null)
		{
			destroyedVisual.SetActive(false);
		}
		visualObject = null;
	}

	protected void CreateDestroyedVisualisation(GameObject prefab)
	{
		if (prefab == null)
		{
			return;
		}
		if (destroyedVisual != null)
		{
			Destroy(destroyedVisual);
		}
		destroyedVisual = Helpers.InstantiateToParent(prefab, gameObject);
		destroyedVisual.SetActive(false);
	}

	protected void UpdateHealth(int hitPoints, int maxHitPoints, Color color, bool targeted)
	{
		if (hudHealth == null)
		{
			return;
		}
		float zoom = town.cameraController.GetWorldZoom();
		hudHealth.UpdateHealth(GetScreenPosition(healthBarOffset), new Vector3(zoom, zoom, 1f), hitPoints, maxHitPoints, color, targeted);
	}

	protected void PlayEffect(AudioClip[] sounds, int soundType)
	{
		if (sounds == null || sounds.Length == 0 || AudioManager.instance == null)
		{
			return;
		}
		List<AudioSource> playing;
		if (!playingEffects.TryGetValue(soundType, out playing))
		{
			playing = new List<AudioSource>();
			playingEffects[soundType] = playing;
		}
		playing.RemoveAll(source => source == null || !source.isPlaying);
		if (playing.Count < MaxSoundsPerType)
		{
			AudioSource source = AudioManager.PlayEffect(Helpers.GetRandom(sounds));
			if (source != null)
			{
				playing.Add(source);
			}
		}
	}

	/// <summary>
	/// HUD position of a point yOffset world units above this object.
	/// </summary>
	protected Vector3 GetScreenPosition(float yOffset)
	{
		Vector3 position = transform.position;
		position.y += yOffset;
		return town.cameraController.GetScreenPosition(position);
	}
}
