/*
 * Counts lifeTime down each frame and destroys its object once it reaches zero.
 */
using UnityEngine;

public class ClickIndicator : MonoBehaviour
{
	public float lifeTime;

	void Update()
	{
		if (lifeTime > 0.0f)
		{
			lifeTime -= Time.deltaTime;
		}
		else
		{
			Destroy (gameObject);
		}
	}
}
