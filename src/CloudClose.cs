/*
 * Destroys the game object it sits on when CloseClouds is called.
 */
using UnityEngine;

public class CloudClose : MonoBehaviour 
{
	public void CloseClouds()
	{
		Destroy(gameObject);
	}
}
