/*
 * Displays one search result, showing the posse name, the member count against the maximum and the
 * join type, and keeps the posse so a click can look it up.
 */
using UnityEngine;
using WestModel;

public class PosseSearchLine : MonoBehaviour
{
    public UILabel PosseName;
    public UILabel MemberAmount;
    public UILabel JoinType;
    public GUIEventTarget ClickablePosseInfo;

    public string PosseID { get; protected set; }

    public WestModel.PosseModel Posse { get; protected set; }

    public void SetContent(WestModel.PosseModel posse, string posseID, string name, int amount, int maxAmount, WestModel.PosseJoinType joinType)
    {
        Posse = posse;
        PosseID = posseID;
        PosseName.text = name;
        // Shows for example 12/30 for 12 members out of 30.
        MemberAmount.text = amount + "/" + maxAmount;
        JoinType.text = GameManager.instance.GetPosseJoinType(joinType);
    }
}
