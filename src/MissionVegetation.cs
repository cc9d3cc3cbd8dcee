/*
 * MissionObject subclass that shows one vegetation model under the inherited visualRoot. Start
 * adopts visualRoot's first existing child, or instantiates vegetationPrefab turned 180 degrees
 * about Y. Update then holds that model at visualRoot's local origin.
 */
using UnityEngine;
using WestModel;

public class MissionVegetation : MissionObject {

	public GameObject vegetationPrefab;

	public VegetationType vegetationType;

	[HideInInspector]
	public GameObject vegetation;
	
	public override void Start () 
	{
		base.Start();

		foreach(Transform child in visualRoot.transform) 
		{
			vegetation = child.gameObject;
			break;
		}
		
		if(vegetation == null && vegetationPrefab != null)
		{
			vegetation = Helpers.InstantiateToParent(vegetationPrefab, visualRoot);
			vegetation.transform.Rotate(0,180,0);
		}
	}
	
	public override void Update () 
	{
		base.Update();

		if(vegetation == null)
		{
			return;
		}

		var newPos = Vector3.zero;
		if(vegetation.transform.localPosition != newPos)
		{
			vegetation.transform.localPosition = newPos;
		}
	}
}
