/*
 * Animates a fence piece linked to two TownAreas. Start records its rest position and rotation.
 * Hide either deactivates the piece at once or tips it 90° about its forward axis over
 * hideAnimLength and then deactivates it. Show activates the piece and either restores the rest
 * pose or drops it 3 units below ground, waits hideAnimLength and raises it back over
 * showAnimLength.
 */
using UnityEngine;
using System.Collections;

public class TownFenceSegment : MonoBehaviour 
{
	public TownArea first;
	public TownArea second;
	
	private Quaternion initialRotation;
	private Vector3 initialPosition;
	private float showAnimLength = 0.5f;
	private float hideAnimLength = 1f;
	
	void Start()
	{
		initialPosition = transform.localPosition;
		initialRotation = transform.rotation;
	}
	
	public void Hide(bool immediately)
	{
		if(immediately)
		{
			gameObject.SetActive(false);
		}
		else
		{
			// Coroutines run only on active objects, so the animated hide relies on the segment
			// still being active.
			StartCoroutine("HideFence");
		}
	}
	
	public void Show(bool immediately)
	{
		gameObject.SetActive(true);
		
		if(immediately)
		{
			transform.rotation = initialRotation;
			transform.localPosition = initialPosition;
		}
		else
		{
			StartCoroutine("ShowFence");
		}
	}
			
	protected IEnumerator HideFence()
	{
		float time = 0;
		transform.localPosition = initialPosition;
		
		while(time < hideAnimLength)
		{
			float relative = time / hideAnimLength;
			
			transform.rotation = initialRotation * Quaternion.AngleAxis(relative * 90, Vector3.forward);
			
			time += Time.deltaTime;
			yield return null;
		}

		gameObject.SetActive(false);
	}
	
	protected IEnumerator ShowFence()
	{
		int belowGround = 3;
		transform.localPosition = initialPosition + new Vector3(0, -belowGround, 0);

		// The piece stays below ground for the length of a hide animation before it rises.
		yield return new WaitForSeconds(hideAnimLength);
		
		transform.rotation = initialRotation;
		float time = 0;
		
		while(time < showAnimLength)
		{
			float relative = time / showAnimLength;
			
			// The offset shrinks linearly from -3 to 0; at relative 0.5 the piece is 1.5 units
			// below its rest position.
			transform.localPosition = initialPosition + new Vector3(0, (1 - relative) * -belowGround, 0);
			
			time += Time.deltaTime;
			yield return null;
		}
		
		// The loop stops before relative reaches 1, so the exact rest position is set here.
		transform.localPosition = initialPosition;
		
	}
}
