/*
 * Shows scouting details for a building in a visited town: its title, level and max hit points,
 * then either a grid of troop cards for a camp or the guard's level and damage for any other
 * building. SetBuilding first runs OnClose to destroy the previous cards, then builds the new
 * content from the visited player's troops model. Cards are instantiated from scoutCardPrefab
 * under unitContainer and tracked in unitCards so they can be destroyed later.
 */
using System.Collections.Generic;
using UnityEngine;
using WestModel;

public class BuildingScoutMenu : GUIController
{
    public float cardSpacing;

    public UILabel topicName;

    public UILabel topicLevel;

    public UILabel amountHealth;

    public GameObject guardContainer;

    public GameObject unitContainer;

    public UILabel guardType;

    public UILabel guardDamage;

    public GameObject scoutCardPrefab;

    /// <summary>
    /// buttonSpacingH is the horizontal gap between cards and buttonSpacingV the gap between rows;
    /// itemAmount is the number of cards per row.
    /// </summary>
    public float buttonSpacingH;

    public float buttonSpacingV;

    public int itemAmount;

    public BuildingView building;

    protected GameObject guardCard;

    /// <summary>
    /// Cards created for the camp currently shown; null when no camp is shown.
    /// </summary>
    protected List<GameObject> unitCards;

    protected override void Start()
    {
        base.Start();
        Close();
    }

    protected override void OnClose()
    {
        building = null;
        // Destroys each card and drops the list, so the next SetBuilding starts with no cards.
        if (unitCards != null)
        {
            for (int i = 0; i < unitCards.Count; i++)
            {
                GameObject gameObject = unitCards[i];
                if (gameObject != null)
                {
                    Object.Destroy(gameObject);
                }
            }
            unitCards.Clear();
            unitCards = null;
        }
    }

    public void SetBuilding(BuildingView building)
    {
        // Clears the previous building's cards before showing the new building.
        OnClose();
        this.building = building;
        if (guardCard != null)
        {
            Object.Destroy(guardCard);
        }
        GameManager instance = GameManager.instance;
        if (building.model.Type == BuildingType.Courthouse)
        {
            topicName.text = instance.GetBuildingName(BuildingType.OilRefinery);
        }
        else
        {
            topicName.text = instance.GetBuildingName(building.model.Type);
        }
        topicLevel.text = LocalizationManager.GetText("LOC_SCOUT_LEVEL", building.model.Level);
        amountHealth.text = LocalizationManager.GetText("LOC_SCOUT_HITPOINTS", Helpers.FormatNumber(building.model.MaxHitPoints));
        if (building.model.Type == BuildingType.Camp)
        {
            unitCards = new List<GameObject>();
            guardContainer.SetActive(false);
            List<TroopCard> troopTypesInCamp = instance.modelManager.VisitManager.Player.Troops.GetTroopTypesInCamp(building.model.BuildingId);
            if (troopTypesInCamp.Count > 0)
            {
                // Centres a single row on zero. With 3 cards and a spacing of 100, rowOffset is
                // 100, so the cards sit at -100, 0 and 100 relative to each new card's own
                // position.
                float rowOffset = buttonSpacingH * (troopTypesInCamp.Count / 2f) - buttonSpacingH / 2f;
                unitContainer.SetActive(true);
                for (int i = 0; i < troopTypesInCamp.Count; i++)
                {
                    TroopCard troopCard = troopTypesInCamp[i];
                    int troopAmountInCamp = instance.modelManager.VisitManager.Player.Troops.GetTroopAmountInCamp(troopCard.CardId, building.model.BuildingId);
                    GameObject gameObject = Helpers.InstantiateToParent(scoutCardPrefab, unitContainer);
                    Vector3 localPosition = gameObject.transform.localPosition;
                    localPosition.x -= rowOffset;
                    localPosition.x += buttonSpacingH * unitCards.Count;
                    // From index itemAmount on, a card wraps to row index / itemAmount: it is
                    // shifted back one full row width per row and down one row spacing per row.
                    // With itemAmount 4, the sixth card (index 5) lands in row 1, second column.
                    // itemAmount must be positive once the cards reach it, because it divides the
                    // index.
                    if (unitCards.Count >= itemAmount)
                    {
                        int row = unitCards.Count / itemAmount;
                        localPosition.x -= buttonSpacingH * itemAmount * row;
                        localPosition.y -= buttonSpacingV * row;
                    }
                    gameObject.transform.localPosition = localPosition;
                    ScoutButton component = gameObject.GetComponent<ScoutButton>();
                    string smallSpriteName = Helpers.GetSmallSpriteName(troopCard.CardData.CharacterType);
                    component.SetType(smallSpriteName, troopAmountInCamp, troopCard.CardData.Rank);
                    unitCards.Add(gameObject);
                }
            }
            else
            {
                unitContainer.SetActive(false);
            }
        }
        else
        {
            unitContainer.SetActive(false);
            if (building.model.Guard == null)
            {
                guardContainer.SetActive(false);
            }
            else
            {
                guardContainer.SetActive(true);
                guardType.text = LocalizationManager.GetText("LOC_SCOUT_GUARD_LEVEL", GameManager.instance.GetCharacterName(building.model.Guard.Type), building.model.Guard.Level);
                // Damage per second is read from the guard's data at its current level.
                guardDamage.text = LocalizationManager.GetText("LOC_SCOUT_GUARD_DAMAGE", building.model.Guard.Data.GetLevelData(building.model.Guard.Level).DamagePerSecond);
            }
        }
    }
}
