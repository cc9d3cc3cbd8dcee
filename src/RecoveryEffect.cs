using UnityEngine;

/// <summary>
/// Healing effect on a unit in the medicine wagon's queue; stopped when its healing ends.
/// </summary>
public class RecoveryEffect : MonoBehaviour
{
	public void Stop()
	{
		Destroy(gameObject);
	}
}
