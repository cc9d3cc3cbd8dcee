/*
 * Plays every listed particle system once, when the object starts.
 */
using UnityEngine;
using System.Collections.Generic;

public class PackUpgradeFX : MonoBehaviour {
	public List<ParticleSystem> particles;
	// Use this for initialization
	void Start () {
		for(int i = 0; i < particles.Count; i++) {
			particles[i].Play();
		}
	}
}
