/*
 * Shows one troop type on a unit button: its sprite, how many are available, its deploy cost, its
 * rank colour and whether it is selected. SetType stores the fixed data for the type and clears
 * the selection marker, SetUnitAmount refreshes the count and marks the cost as affordable or not,
 * and SetSelected sets the selection state.
 */
using UnityEngine;

public class RaidUnitButton : MonoBehaviour
{
    public UISprite UnitSprite;
    public UILabel UnitAmountLabel;
    public UISprite UnitSelectedSprite;
    public UISprite PointsBG;
    public UILabel PointsAmount;
    public string AvailableSpriteName;
    public string UnavailableSpriteName;
    public UISprite RankHighlight;

    public int UnitAmount { get; protected set; }
    public int DeploySize { get; protected set; }
    public int DeployCost { get; protected set; }
    public WestModel.CharacterType cType { get; protected set; }
    public bool IsSelected { get; protected set; }

    public void SetType(WestModel.CharacterType type, string spriteName, Color rankHighlightColor, int deploySize, int deploymentCost)
    {
        this.cType = type;
        this.UnitSprite.spriteName = spriteName;
        this.DeploySize = deploySize;
        this.PointsAmount.text = deploymentCost.ToString();
        this.DeployCost = deploymentCost;
        this.RankHighlight.color = rankHighlightColor;
        this.UnitSelectedSprite.enabled = false;
    }

    public void SetUnitAmount(int amount, int remainingPoints, Color rankHighlightColor)
    {
        this.UnitAmount = amount;
        this.UnitAmountLabel.text = "x" + this.UnitAmount.ToString();
        this.RankHighlight.color = rankHighlightColor;

        // The cost background shows the unavailable sprite only when the remaining points are
        // below the cost: 5 points against a cost of 6 is unavailable, 6 against 6 is available.
        if (remainingPoints < this.DeployCost)
        {
            this.PointsBG.spriteName = UnavailableSpriteName;
        }
        else
        {
            this.PointsBG.spriteName = AvailableSpriteName;
        }
    }

    void Update()
    {
    }

    public void SetSelected(bool selected)
    {
        this.UnitSelectedSprite.enabled = selected;
        // In both scout modes the selection marker and cost display are hidden whatever the
        // argument, but IsSelected still records it.
        if (GameManager.instance.modelManager.VisitMode == BaseModel.VisitMode.ScoutPVE ||
            GameManager.instance.modelManager.VisitMode == BaseModel.VisitMode.ScoutPVP)
        {
            this.UnitSelectedSprite.enabled = false;
            this.PointsBG.enabled = false;
            this.PointsAmount.enabled = false;
        }

        this.IsSelected = selected;
    }

}
