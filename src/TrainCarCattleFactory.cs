/*
 * Spawns a livestock prop on a train car when the car has a type and its fill reaches
 * PercentageRequired. The car's type and fill come from the TrainView found above this object, and
 * the spawned prop is registered back with that view.
 */
using UnityEngine;
using WestModel;

public class TrainCarCattleFactory : TrainCarPropFactory
{
	/// <summary>
	/// Minimum fill percentage, from 0 to 100 as returned by GetCarFill, that the parent car needs
	/// before the prop appears.
	/// </summary>
	public int PercentageRequired;

	public TrainCarCattleFactory()
		: base()
	{
	}

	public override void Start()
	{
		// The factory sits under a car object, so the car is this object's parent and the train is
		// further up the hierarchy.
		TrainView trainView = Helpers.FindComponentInParent<TrainView>(this.gameObject);
		if (trainView == null)
		{
			return;
		}
		LivestockType carType = trainView.GetCarType(this.transform.parent.gameObject);
		// Cars never registered through AddCar also land here, because GetCarType returns None
		// when it finds no match.
		if (carType == LivestockType.None)
		{
			return;
		}
		int carFill = trainView.GetCarFill(this.transform.parent.gameObject);
		if (carFill < this.PercentageRequired)
		{
			return;
		}
		// The prop is parented to this factory object, and AddCattle records it so that
		// UpdateCattle can destroy it later.
		GameObject gameObject = Helpers.InstantiateToParent(TownManager.instance.townView.cattlePrefab, this.gameObject);
		CattleView component = gameObject.GetComponent<CattleView>();
		component.SetType(carType);
		trainView.AddCattle(gameObject);
	}
}
