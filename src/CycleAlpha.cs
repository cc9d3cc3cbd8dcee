using UnityEngine;

/// <summary>
/// Pulses the renderer's material alpha between alphaMin and alphaMax.
/// </summary>
public class CycleAlpha : MonoBehaviour 
{
	public float cycleSpeed;
	public float alphaMin;
	public float alphaMax;
	protected float time;

	// Use this for initialization
	void Start () 
	{
		time = 0;
	}
	
	// Update is called once per frame
	void Update () 
	{
		Color color = GetComponent<Renderer>().material.color;
		float s = Mathf.Sin(time * cycleSpeed);
		
		// Maps sin from -1..1 to 0..1; for example s = 0 gives the midpoint of min and max.
		color.a = Mathf.Lerp(alphaMin, alphaMax, (1.0f + s) * 0.5f);
		
		GetComponent<Renderer>().material.color = color;
		
		time += Time.deltaTime;
	}
}
