/*
 * Base for car prop spawners, whose public Start TrainView.UpdateCattle can call again.
 */
using UnityEngine;

public abstract class TrainCarPropFactory : MonoBehaviour
{
	/// <summary>
	/// Start is public and abstract so that TrainView can rerun each factory after it clears the
	/// old props.
	/// </summary>
	public abstract void Start();
}
