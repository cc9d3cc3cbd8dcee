using System;
using UnityEngine;
using WestModel;

public class MissionBuilding : MissionObject 
{
	/** Prefab for instantiation of building. */
	public GameObject buildingPrefab;

	/// <summary>
	/// Type of the building. Determine what graphics is shown during the mission.
	/// </summary>
	public BuildingType buildingType;

	public int buildingLevel;

	/// <summary>
	/// The type of the guard. Some buildings comes with one guard. The characters
	/// are defined in the databse table "Character". Some of the types may not
	/// be valid guards so be careful with your choices. Check the stats of the
	/// characters, only those with attack damage, attack range and speed above
	/// zero that aren't transportable should be visible here so they actually
	/// fight.
	/// </summary>
	public CharacterType guardType;

	/// <summary>
	/// Guard level. Check max for each character, clip will be shown to prevent
	/// overload.
	/// </summary>
	public int guardLevel;

	public int coinsAmount;

	public int goodsAmount;

	/// <summary>
	/// Prefab for guard attack range indicator.
	/// </summary>
	public GameObject guardRangePrefab;

	/// <summary>
	/// The range indicator actually instantiated.
	/// </summary>
	private GameObject guardRangeObject;

	/// <summary>
	/// The instantiated visualization. This field is hidden by HideInInspector. If
	/// the visualization isn't ready from the get-go don't panic, the update method
	/// will take care of it when it's loaded and ready, it just takes a while.
	/// </summary>
	[HideInInspector]
	public GameObject building;

	public override void Start()
	{
		base.Start();

		// Check if we already have generated the stuff
		foreach (Transform child in visualRoot.transform)
		{
			// Children are matched by tag, so an untagged visual is ignored, and a new building
			// may be instantiated beside it.
			if (child.gameObject.tag == "Building")
			{
				building = child.gameObject;		
			}
			else if (child.gameObject.tag == "RangeIndicator")
			{
				guardRangeObject = child.gameObject;
			}
		}

		// Instantiate a building if we don't already have one
		if (building == null && buildingPrefab != null)
		{
			building = Helpers.InstantiateToParent(buildingPrefab, visualRoot);
			// The building is turned only when first created; one found under visualRoot keeps its
			// saved rotation.
			building.transform.Rotate(new Vector3(0, 180, 0));
		}
	}

	public override void Update()
	{
		base.Update();

		if (building == null)
			return;

		// Building is centered in block
		Vector3 buildingPos = Vector3.zero;
		if (building.transform.localPosition != buildingPos)
		{
			building.transform.localPosition = buildingPos;
		}

		var settings = Settings;

		// The indicator is created only once settings have loaded and a guard type with a level
		// above zero is set.
		if (guardRangeObject == null && guardRangePrefab != null
		    && settings != null
		    && guardType != CharacterType.None && guardLevel > 0)
		{
			guardRangeObject = Helpers.InstantiateToParent(guardRangePrefab, visualRoot);
		}

		if (settings != null && guardRangeObject != null && guardType != CharacterType.None && guardLevel > 0)
		{
			var guardLevelData = settings.GetCharacterData(guardType).GetLevelData(guardLevel);
			if (guardLevelData == null)
			{
				// An unknown level is clamped to the character's max, and the indicator is scaled
				// on the next frame.
				guardLevel = settings.GetCharacterData(guardType).MaxLevel;
				return;
			}

			// Attack range plus half the building width, times 3.7: a range of 2 on a 2-wide
			// building gives (2 + 1) * 3.7 = 11.1.
			float range = (guardLevelData.AttackRange + gridSize.x / 2.0f) * GuardRangeIndicatorRatio;
			Vector3 guardRangeScale = new Vector3(range, guardRangeObject.transform.localScale.y, range);
			if (guardRangeScale != guardRangeObject.transform.localScale)
			{
				guardRangeObject.transform.localScale = guardRangeScale;
			}
		}
		else if (guardRangeObject != null)
		{
			// Clearing the guard type, setting the level to zero or losing the settings removes
			// the indicator.
			UnityEngine.Object.DestroyImmediate(guardRangeObject);
		}
	}
}
