/*
 * Moves the rider from its start to the target along a straight line at speed units a second,
 * waits waitTime seconds, then retraces the line back to the start. SetTarget places and turns it,
 * Go starts it, and callers poll HasArrived and IsDone; Cancel marks it done where it stands.
 */
using UnityEngine;

/// <summary>
/// Pony express rider on the map: rides to a tile, waits a moment there and rides back.
/// </summary>
public class PonyView : MonoBehaviour
{
	public float speed = 60f;
	public float waitTime = 0.5f;

	private Vector3 from;
	private Vector3 to;
	private float travelled;
	private float waited;
	private bool started;
	private bool arrived;
	private bool done;

	public void SetTarget(Vector3 from, Vector3 localTo, Vector3 worldTo)
	{
		this.from = from;
		this.to = localTo;
		transform.localPosition = from;
		transform.LookAt(worldTo);
	}

	public void Go()
	{
		started = true;
	}

	public bool HasArrived()
	{
		return arrived;
	}

	public bool IsDone()
	{
		return done;
	}

	public void Cancel()
	{
		started = false;
		done = true;
	}

	private void Update()
	{
		if (!started || done)
		{
			return;
		}
		// With zero length each leg jumps straight to its end in one frame.
		float length = Vector3.Distance(from, to);
		if (!arrived)
		{
			travelled = Mathf.Min(travelled + speed * Time.deltaTime, length);
			transform.localPosition = Vector3.Lerp(from, to, length > 0f ? travelled / length : 1f);
			arrived = travelled >= length;
			return;
		}
		if (waited < waitTime)
		{
			waited += Time.deltaTime;
			return;
		}
		travelled = Mathf.Max(travelled - speed * Time.deltaTime, 0f);
		transform.localPosition = Vector3.Lerp(from, to, length > 0f ? travelled / length : 0f);
		done = travelled <= 0f;
	}
}
