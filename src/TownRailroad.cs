/*
 * Shows the railroad and runs a train for a daily event in the player's own town. Start shows the
 * track mesh if the rail station is upgraded, subscribes to station changes and, if an event is
 * running, spawns a train already at the station. OnDestroy removes the station subscription.
 * Update spawns an arriving train whenever an event runs and no train is on the tracks.
 * TrainDestroyed clears that state so a later Update can spawn again.
 */
using UnityEngine;
using WestModel;

public class TownRailroad : MonoBehaviour 
{
	public GameObject TrainEnginePrefab;
	public GameObject[] TrainCarPrefabs;
	public int EngineToCarSpacing;
	public int CarToCarSpacing;
	
	public GameObject RailroadMesh;
	public GameObject TrainSpawnPoint;
	public GameObject TrainIdlePoint;
	public GameObject TrainEndPoint;
	
	/// <summary>
	/// Set by SpawnTrain and cleared by TrainDestroyed; it keeps at most one train on the tracks.
	/// </summary>
	private bool trainOnTracks;
	
	private TrainView trainView;
	
	private void Start ()
	{
		PlayerModel playerModel = GameManager.instance.playerModel;
		BuildingModel station = playerModel.Town.GetBuilding(BuildingType.RailStation);			
		
		// deal with tutorial completed at start since we don't get an update
		if(playerModel.Town.IsRailStationUpgraded())
		{
			RailroadMesh.SetActive(true);
		}
	
		if(station != null)
		{	
			station.Changed += OnStationChanged;
		}
		
		DailyEventModel dailyEventModel = GameManager.instance.playerModel.DailyEventModel;
		if (dailyEventModel.Running)
		{
			RaidSiteType eventType = dailyEventModel.RaidSiteType;
			DailyEventRewardLevelData rewardData = GameManager.instance.gameEconomyData.GetDailyEventRewardData(eventType).GetLevelData(dailyEventModel.EventLevel);
			SpawnTrain(rewardData.CowWagons, rewardData.HorseWagons, true);
		}
	}

	private void OnDestroy()
	{
		BuildingModel station = GameManager.instance.playerModel.Town.GetBuilding(BuildingType.RailStation);
		
		if(station != null)
		{
			station.Changed -= OnStationChanged;
		}
	}

	public void OnStationChanged(BaseModel.ModelObject model, string changed, object args)
	{
		// Any "level" change on the station shows the track mesh.
		if(changed == "level")
		{
			RailroadMesh.SetActive(true);
		}
	}

	public void Update()
	{
		DailyEventModel dailyEventModel = GameManager.instance.playerModel.DailyEventModel;
		// Outside the own town, SpawnTrain returns before setting trainOnTracks, so this check
		// repeats every frame there.
		if (dailyEventModel.Running && trainOnTracks == false)
		{
			RaidSiteType eventType = dailyEventModel.RaidSiteType;
			DailyEventRewardLevelData rewardData = GameManager.instance.gameEconomyData.GetDailyEventRewardData(eventType).GetLevelData(dailyEventModel.EventLevel);
			SpawnTrain(rewardData.CowWagons, rewardData.HorseWagons, false);
		}
	}

	public void TrainDestroyed()
	{
		trainOnTracks = false;
		trainView = null;
	}

	public void SpawnTrain(int cowCars, int horseCars, bool isAtStation)
	{
		// Trains only spawn in the own town (VisitMode None).
		if(GameManager.instance.modelManager.VisitMode != BaseModel.VisitMode.None) return;
		if(trainOnTracks == false)
		{
			GameObject engineObj = Helpers.InstantiateToParent(TrainEnginePrefab, gameObject);
			trainView = engineObj.GetComponent<TrainView>();
			
			if(isAtStation)
			{
				// A train already at the station starts one unit before the idle point, on the
				// line from the spawn point. With spawn (0,0,-10) and idle (0,0,0) it starts at
				// (0,0,-1).
				Vector3 newSpawnPoint = TrainIdlePoint.transform.localPosition - (TrainIdlePoint.transform.localPosition - TrainSpawnPoint.transform.localPosition).normalized;
				trainView.SetTarget(newSpawnPoint, TrainIdlePoint.transform.localPosition, TrainIdlePoint.transform.position);
			}
			else
			{
				trainView.SetTarget(TrainSpawnPoint.transform.localPosition, TrainIdlePoint.transform.localPosition, TrainIdlePoint.transform.position);
			}
			
			// The first leg ends at the idle point; this second leg runs from the idle point to
			// the end point.
			trainView.SetTarget(TrainIdlePoint.transform.localPosition, TrainEndPoint.transform.localPosition, TrainEndPoint.transform.position);
			trainView.Go(isAtStation);

			if(AudioManager.instance != null && !isAtStation)
			{
				AudioManager.PlayEffect(AudioManager.instance.TrainArrives, false, false);
			}

			trainOnTracks = true;
			
			float offset = EngineToCarSpacing;
            var raidType = GameManager.instance.gameEconomyData.PosseEventData.GetLatestEvent(GameManager.instance.UtcTimeStamp).RaidSiteType;
            // The car prefab is chosen by the latest posse event's raid site type: None maps to 0
            // and other values to their value minus 1, so None and value 1 share index 0.
            int idx = raidType == RaidSiteType.None ? 0 : (int)raidType - 1;
			// Cars are placed along the engine's local z. With EngineToCarSpacing 5 and
			// CarToCarSpacing 3, three cars sit at z 5, 8 and 11. The first cowCars cars carry
			// cows and the rest carry horses.
			for(int i = 0; i < cowCars + horseCars; i++)
			{
				GameObject car = Helpers.InstantiateToParent(TrainCarPrefabs[idx], engineObj);
				Vector3 localPosition = car.transform.localPosition;
				localPosition.z = offset;
				car.transform.localPosition = localPosition;
				trainView.AddCar(car, i < cowCars ? LivestockType.Cow : LivestockType.Horse);
				offset += CarToCarSpacing;
			}
		}
	}
	
	public bool IsTrainDeparting()
	{
		// Reports departing only once a train exists and has been dispatched.
		if(trainView != null && trainView.Dispatched)
		{
			return true;
		}
		return false;
	}
	
	public void DispatchTrain()
	{
		if(trainOnTracks && trainView != null)
		{
			trainView.WhistleAndGo();
		}
	}
	
	public void UpdateTrainCars()
	{
		if(trainOnTracks && trainView != null)
		{
			trainView.UpdateCattle();
		}
	}
}
