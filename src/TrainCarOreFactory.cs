using UnityEngine;
using WestModel;

/// <summary>
/// Spawns a gold or gem prop on any wagon that has some fill; cow wagons show gold, horse wagons
/// show gems.
/// </summary>
public class TrainCarOreFactory : TrainCarPropFactory
{
	public GameObject GoldPrefab;

	public GameObject GemPrefab;

	public TrainCarOreFactory()
		: base()
	{
	}

	public override void Start()
	{
		TrainView trainView = Helpers.FindComponentInParent<TrainView>(this.gameObject);
		if (trainView == null)
		{
			return;
		}
		int carFill = trainView.GetCarFill(this.transform.parent.gameObject);
		// Zero fill means no prop; any positive fill, even 1 percent, shows one.
		if (carFill == 0)
		{
			return;
		}
		LivestockType carType = trainView.GetCarType(this.transform.parent.gameObject);
		GameObject gameObject = null;
		if (carType == LivestockType.Cow)
		{
			gameObject = this.GoldPrefab;
		}
		else if (carType == LivestockType.Horse)
		{
			gameObject = this.GemPrefab;
		}
		else
		{
			return;
		}
		GameObject gameObject2 = Helpers.InstantiateToParent(gameObject, this.gameObject);
		trainView.AddCattle(gameObject2);
	}
}
