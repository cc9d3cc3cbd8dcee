/*
 * Base for trap behaviours, each of which defines its own Trigger action.
 */
using UnityEngine;

public abstract class TrapEffect : MonoBehaviour
{
	public abstract void Trigger();
}
