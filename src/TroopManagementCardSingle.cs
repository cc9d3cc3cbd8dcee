/*
 * Component with no fields or behaviour of its own.
 */
using UnityEngine;
using WestModel;

public class TroopManagementCardSingle : MonoBehaviour
{
	public TroopManagementCardSingle()
	{
	}
}
