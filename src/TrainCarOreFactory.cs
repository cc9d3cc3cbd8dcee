/*
 * Spawns a gold or gem prop on a train car that holds any load at all. The car's TrainView
 * livestock type picks the prefab: a Cow car gets GoldPrefab and a Horse car gets GemPrefab.
 */
using UnityEngine;
using WestModel;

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
		// Unlike the cattle factory there is no threshold, so a fill of even 1 percent shows the
		// prop.
		if (carFill == 0)
		{
			return;
		}
		LivestockType carType = trainView.GetCarType(this.transform.parent.gameObject);
		GameObject prefab = null;
		if (carType == LivestockType.Cow)
		{
			prefab = this.GoldPrefab;
		}
		else if (carType == LivestockType.Horse)
		{
			prefab = this.GemPrefab;
		}
		else
		{
			// A car with type None, or any type other than Cow and Horse, gets no prop.
			return;
		}
		GameObject prop = Helpers.InstantiateToParent(prefab, this.gameObject);
		// Registering the prop with AddCattle means TrainView.UpdateCattle will destroy it and
		// rebuild it.
		trainView.AddCattle(prop);
	}
}
