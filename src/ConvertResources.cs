/*
 * A confirmation that also shows a cost and a reward, each as a formatted amount beside a currency
 * icon.
 */
using UnityEngine;

public class ConvertResources : Confirmation
{
	public UILabel costLabel;
	public UISprite costSprite;
	public UILabel rewardLabel;
	public UISprite rewardSprite;

	public static string GoldSpriteName = "ui_icon_gold";
	public static string GoodsSpriteName = "ui_icon_goods";
	public static string DiamondsSpriteName = "ui_icon_diamond";

	protected override void Start()
	{
		base.Start ();

		Close (false);
	}

	public void SetContent(string title, string info, int costAmount, WestModel.CurrencyType costType, int rewardAmount, WestModel.CurrencyType rewardType)
	{
		// Uses the two-string base overload, so the Yes and No labels keep their current text.
		SetContent (title, info);
		costLabel.text = Helpers.FormatNumber(costAmount);
		costSprite.spriteName = GetSpriteName (costType);
		rewardLabel.text = Helpers.FormatNumber(rewardAmount);
		rewardSprite.spriteName = GetSpriteName (rewardType);
	}

	/// <summary>
	/// Maps Coins, Goods and Diamonds to their sprite names; any other currency gets an empty name.
	/// </summary>
	public static string GetSpriteName(WestModel.CurrencyType type)
	{
		if (type == WestModel.CurrencyType.Coins)
		{
			return GoldSpriteName;
		}

		if (type == WestModel.CurrencyType.Goods)
		{
			return GoodsSpriteName;
		}

		if (type == WestModel.CurrencyType.Diamonds)
		{
			return DiamondsSpriteName;
		}

		return string.Empty;
	}
}
