/*
 * Only holds a MeshRenderer reference assigned in the inspector.
 */
using UnityEngine;

public class FlagDurationIndicator : MonoBehaviour {

	public MeshRenderer IndicatorRenderer;
	
}
