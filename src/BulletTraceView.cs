/*
 * Fires a tracer effect from a gun offset toward either a building or a world point. Start
 * collects the child particle systems, keeps the first as the bullet and hides the object. One of
 * the SetEffect overloads must run before Fire. It positions and aims the object, sets the
 * bullet's lifetime so it dies near the target, and reactivates the object. Fire then emits one
 * particle from every child system, plus a hit effect when the last target was a building.
 */
using UnityEngine;

public class BulletTraceView : MonoBehaviour {
	void Start() {
		particles = GetComponentsInChildren<ParticleSystem>();
		if (particles.Length > 0) {
			bullet = particles [0];
		}
		gameObject.SetActive(false);
	}

	public void SetCharacter(CharacterView characterView) {
		this.characterView = characterView;
	}

	private static float offsetFactor = 0.8f;
	private static float offsetFactorY = 0.8f;

	/// <summary>
	/// Aims at a random point inside 80% of the collider's extents on each axis. A ray from the gun
	/// position toward that point moves the aim onto the collider's surface when it hits, so the
	/// hit effect in Fire appears on the building.
	/// </summary>
	public void SetEffect(Vector3 position, Vector3 offSet, BuildingView building) {
		if(bullet != null) {
			this.building = building;

			Vector3 tmpTarget = building.buildingCollider.bounds.center;
			Vector3 bounds = building.buildingCollider.bounds.extents;
			transform.localPosition = offSet;

			tmpTarget.x += Random.Range (-(bounds.x  * offsetFactor), bounds.x  * offsetFactor);
			tmpTarget.y += Random.Range (-(bounds.y  * offsetFactorY), bounds.y  * offsetFactorY);
			tmpTarget.z += Random.Range (-(bounds.z  * offsetFactor), bounds.z  * offsetFactor);

			RaycastHit hit;
			Vector3 dir = tmpTarget - transform.position;
			Ray ray = new Ray(transform.position, dir);
			if(building.buildingCollider.Raycast(ray, out hit, dir.magnitude))
			{
				tmpTarget = hit.point;
			}

			buildingTarget = tmpTarget;

			transform.LookAt(tmpTarget);
			bullet.startLifetime = GetLifeTime(position, tmpTarget, bullet.startSpeed);
		}

		gameObject.SetActive(true);
	}
	
	public void SetEffect(Vector3 position, Vector3 offSet, Vector3 target, bool fake = false) {
		// Clearing the building here keeps Fire from emitting a building hit effect for a point
		// target.
		building = null;
		if(bullet != null) {
			transform.localPosition = offSet;
			target.y += heightOffset;
			// A fake shot discards the height offset added just above. It drops the target to y =
			// 0 and scatters it up to 10.5 units on x and z.
			if(fake) {
				target.y = 0;
				target.x += Random.Range(-10.5f, 10.5f);
				target.z += Random.Range(-10.5f, 10.5f);
			}
			transform.LookAt(target);
			bullet.startLifetime = GetLifeTime(position, target, bullet.startSpeed);
		}
		
		gameObject.SetActive(true);
	}
	
	public void Fire() {
		for( int i = 0; i < particles.Length; ++i ) {
			if(particles[i] != null) {
				particles[i].Emit(1);
			}
		}

		if (particles.Length > 0 && building != null) {
			building.EmitHitParticle(buildingTarget);
		}
	}

	/// <summary>
	/// The lifetime is the distance minus 20, but never below 10, divided by speed. For example,
	/// 100 units at speed 200 gives 80/200 = 0.4 s, and 25 units gives max(10, 5)/speed.
	/// </summary>
	protected float GetLifeTime(Vector3 position, Vector3 target, float speed) {
		float aimOffset = -20.0f;
		float distance = Mathf.Max(10.0f, Vector3.Distance(position, target) + aimOffset);
		return distance / speed;
	}

	public float heightOffset;
	protected CharacterView characterView;
	private ParticleSystem[] particles;
	private ParticleSystem bullet;
	private BuildingView building;
	private Vector3 buildingTarget;
}
