using UnityEngine;
using WestModel;

/// <summary>
/// Common base of the town's object views, so TownView can walk buildings and characters together.
/// </summary>
public abstract class BaseViewObject : MonoBehaviour
{
	public abstract TownObjectModel baseModel { get; }

	public virtual void ShowDestroyedVisualisation(bool playSound = true)
	{
	}
}
