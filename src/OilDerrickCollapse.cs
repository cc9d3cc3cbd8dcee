using System.Collections;
using UnityEngine;

/// <summary>
/// Oil derrick on a beaten map tile; it collapses after the given delay.
/// </summary>
public class OilDerrickCollapse : MonoBehaviour
{
	public Animator animator;
	public string collapseState = "Collapse";

	public void StartAnimation(float delay)
	{
		StartCoroutine(Collapse(delay));
	}

	private IEnumerator Collapse(float delay)
	{
		yield return new WaitForSeconds(delay);
		if (animator != null)
		{
			animator.Play(collapseState);
		}
	}
}
