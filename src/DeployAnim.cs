using System;
using UnityEngine;
using WestModel;

/// <summary>
/// A troop card flying from the deploy buttons to where it lands; on landing it hands the card and
/// cell to its completion handler, which deploys the troop.
/// </summary>
public class DeployAnim : MonoBehaviour
{
	public float duration = 0.5f;

	private Vector3 from;
	private Vector3 to;
	private TroopCard card;
	private GridPosition gridPosition;
	private Action<bool, TroopCard, GridPosition> onComplete;
	private float time;
	private bool running;

	public void StartAnimation(Vector3 from, Vector3 to, TroopCard card, float delay, GridPosition gridPosition, Action<bool, TroopCard, GridPosition> onComplete)
	{
		this.from = from;
		this.to = to;
		this.card = card;
		this.gridPosition = gridPosition;
		this.onComplete = onComplete;
		// A negative time holds the card at the start until its delay has passed.
		time = -delay;
		running = true;
		transform.localPosition = from;
	}

	private void Update()
	{
		if (!running)
		{
			return;
		}
		time += Time.deltaTime;
		transform.localPosition = Vector3.Lerp(from, to, Mathf.Clamp01(time / duration));
		if (time < duration)
		{
			return;
		}
		running = false;
		if (onComplete != null)
		{
			onComplete(true, card, gridPosition);
		}
		Destroy(gameObject);
	}
}
