/*
 * Fills a result panel's labels and icons. SetRaidSiteResults turns the panel into a raid-site
 * result: the goods icon shows a cow or horse, coins are hidden, and the score icon becomes a
 * half-size train car tinted by whether any wagon was filled. The steel icon shows the reward
 * currency, and the per-hour labels are hidden. SetCurrencyEnabled shows or hides the label and
 * icon of one currency.
 */
using Core;
using UnityEngine;
using WestModel;

public class ResultPanel : MonoBehaviour
{
	public UILabel topic;

	public UILabel goods;

	public UILabel coins;

	public UILabel steel;

	public UILabel goodsPerHour;

	public UILabel coinsPerHour;

	public UILabel score;

	public UILabel usedTroops;

	public UILabel drawSpeedUp;

	public UILabel eventEndingIn;

	public UISprite coinsIcon;

	public UISprite goodsIcon;

	public UISprite steelIcon;

	public UISprite scoreIcon;

	public UISprite timeIcon;

	public UISprite drawTimeIcon;

	public GameObject characterCardHolder;

	public Clickable OkButton;

	public UISprite BackGroundSprite;

	public string CowSprite;

	public string HorseSprite;

	public string TrainCarSprite;

	public string TickMarkSprite;

	public Color TrainEmptyColor;

	public Color TrainFullColor;

	public ResultPanel()
	{
	}

	public void SetRaidSiteResults(LivestockType rewardType, CurrencyType currencyRewardType, int wagonsFilled)
	{
		// Any livestock type other than Cow uses the horse sprite.
		string spriteName = (rewardType != LivestockType.Cow) ? this.HorseSprite : this.CowSprite;
		GameEconomyData gameEconomyData = GameManager.instance.gameEconomyData;
		long utcTimeStamp = GameManager.instance.UtcTimeStamp;
		// The atlas depends on the raid site type of the latest posse event at the current UTC
		// timestamp. CattleBattle resolves the atlas from the sprite name, and any other type uses
		// the HUD's GoldRushNormalAtlas.
		RaidSiteType raidSiteType = gameEconomyData.PosseEventData.GetLatestEvent(utcTimeStamp).RaidSiteType;
		if (raidSiteType == RaidSiteType.CattleBattle)
		{
			this.goodsIcon.atlas = TownManager.instance.townView.hud.ResolveUIAtlasForSprite(spriteName, false, false);
		}
		else
		{
			this.goodsIcon.atlas = TownManager.instance.townView.hud.GoldRushNormalAtlas;
		}
		this.goodsIcon.spriteName = spriteName;
		this.goodsIcon.MakePixelPerfect();
		this.coinsIcon.enabled = false;
		this.coins.enabled = false;
		this.scoreIcon.atlas = TownManager.instance.townView.hud.ResolveUIAtlasForSprite(this.TrainCarSprite, false, false);
		this.scoreIcon.spriteName = this.TrainCarSprite;
		this.scoreIcon.MakePixelPerfect();
		// The sprite is halved after MakePixelPerfect. For example, 64 by 48 becomes 32 by 24, and
		// odd sizes round down.
		this.scoreIcon.width /= 2;
		this.scoreIcon.height /= 2;
		string spriteName2 = ConvertResources.GetSpriteName(currencyRewardType);
		this.steelIcon.atlas = TownManager.instance.townView.hud.ResolveUIAtlasForSprite(spriteName2, false, false);
		this.steelIcon.spriteName = spriteName2;
		this.steelIcon.MakePixelPerfect();
		this.coinsPerHour.gameObject.SetActive(false);
		this.goodsPerHour.gameObject.SetActive(false);
		// Zero or negative wagonsFilled uses the empty color.
		this.scoreIcon.color = ((wagonsFilled <= 0) ? this.TrainEmptyColor : this.TrainFullColor);
	}

	public void SetCurrencyEnabled(CurrencyType type, bool active)
	{
		// Currency types other than these three are ignored.
		if (type == CurrencyType.Coins)
		{
			this.coins.gameObject.SetActive(active);
			this.coinsIcon.gameObject.SetActive(active);
		}
		else if (type == CurrencyType.Goods)
		{
			this.goods.gameObject.SetActive(active);
			this.goodsIcon.gameObject.SetActive(active);
		}
		else if (type == CurrencyType.Steel)
		{
			this.steel.gameObject.SetActive(active);
			this.steelIcon.gameObject.SetActive(active);
		}
	}
}
