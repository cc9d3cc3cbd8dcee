/*
 * Confirmation dialog for buying resources that also shows a diamond price; the base dialog's two
 * extra text fields are left empty.
 */
using UnityEngine;
using WestModel;

public class BuyResources : Confirmation
{
    public UILabel diamondLabel;

    protected override void Start()
    {
        base.Start();
        Close();
    }

    public void SetContent(string title, string info, int diamondAmount)
    {
        SetContent(title, info, string.Empty, string.Empty);
        diamondLabel.text = Helpers.FormatNumber(diamondAmount);
    }
}
