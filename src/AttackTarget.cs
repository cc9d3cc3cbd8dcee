using WestModel;
using WestModel.Battle;
using WestModel.Definitions;

using UnityEngine;

/* Attached to a GameObject in a scene to be used as an interactivity
 * target for attacking in Pirates and Outlaws.
 */
public class AttackTarget : MonoBehaviour
{
	/// <summary>
	/// Seconds left; the object destroys itself once this reaches zero or below.
	/// </summary>
	public float lifeTime;

	void Update() {
		lifeTime -= Time.deltaTime;

		if (lifeTime <= 0) {
			Destroy(this.gameObject);
		}
	}
}
