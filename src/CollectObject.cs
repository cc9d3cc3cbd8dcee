/*
 * Forwards Collect to the BuildingView given through SetBuildingView, and does nothing until one
 * is set.
 */
using UnityEngine;

public class CollectObject : MonoBehaviour {

    public BuildingView bView { get; protected set; }

    public void SetBuildingView(BuildingView buildingView)
    {
        bView = buildingView;
    }

    public void Collect()
    {
        if(bView != null) {
            bView.Collect();
        }
    }
}
