using UnityEngine;

/// <summary>
/// Tappable effect in the town's mine; a tap replays it.
/// </summary>
public class MineEffect : MonoBehaviour
{
	public GameObject effect;

	public void Trigger()
	{
		if (effect != null)
		{
			effect.SetActive(false);
			effect.SetActive(true);
		}
	}
}
