/*
 * Popup for a building's current guard, offering upgrade and remove through the HUD's shared
 * confirmation dialog. SetBuilding must run first, and both actions need building.model.Guard to
 * be non-null, because its Type builds the dialog title.
 */
using UnityEngine;

public class GarrisonUnit : GUIController
{
    public GUIEventTarget clickableDarken;
    public GUIEventTarget clickableUpgrade;
    public GUIEventTarget clickableRemove;
    public UILabel topicLevel;
    public UILabel amountUpgrade;
    protected BuildingView building;
    protected WestModel.CharacterModel garrisonUnit;
    protected override void Start()
    {
        base.Start();

        SetEventHandler(clickableDarken, OnClickDarken);
        SetEventHandler(clickableUpgrade, OnClickUpgrade);
        SetEventHandler(clickableRemove, OnClickRemove);

        Close(false);
    }
    public void SetBuilding(BuildingView building)
    {
        this.building = building;
    }
    protected void OnClickUpgrade(GUIEventTarget target, string eventType)
    {
        DrillLog.Log("GarrisonUnit.OnClickUpgrade");
        Confirmation confirmation = building.town.hud.confirmation;
        // Accepting this confirmation only posts the LOC_ERROR notification, and the second
        // listener is null.
        confirmation.SetContent("Upgrade " + building.model.Guard.Type, "Are you sure you wan to upgrade?", string.Empty, string.Empty);
        confirmation.SetListeners((t, e) =>
            {
                this.building.town.hud.SetNotification("LOC_ERROR", 4f);
            }, null
        );

        confirmation.Open();
    }
    protected void OnClickRemove(GUIEventTarget target, string eventType)
    {
        DrillLog.Log("GarrisonUnit.OnClickRemove");
        Confirmation confirmation = building.town.hud.confirmation;
        // Accepting clears the guard through SetGuard(null). The popup closes only on OK, and any
        // other result posts LOC_ERROR while the popup stays open.
        confirmation.SetContent("Remove " + building.model.Guard.Type, "Are you sure you wan to remove garrison unit?", string.Empty, string.Empty);
        confirmation.SetListeners((t, e) =>
            {
                WestModel.DrillModelResult result = this.building.model.SetGuard(null);
                if (result == WestModel.DrillModelResult.OK)
                {
                    Close();
                }
                else
                {
                    this.building.town.hud.SetNotification("LOC_ERROR", 4f);
                }
            }, null
        );

        confirmation.Open();
    }
    protected void OnClickDarken(GUIEventTarget target, string eventType)
    {
        DrillLog.Log("GarrisonUnit.OnClickDarken");
        Close();
    }
}
