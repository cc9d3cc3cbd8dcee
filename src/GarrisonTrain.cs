/*
 * Popup with sheriff, remove-sheriff and dismiss targets for a building. The sheriff handlers only
 * log, and the remove handler then refreshes the count label.
 */
using UnityEngine;
using WestModel;

public class GarrisonTrain : GUIController
{
    public GUIEventTarget clickableDarken;
    public GUIEventTarget clickableSheriff;
    public GUIEventTarget clickableRemoveSheriff;
    public UILabel amountCostSheriff;
    public UILabel amountSheriff;
    protected BuildingView building;
    protected override void Start()
    {
        base.Start();

        SetEventHandler(this.clickableDarken, this.OnClickDarken);
        SetEventHandler(this.clickableSheriff, this.OnClickSheriff);
        SetEventHandler(this.clickableRemoveSheriff, this.OnClickRemoveSheriff);

        Close(false);
    }

    /// <summary>
    /// Stores the building and refreshes the count label; nothing in this class reads the stored
    /// building.
    /// </summary>
    public void SetBuilding(BuildingView building)
    {
        this.building = building;
        UpdateAmount();
    }
    protected void UpdateAmount()
    {
        // The label gets only the "x" prefix, with no number after it.
        amountSheriff.text = "x";
    }
    protected void OnClickSheriff(GUIEventTarget target, string eventType)
    {
        DrillLog.Log("GarrisonTrain.OnClickSheriff");
    }
    protected void OnClickRemoveSheriff(GUIEventTarget target, string eventType)
    {
        DrillLog.Log("GarrisonTrain.OnClickRemoveSheriff");
        UpdateAmount();
    }
    protected void OnClickDarken(GUIEventTarget target, string eventType)
    {
        DrillLog.Log("GarrisonTrain.OnClickDarken");
        Close();
    }
}
