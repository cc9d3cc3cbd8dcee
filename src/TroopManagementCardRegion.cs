/*
 * Holds one flag telling whether this object is a delete region.
 */
using UnityEngine;

public class TroopManagementCardRegion : MonoBehaviour
{
	public bool IsDeleteRegion;
	
	void Start ()
	{
	}
	
	void Update ()
	{
	}
}
