/*
 * Draws one car of a livestock train, or the locomotive at its head. SetValues stores the capacity
 * and fill, and picks which of two sprite pairs to show. The pair depends on the raid site type of
 * the latest posse event at the current UTC time. It also enables the icon for the reward
 * currency. SetLocomotive hides all car parts and tints the engine sprite. Update redraws the
 * count and fill bar each frame on ordinary cars, and swaps the reward display for a tick mark
 * once the car is full.
 */
using UnityEngine;

public class TrainCar : MonoBehaviour 
{
    public UISprite CarFillAmountBase;
    public UISprite CarFillAmountIndicator;
    public UILabel AmountCattle;
    public UISprite HorseSprite;
    public UISprite CowSprite;
    public UISprite OreSprite;
    public UISprite QuartzSprite;
    public UISprite TickerSprite;
    public UISprite RewardSprite;
    public UILabel RewardAmount;
    public UISprite SeparatorSprite;
    public UISprite LocomotiveSprite;
    public Color TrainEmptyColor;
    public Color TrainFullColor;

    public UIGrid RewardGrid;
    public UISprite RewardsGoldIcon;
    public UILabel RewardsGoldTopic;
    public UISprite RewardsGoodsIcon;
    public UILabel RewardsGoodsTopic;
    public UISprite RewardsDiamondsIcon;
    public UILabel RewardsDiamondsTopic;

    private bool isLocomotive = false;
    

    /// <summary>
    /// These defaults only show until SetValues is called.
    /// </summary>
    private int MaxCattleInCar = 4;
    private int CurrentAmountCattleInCar = 3;

    
    // Use this for initialization
    void Start ()
    {
        // The tick stays hidden until Update finds the car full.
        TickerSprite.gameObject.SetActive(false);	
    }

    public void SetValues(int maxAmount, int currentAmount, WestModel.CurrencyType rewardType, int rewardAmount, WestModel.LivestockType type)
    {
        LocomotiveSprite.gameObject.SetActive(false);
        MaxCattleInCar = maxAmount;
        CurrentAmountCattleInCar = currentAmount;

        WestModel.GameEconomyData gameEconomyData = GameManager.instance.gameEconomyData;
        long timestamp = GameManager.instance.UtcTimeStamp;
        // The latest event at the current timestamp decides whether cars show animals or mined
        // resources.
        WestModel.RaidSiteType RaidsiteType = gameEconomyData.PosseEventData.GetLatestEvent(timestamp).RaidSiteType;

        CowSprite.gameObject.SetActive(false);
        HorseSprite.gameObject.SetActive(false);
        OreSprite.gameObject.SetActive(false);
        QuartzSprite.gameObject.SetActive(false);

       // Outside cattle battles, Cow maps to the ore sprite and Horse to the quartz sprite. Any
       // other livestock type shows none of the four sprites.
       if (RaidsiteType == WestModel.RaidSiteType.CattleBattle)
        {
            if (type == WestModel.LivestockType.Cow)
            {
                CowSprite.gameObject.SetActive(true);               
            }
            else if(type == WestModel.LivestockType.Horse)
             {
                HorseSprite.gameObject.SetActive(true);               
            }
        }
       else
        {
           if (type == WestModel.LivestockType.Cow)
            {
                OreSprite.gameObject.SetActive(true);               
            }
            else if(type == WestModel.LivestockType.Horse)
             {
                QuartzSprite.gameObject.SetActive(true);                
            }
        }

        setReward(rewardType, rewardAmount);
    }


    public void SetLocomotive(bool isLocomotive, bool isCompleted)
    {
        this.isLocomotive = isLocomotive;

        // Passing false only records the flag and changes no visuals.
        if (isLocomotive)
        {

            OreSprite.gameObject.SetActive(false);
            QuartzSprite.gameObject.SetActive(false);
            AmountCattle.gameObject.SetActive(false);
            HorseSprite.gameObject.SetActive(false);
            CowSprite.gameObject.SetActive(false);
            TickerSprite.gameObject.SetActive(false);
            RewardAmount.gameObject.SetActive(false);
            RewardSprite.gameObject.SetActive(false);
            SeparatorSprite.gameObject.SetActive(false);
            CarFillAmountBase.gameObject.SetActive(false);
            CarFillAmountIndicator.gameObject.SetActive(false);
            LocomotiveSprite.gameObject.SetActive(true);

            // The engine shows the full colour when isCompleted is true and the empty colour
            // otherwise.
            LocomotiveSprite.color = isCompleted ? TrainFullColor : TrainEmptyColor;
        }
    }

    
    void Update () 
    {        
        if (!isLocomotive)
        {
            AmountCattle.text = string.Format("{0}/{1}", CurrentAmountCattleInCar, MaxCattleInCar);
            CarFillAmountIndicator.fillDirection = UIBasicSprite.FillDirection.Horizontal;
            // The float cast avoids integer division. For example, 3/4 gives a fill of 0.75 rather
            // than 0. With a capacity of 0, any positive count divides to infinity and marks the
            // car full.
            float fillAmount = CurrentAmountCattleInCar / (float)MaxCattleInCar;
            CarFillAmountIndicator.fillAmount = fillAmount;

            // A full car hides every reward element and shows the tick instead. This is re-applied
            // every frame, not just once.
            if(fillAmount >= 1f)
            {
                RewardSprite.gameObject.SetActive(false);
                RewardAmount.gameObject.SetActive(false);
                RewardsGoldIcon.gameObject.SetActive(false);
                RewardsGoodsIcon.gameObject.SetActive(false);
                RewardsDiamondsIcon.gameObject.SetActive(false);
                TickerSprite.gameObject.SetActive(true);
            }
        }
	}    

    /// <summary>
    /// Only the icon matching the currency is switched on. Icons for other currencies keep whatever
    /// state they already had, and an unmatched currency enables none.
    /// </summary>
    private void setReward(WestModel.CurrencyType rewardType, int rewardAmount)
    {
        if(rewardType == WestModel.CurrencyType.Coins)
        {
            RewardsGoldIcon.gameObject.SetActive(true);
            RewardsGoldTopic.text = rewardAmount.ToString();
        }
        else if(rewardType == WestModel.CurrencyType.Goods)
        {
            RewardsGoodsIcon.gameObject.SetActive(true);           
            RewardsGoodsTopic.text = rewardAmount.ToString();
        }
        else if(rewardType == WestModel.CurrencyType.Diamonds)
        {
            RewardsDiamondsIcon.gameObject.SetActive(true);           
            RewardsDiamondsTopic.text = rewardAmount.ToString();
        }
        

        // Asks the NGUI grid to lay out its children again, so the newly shown icon takes its
        // place in the row.
        RewardGrid.repositionNow = true;
    }
   
}
