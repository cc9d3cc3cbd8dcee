/*
 * The calls run in a set order. SetTarget places the flag at its start and stores the burn time in
 * seconds. Go starts the flight. Update moves the flag along an arc and then counts the burn down.
 * Resume lifts a deploy delay. At burnout the listener is called and the flag's object is
 * destroyed.
 */
using System;
using UnityEngine;
using WestModel;

/// <summary>
/// Rally flag: flies from the spawn point to its target, then burns for the rally time left and
/// reports its burnout. With a deploy delay the burn waits until Resume.
/// </summary>
public class AttackArrow : MonoBehaviour
{
	public float flightTime = 0.5f;
	public float flightHeight = 30f;
	public GameObject rangeIndicatorPrefab;
	public GameObject durationIndicatorPrefab;
	public GameObject goldRushDurationIndicatorPrefab;

	public Action<AttackArrow> BurnoutListener;

	private Vector3 localStart;
	private Vector3 localTarget;
	private GridPosition gridCenter;
	private float burnLeft;
	private bool hasDeployDelay;
	private bool goldRush;
	/// <summary>
	/// -1 means the flight has not begun. Until Go sets it to 0, Update does nothing.
	/// </summary>
	private float flightElapsed = -1f;
	private bool burning;

	/// <summary>
	/// burnTime is in model time (milliseconds).
	/// </summary>
	public void SetTarget(Vector3 localStart, Vector3 localTarget, Vector3 worldTarget, Vector2 screenPosition, GridPosition gridCenter, float burnTime, bool hasDeployDelay, bool goldRush)
	{
		this.localStart = localStart;
		this.localTarget = localTarget;
		this.gridCenter = gridCenter;
		// Converts milliseconds to seconds. For example, 2500 becomes 2.5, counted down with
		// Time.deltaTime.
		this.burnLeft = burnTime * 0.001f;
		this.hasDeployDelay = hasDeployDelay;
		this.goldRush = goldRush;
		transform.localPosition = localStart;
	}

	public void Go()
	{
		flightElapsed = 0f;
	}

	public void Resume()
	{
		hasDeployDelay = false;
	}

	public void SpawnRangeIndicator()
	{
		SpawnAtTarget(rangeIndicatorPrefab);
	}

	public void SpawnDurationIndicator()
	{
		SpawnAtTarget(goldRush && goldRushDurationIndicatorPrefab != null ? goldRushDurationIndicatorPrefab : durationIndicatorPrefab);
	}

	private void SpawnAtTarget(GameObject prefab)
	{
		if (prefab != null)
		{
			GameObject go = Helpers.InstantiateToParent(prefab, gameObject);
			// The offset is taken from the flag's position at spawn time. The indicator is a
			// child, so it moves with the flag afterwards.
			go.transform.localPosition = localTarget - transform.localPosition;
		}
	}

	private void Update()
	{
		if (flightElapsed >= 0f && !burning)
		{
			flightElapsed += Time.deltaTime;
			float f = Mathf.Min(flightElapsed / flightTime, 1f);
			// Straight travel plus the parabola 4f(1-f), which is 0 at both ends and reaches
			// flightHeight at f = 0.5. With flightTime 0.5 the peak comes after 0.25 s.
			transform.localPosition = Vector3.Lerp(localStart, localTarget, f) + Vector3.up * flightHeight * 4f * f * (1f - f);
			// Landing switches to burning. The return keeps the landing frame from also spending
			// burn time.
			burning = f >= 1f;
			return;
		}
		// While a deploy delay holds, the landed flag waits and burnLeft does not drop.
		if (!burning || hasDeployDelay)
		{
			return;
		}
		burnLeft -= Time.deltaTime;
		if (burnLeft <= 0f)
		{
			burning = false;
			flightElapsed = -1f;
			// The listener runs before Destroy, so it still sees the flag.
			if (BurnoutListener != null)
			{
				BurnoutListener(this);
			}
			Destroy(gameObject);
		}
	}
}
