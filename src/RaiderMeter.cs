using System;
using BaseModel;
using UnityEngine;
using WestModel;

/// <summary>
/// This class updates the raider meter with relevant information.
/// </summary>
public class RaiderMeter : MonoBehaviour
{
    /// <summary>
    /// The healing meter element.
    /// </summary>
    public GameObject HealTimer;
    /// <summary>
    /// The draw deck meter element.
    /// </summary>
    public GameObject DrawButton;

    /// <summary>
    /// The draw deck timer element.
    /// </summary>
    public GameObject DrawTimer;

    /// <summary>
    /// The draw deck click handler.
    /// </summary>
    public Clickable DrawCard;
    
    [SerializeField]
    private UILabel healedAmount;
    [SerializeField]
    private UILabel drawTime;
    [SerializeField]
    private UISprite drawBar;

    private BuildingModel saloon;

    /// <summary>
    /// Start is called on the frame when a script is enabled just before 
    /// any of the Update methods is call the first time.
    /// </summary>
    private void Start()
    {
        DrawCard.SetEventHandler(OnDrawClick, null);
    }

    /// <summary>
    /// Updates the displayed troop and draw deck data.
    /// </summary>
    public void UpdateMeters()
    {
        if (HealTimer.activeSelf)
        {
            PlayerModel player = GameManager.instance.playerModel;
            // Shows available troops, without instant ones, over the total troop count.
            healedAmount.text = player.Troops.GetAvailableTroopAmountNoInstant(null) + "/" + player.Troops.GetTotalTroopAmount();
        }

        if (DrawTimer.activeSelf)
        {
            // The saloon is looked up once and cached. Until one exists, the lookup repeats on
            // every call.
            if (saloon == null)
            {
                saloon = GameManager.instance.playerModel.Town.GetBuilding(BuildingType.Saloon);
            }

            RecruitModel recruitModel = GameManager.instance.playerModel.Recruit;
            // Saloon construction time takes priority over the recruit cooldown. When both are
            // zero, the label and bar keep their last values.
            if (saloon != null && saloon.BuildTime != 0)
            {
                drawTime.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(saloon.BuildTime));
                // InverseLerp from duration to 0 fills the bar as time runs out. With a duration
                // of 60000 and 15000 left, the fill is 0.75.
                drawBar.transform.localScale = new Vector3(Mathf.InverseLerp(saloon.BuildDuration, 0, saloon.BuildTime), drawBar.transform.localScale.y, drawBar.transform.localScale.z);
            }
            else if (recruitModel.CooldownTime != 0)
            {
                drawTime.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromMilliseconds(recruitModel.CooldownTime));
                drawBar.transform.localScale = new Vector3(Mathf.InverseLerp(recruitModel.CooldownDuration, 0, recruitModel.CooldownTime), drawBar.transform.localScale.y, drawBar.transform.localScale.z);
            }
        }
    }
    
    /// <summary>
    /// Function that is called when the draw deck is clicked.
    /// </summary>
    /// <param name="eventTarget">The element that invoked the call (sender).</param>
    /// <param name="eventType">The name of the event being triggered.</param>
    protected void OnDrawClick(GUIEventTarget eventTarget, string eventType)
    {
        TownManager.instance.townView.hud.OnClickSaloonDrawTimer(eventTarget, eventType);
    }
}
