using UnityEngine;

/// <summary>
/// Mine cart at a cart station; once the station is destroyed the cart is freed and rolls away,
/// slowing to a stop.
/// </summary>
public class MineCartView : MonoBehaviour
{
	public float rollSpeed = 15f;
	public float rollTime = 1.5f;

	private float rollLeft;

	public void FreeCart()
	{
		rollLeft = rollTime;
	}

	private void Update()
	{
		if (rollLeft <= 0f)
		{
			return;
		}
		rollLeft -= Time.deltaTime;
		transform.localPosition += transform.forward * rollSpeed * Mathf.Max(rollLeft, 0f) / rollTime * Time.deltaTime;
	}
}
