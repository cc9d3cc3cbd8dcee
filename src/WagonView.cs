using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves along queued legs: each Go drives one leg, speeding up at its start and braking before a
/// stop. A leg ending at a stop calls WaypointReached; finishing the last leg destroys the wagon.
/// </summary>
public class WagonView : MonoBehaviour
{
	public Transform Wagon;
	public GameObject collectPosition;
	public float speed = 20f;
	public float accelerationTime = 1f;
	public bool animate = true;

	protected Animator animator;
	protected float velocity;
	protected float fracJourney;
	protected bool isLastWayPoint;

	private struct Leg
	{
		public Vector3 from;
		public Vector3 to;
		public Vector3 worldTo;
	}

	private Queue<Leg> legs = new Queue<Leg>();
	private Leg current;
	private bool moving;
	private bool arrived;

	public virtual void Awake()
	{
		animator = (Wagon != null ? Wagon.gameObject : gameObject).GetComponentInChildren<Animator>();
	}

	public void SetTarget(Vector3 localFrom, Vector3 localTo, Vector3 worldTo)
	{
		Leg leg = new Leg();
		leg.from = localFrom;
		leg.to = localTo;
		leg.worldTo = worldTo;
		legs.Enqueue(leg);
	}

	public bool HasArrived()
	{
		return arrived;
	}

	public virtual void Go()
	{
		if (moving || legs.Count == 0)
		{
			return;
		}
		current = legs.Dequeue();
		isLastWayPoint = legs.Count == 0;
		fracJourney = 0f;
		velocity = 0f;
		moving = true;
		arrived = false;
		transform.localPosition = current.from;
		transform.LookAt(current.worldTo);
		StartParticles();
	}

	public virtual void Collect()
	{
	}

	public virtual bool CanBeCollected()
	{
		return false;
	}

	protected virtual void Update()
	{
		if (!moving || !AllowMove())
		{
			return;
		}
		float length = Vector3.Distance(current.from, current.to);
		velocity = Mathf.Min(velocity + Time.deltaTime / accelerationTime, 1f);
		// Before a stop the wagon brakes over the last quarter, keeping a crawl so it arrives.
		if (!isLastWayPoint)
		{
			velocity = Mathf.Min(velocity, Mathf.Max((1f - fracJourney) * 4f, 0.1f));
		}
		fracJourney = length > 0f ? Mathf.Min(fracJourney + velocity * speed * Time.deltaTime / length, 1f) : 1f;
		transform.localPosition = Vector3.Lerp(current.from, current.to, fracJourney);
		if (fracJourney < 1f)
		{
			return;
		}
		moving = false;
		velocity = 0f;
		StopParticles();
		if (isLastWayPoint)
		{
			WagonDestroyed();
			Destroy(gameObject);
		}
		else
		{
			arrived = true;
			WaypointReached();
		}
	}

	protected virtual void StartParticles()
	{
	}

	protected virtual void StopParticles()
	{
	}

	protected virtual void WaypointReached()
	{
	}

	protected virtual void WagonDestroyed()
	{
	}

	protected virtual bool AllowMove()
	{
		return true;
	}
}
