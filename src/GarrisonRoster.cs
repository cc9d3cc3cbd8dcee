/*
 * Popup for assigning a garrison to a building, showing how many sheriffs in the building's town
 * have no building yet. SetBuilding must be called before use, because both the count and the
 * click handler read the building's town and guard.
 */
using UnityEngine;
using WestModel;

public class GarrisonRoster : GUIController
{
    public GUIEventTarget clickableDarken;
    public GUIEventTarget clickableSheriff;
    public UILabel amountSheriff;
    protected BuildingView building;
    protected override void Start()
    {
        base.Start();

        SetEventHandler(this.clickableDarken, this.OnClickDarken);
        SetEventHandler(this.clickableSheriff, this.OnClickSheriff);

        Close(false);
    }
    public void SetBuilding(BuildingView building)
    {
        this.building = building;
        UpdateAmount();
    }
    /// <summary>
    /// A free garrison is a sheriff character with no building assigned.
    /// </summary>
    protected bool IsFreeGarrison(CharacterModel character)
    {
        return character.Type == CharacterType.Sheriff && character.Building == null;
    }
    protected void UpdateAmount()
    {
        int amount = 0;
        for (int i = 0; i < building.model.Town.Characters.Count; i++)
        {
            CharacterModel character = building.model.Town.Characters[i];
            if(IsFreeGarrison(character))
            {
                amount++;
            }
        }
        // Example: three such sheriffs display as "x3".
        amountSheriff.text = "x" + amount;
    }
    protected void OnClickSheriff(GUIEventTarget target, string eventType)
    {
        DrillLog.Log("GarrisonRoster.OnClickSheriff");

        // A building that already has a guard only gets a notice. Otherwise the popup closes as
        // soon as one free sheriff exists, and with none it stays open.
        if (building.model.Guard != null)
        {
            building.town.hud.SetNotification("LOC_BUILDING_ALREADY_HAS_A_GUARD", 4f);
        }
        else for (int i = 0; i < building.model.Town.Characters.Count; i++)
        {
            CharacterModel character = building.model.Town.Characters[i];
            if(IsFreeGarrison(character))
            {
                Close();
                break;
            }
        }        
    }

    protected void OnClickDarken(GUIEventTarget target, string eventType)
    {
        DrillLog.Log("GarrisonRoster.OnClickDarken");
        Close();
    }
}
