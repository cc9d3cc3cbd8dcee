/*
 * Lists particle effects with start and stop damage-percent thresholds. On Awake, it destroys
 * every listed effect object when the visit mode is None, ScoutPVP or ScoutPVE.
 */
using UnityEngine;
using System.Collections.Generic;
using WestModel;

[System.Serializable]
public class DamageFXType
{
	public float StartDMGPercent;
	public float StopDMGPercent;
	public ParticleSystem Effect;
	[HideInInspector] public bool HasStarted;
}

public class DamageFX : MonoBehaviour 
{
	public List<DamageFXType> Effects;
	
	private void Awake()
	{
		// Remove damage effects in building mode or when scouting
		if((GameManager.instance.modelManager.VisitMode == BaseModel.VisitMode.None ||
			GameManager.instance.modelManager.VisitMode == BaseModel.VisitMode.ScoutPVP ||
			GameManager.instance.modelManager.VisitMode == BaseModel.VisitMode.ScoutPVE) )
		{
			for(int i = 0; i < Effects.Count; i++)
			{
				// Null entries and entries without an effect are skipped.
				if(Effects[i] != null && Effects[i].Effect != null) 
					Destroy(Effects[i].Effect.gameObject);
			}
		}
	}
}
