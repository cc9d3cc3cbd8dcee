/*
 * Shows the outcome of a raid in one of two result panels, victory or defeat, picked each time the
 * window opens. OnOpen reads the player's raid result, fills the picked panel's texts, lays out
 * one card per injured troop type in a grid and resizes the panel background to fit the rows.
 * LateUpdate then counts the reward labels up from zero over coinTime seconds, but only while
 * animateCurrency is true, and nothing in this class sets it true. The picked panel is kept in
 * resultPanel, which LateUpdate and SetOkListener read, so both rely on OnOpen having run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RaidResultUI : GUIController
{
  public Animator animator;

  public Clickable clickableBG;
  public Clickable clickableBG2;

  public VictoryAnimation victoryAnimation;
  public VictoryAnimation defeatAnimation;
  public GameObject characterCardPrefab;

  /// <summary>
  /// Local y of the first card row; each further row sits yOffset lower.
  /// </summary>
  public float CardYStart = -13.0f;
  public float xOffset;
  public float yOffset;
  /// <summary>
  /// Cards per row; it is used as a divisor in OnOpen, so it must not be zero.
  /// </summary>
  public int MaxPerRow = 10;

  private int goodsValue;
  private int coinsValue;
  private int steelValue;
  private int goodsPerHourValue;
  private int coinsPerHourValue;
  private int scoreValue;
  /// <summary>
  /// Seconds left in the count-up, counted down from coinTime each frame.
  /// </summary>
  private float coinSpeed;
  /// <summary>
  /// Set in OnOpen for raid-site results and read by LateUpdate for the wagon texts.
  /// </summary>
  private int wagonsFilled;

  private bool soundStarted;

  public float coinTime;
  public bool inTown;

  public bool animateCurrency { get; set; }

  public ResultPanel VictoryPanel;
  public ResultPanel DefeatPanel;

  private ResultPanel resultPanel;

  /// <summary>
  /// Cards from the last open, kept so the next open can destroy them before laying out new ones.
  /// </summary>
  private List<GameObject> spawnedCards = new List<GameObject>();
  /// <summary>
  /// Height removed from each panel's background by the last open, so it can be undone before
  /// trimming again.
  /// </summary>
  private Dictionary<ResultPanel, int> appliedHeightTrim = new Dictionary<ResultPanel, int>();

  public void Open(TownHUD hud, bool inTown)
  {
    this.inTown = inTown;
    Open(true, null, true);
  }

  protected override void OnOpen()
  {
    this.animateCurrency = false;
    this.soundStarted = false;

    this.goodsValue = 0;
    this.coinsValue = 0;
    this.steelValue = 0;
    this.scoreValue = 0;
    // Resetting the countdown to the full time restarts the count-up at zero.
    this.coinSpeed = this.coinTime;

    WestModel.RaidResultData raidResultData = GameManager.instance.playerModel.RaidResultData;
    WestModel.PlayerModel playerModel = GameManager.instance.playerModel;

    if (raidResultData.AttackerWon)
    {
      this.victoryAnimation.gameObject.SetActive(true);
      this.defeatAnimation.gameObject.SetActive(false);

      AudioManager.instance.PlayAmbient(AudioManager.instance.VictoryMusic, false);

      resultPanel = VictoryPanel;
      resultPanel.topic.text = LocalizationManager.GetText("LOC_RAIDRESULT_YOUWON");
      resultPanel.drawTimeIcon.enabled = true;

      WestModel.BuildingModel building = GameManager.instance.townModel.GetBuilding(WestModel.BuildingType.Saloon);
      // While the saloon still has build time left, the draw-time saving is not offered; otherwise
      // the saving, given in milliseconds, is shown formatted.
      if (building != null && building.BuildTime > 0)
        resultPanel.drawSpeedUp.text = LocalizationManager.GetText("LOC_RAIDRESULT_NO_LESSDRAWTIME");
      else
        resultPanel.drawSpeedUp.text = LocalizationManager.GetText("LOC_RAIDRESULT_LESSDRAWTIME",  Helpers.FormatTime2ofDHMS(System.TimeSpan.FromMilliseconds((double)raidResultData.BonusDrawTime))); 
    }
    else
    {
      this.victoryAnimation.gameObject.SetActive(false);
      this.defeatAnimation.gameObject.SetActive(true);

      AudioManager.instance.PlayAmbient(AudioManager.instance.DefeatMusic, false);

      resultPanel = DefeatPanel;
      resultPanel.topic.text = LocalizationManager.GetText("LOC_RAIDRESULT_YOULOST");
      resultPanel.drawTimeIcon.enabled = false;
      resultPanel.drawSpeedUp.text = string.Empty;

      // The defeat animation plays at three times normal speed; a background click raises it to
      // five.
      this.animator.speed = 3f;
    }

    // The steel row only shows once steel is unlocked for the player.
    resultPanel.SetCurrencyEnabled(WestModel.CurrencyType.Steel, playerModel.IsCurrencyUnlocked(WestModel.CurrencyType.Steel));
    SetEventHandler(resultPanel.OkButton, OnOkClick);

    // Labels start at zero so figures from an earlier raid never show before the count-up begins.
    resultPanel.goods.text = "0";
    resultPanel.coins.text = "0";
    resultPanel.steel.text = "0";
    resultPanel.goodsPerHour.text = string.Empty;
    resultPanel.coinsPerHour.text = string.Empty;
    resultPanel.score.text = "0";
    resultPanel.eventEndingIn.gameObject.SetActive(false);
    
    // For a raid site during a daily event, caught cattle can fill wagons. preAmount is the
    // livestock held before this raid and postAmount adds this raid's catch; wagonsFilled is how
    // many more wagons count as full afterwards, given the per-wagon amount and wagon count of the
    // event level.
    if (raidResultData.Target == WestModel.MapTileType.RaidSite && playerModel.DailyEventModel != null)
    {
      WestModel.RaidSiteType raidSiteType = playerModel.DailyEventModel.RaidSiteType;
      WestModel.DailyEventRewardLevelData rewardLevelData = GameManager.instance.gameEconomyData.GetDailyEventRewardData(raidSiteType).GetLevelData(playerModel.DailyEventModel.EventLevel);
      int amountPerWagon = raidResultData.AttackerCattleBonusType == WestModel.LivestockType.Cow ? rewardLevelData.CowAmountPerWagon : rewardLevelData.HorseAmountPerWagon;
      int totalWagons = raidResultData.AttackerCattleBonusType == WestModel.LivestockType.Cow ? rewardLevelData.CowWagons : rewardLevelData.HorseWagons;
      int preAmount =playerModel.DailyEventModel.Livestock.Get(raidResultData.AttackerCattleBonusType);
      int postAmount = playerModel.DailyEventModel.Livestock.Get(raidResultData.AttackerCattleBonusType) + raidResultData.AttackerCattleBonusAmount;
      int cartsPreAmount = playerModel.DailyEventModel.GetCarsFilled(preAmount, amountPerWagon, totalWagons);
      int cartsPostAmount = playerModel.DailyEventModel.GetCarsFilled(postAmount, amountPerWagon, totalWagons);
      wagonsFilled = cartsPostAmount - cartsPreAmount;

      resultPanel.SetRaidSiteResults(raidResultData.AttackerCattleBonusType, raidResultData.AttackerCattleBonusType == WestModel.LivestockType.Cow ? rewardLevelData.CowWagonRewardType : rewardLevelData.HorseWagonRewardType, wagonsFilled);
    }
    
    int backGroundTrim = 2 * (int)yOffset;
    List<WestModel.CharacterType> injuredUnitTypes = raidResultData.GetInjuredTroopTypes();
    // Rows is the card count divided by MaxPerRow, rounded up: 12 types with 10 per row give 1
    // plus 1 for the remainder, so 2 rows; no injured types give 0 rows.
    int rows = (injuredUnitTypes.Count / (MaxPerRow));
    if (injuredUnitTypes.Count % MaxPerRow > 0) rows += 1;
    float x = 0.0f;
    float startx = 0.0f;
    // Centres the first row on zero. With 3 cards and xOffset 20, startx is 30 - 10 = 20 and the
    // cards land at -20, 0 and 20. Later rows reuse startx, so they start under the first row's
    // leftmost card.
    startx = Math.Min(injuredUnitTypes.Count, (float)MaxPerRow) * xOffset / 2 - xOffset / 2;
    float y = CardYStart;

    // The null check skips cards Unity has already destroyed, for example together with their
    // parent.
    foreach (GameObject oldCard in spawnedCards)
    {
      if (oldCard != null)
        Destroy(oldCard);
    }
    spawnedCards.Clear();

    for (var index = 0; index < injuredUnitTypes.Count; index++)
    {
      WestModel.CharacterType cType = injuredUnitTypes[index];
      GameObject card = Helpers.InstantiateToParent(this.characterCardPrefab, this.resultPanel.characterCardHolder);
      spawnedCards.Add(card);
      Vector3 position = card.transform.localPosition;
      // x counts cards in the current row; reaching MaxPerRow starts a new row one yOffset lower.
      if (x >= MaxPerRow)
      {
        y -= yOffset;
        x = 0.0f;
      }

      position.y = y;
      // Added to the prefab's own local x, so any x offset it carries is kept.
      position.x += x * xOffset - startx;

      card.transform.localPosition = position;
      x++;
      PartyCard cDisplay = card.GetComponent<PartyCard>();
      cDisplay.SetType(cType, raidResultData.GetInjuredTroopAmount(cType));
    }

    // The background is sized for two rows of cards and then changes by the actual row count. With
    // yOffset 40: 0 rows shrinks it by 80, 1 row by 40, 2 rows leaves it unchanged and 3 rows
    // grows it by 40. The change from the previous open is undone first, so it is applied once.
    int previousTrim;
    if (appliedHeightTrim.TryGetValue(resultPanel, out previousTrim))
      resultPanel.BackGroundSprite.height += previousTrim;
    int heightTrim = backGroundTrim - (rows * (int)yOffset);
    resultPanel.BackGroundSprite.height -= heightTrim;
    appliedHeightTrim[resultPanel] = heightTrim;

    // The heading depends on the total number of injured troops, not on the number of types.
    if (raidResultData.GetInjuredTroopAmount() > 0)
      resultPanel.usedTroops.text = LocalizationManager.GetText("LOC_RAIDRESULT_INJUREDTROOPS");
    else
      resultPanel.usedTroops.text = LocalizationManager.GetText("LOC_RAIDRESULT_NOINJUREDTROOPS");
  }

  protected override void OnClose()
  {
    this.soundStarted = false;
    this.animateCurrency = false;
  }

  void Awake()
  {
    this.animateCurrency = false;
    this.soundStarted = false;
  }

  void LateUpdate()
  {
    // OnOpen clears animateCurrency, so the count-up waits until it is set through the public
    // property while the window is open.
    if (this.animateCurrency && this.isOpen)
    {
      WestModel.RaidResultData playerRaidResultData = GameManager.instance.playerModel.RaidResultData;
      WestModel.PlayerModel playerModel = GameManager.instance.playerModel;

      // Each sound plays once per count-up and only for a reward that is positive; steel also
      // needs to be unlocked.
      if (!this.soundStarted)
      {
        this.soundStarted = true;

        if (playerRaidResultData.AttackerBonusCoins > 0)
        {
          AudioManager.PlayEffect(AudioManager.instance.AddingCoins, false, false);
        }

        if (playerRaidResultData.AttackerBonusGoods > 0)
        {
          AudioManager.PlayEffect(AudioManager.instance.AddingGoods, false, false);
        }

        if (playerRaidResultData.AttackerBonusSteel > 0 && playerModel.IsCurrencyUnlocked(WestModel.CurrencyType.Steel))
        {
          AudioManager.PlayEffect(AudioManager.instance.AddingSteel, false, false);
        }
      }

      if (playerRaidResultData != null)
      {
        this.coinSpeed -= Time.deltaTime;
        // Each value is its total scaled by the elapsed share of coinTime. With coinTime 2 and 0.5
        // s elapsed, coinSpeed is 1.5, the share 0.25 and 1000 goods show as 250. Mathf.Lerp
        // clamps the share to 1, so once coinSpeed passes zero every value stays at its total.
        this.goodsValue = (int)Mathf.Lerp(0.0f, playerRaidResultData.AttackerBonusGoods, 1.0f - this.coinSpeed / this.coinTime);
        this.coinsValue = (int)Mathf.Lerp(0.0f, playerRaidResultData.AttackerBonusCoins, 1.0f - this.coinSpeed / this.coinTime);
        this.steelValue = (int)Mathf.Lerp(0.0f, playerRaidResultData.AttackerBonusSteel, 1.0f - this.coinSpeed / this.coinTime);

        this.goodsPerHourValue = (int)Mathf.Lerp(0.0f, playerRaidResultData.BonusGoodsPerHour, 1.0f - this.coinSpeed / this.coinTime);
        this.coinsPerHourValue = (int)Mathf.Lerp(0.0f, playerRaidResultData.BonusCoinsPerHour, 1.0f - this.coinSpeed / this.coinTime);
        this.scoreValue = (int)Mathf.Lerp(0.0f, playerRaidResultData.BonusScore, 1.0f - this.coinSpeed / this.coinTime);

        // In a raid-site result the labels show other figures: the goods label shows cattle caught
        // and the steel label the wagon reward.
        if (playerRaidResultData.Target == WestModel.MapTileType.RaidSite && playerModel.DailyEventModel != null)
        {
          // OnOpen hides eventEndingIn, so this block runs once per open and writes the event
          // countdown and the wagon text into the score label.
          if (!resultPanel.eventEndingIn.gameObject.activeSelf)
          {
            resultPanel.eventEndingIn.gameObject.SetActive(true);
            resultPanel.eventEndingIn.text = LocalizationManager.GetText("LOC_EVENT_ENDING_IN") + " " + Helpers.FormatTime2ofDHMS(System.TimeSpan.FromMilliseconds((double)playerModel.DailyEventModel.TimeAvailable));
            resultPanel.score.text = LocalizationManager.GetText("LOC_DAILY_EVENT_VICTORY_WAGON_REWARD", wagonsFilled); 
          }

          WestModel.RaidSiteType raidSiteType = playerModel.DailyEventModel.RaidSiteType;
          WestModel.DailyEventRewardLevelData rewardLevelData = GameManager.instance.gameEconomyData.GetDailyEventRewardData(raidSiteType).GetLevelData(playerModel.DailyEventModel.EventLevel);

          int attackerBonusAmount = playerRaidResultData.AttackerCattleBonusAmount;
          // Per-wagon reward for the caught livestock kind times the wagons filled; 50 per wagon
          // and 2 wagons give 100.
          int attackerWagonRewardAmount = (playerRaidResultData.AttackerCattleBonusType == WestModel.LivestockType.Cow) ? rewardLevelData.CowWagonRewardAmount * wagonsFilled : rewardLevelData.HorseWagonRewardAmount * wagonsFilled;

          this.coinsValue = (int)Mathf.Lerp(0.0f, attackerBonusAmount, 1.0f - this.coinSpeed / this.coinTime);
          this.scoreValue = (int)Mathf.Lerp(0.0f, attackerWagonRewardAmount, 1.0f - this.coinSpeed / this.coinTime);

          if ((scoreValue == playerRaidResultData.BonusScore) && (coinsValue == attackerBonusAmount))
          {
            this.animateCurrency = false;
            this.soundStarted = false;
          }

          resultPanel.goods.text = Helpers.FormatNumber(this.coinsValue);
          resultPanel.steel.text = Helpers.FormatNumber(this.scoreValue);
        }
        else
        {
          // The count-up stops once each compared value equals its total. Steel is not compared,
          // but it uses the same share, so it reaches its total on the same frame as the others.
          if ((goodsValue == playerRaidResultData.AttackerBonusGoods) && (coinsValue == playerRaidResultData.AttackerBonusCoins) && 
                (scoreValue == playerRaidResultData.BonusScore) && (coinsPerHourValue == playerRaidResultData.BonusCoinsPerHour) && 
                (goodsPerHourValue == playerRaidResultData.BonusGoodsPerHour))
          {
            this.animateCurrency = false;
            this.soundStarted = false;
          }

          resultPanel.goods.text = Helpers.FormatNumber(this.goodsValue);
          resultPanel.coins.text = Helpers.FormatNumber(this.coinsValue);
          resultPanel.steel.text = Helpers.FormatNumber(this.steelValue);

          // Per-hour rows appear only for a positive value, shown with a plus and the localized
          // per-hour unit.
          if (goodsPerHourValue > 0)
          {
            resultPanel.goodsPerHour.text = "+" + this.goodsPerHourValue + LocalizationManager.GetText("LOC_UNIT_PER_HOUR");
          }
          else
          {
            resultPanel.goodsPerHour.text = string.Empty;
          }

          if (coinsPerHourValue > 0)
          {
            resultPanel.coinsPerHour.text = "+" + this.coinsPerHourValue + LocalizationManager.GetText("LOC_UNIT_PER_HOUR");
          }
          else
          {
            resultPanel.coinsPerHour.text = string.Empty;
          }

          resultPanel.score.text = Helpers.FormatNumber(this.scoreValue);
        }
      }
    }
  }

  protected override void Start()
  {
    base.Start();
    this.clickableBG.SupressAudio = true;
    this.clickableBG2.SupressAudio = true;
    SetEventHandler(this.clickableBG, this.onBGClick);
    SetEventHandler(this.clickableBG2, this.onBGClick);

    // Closes at startup so the window stays hidden until Open is called.
    Close(false, null, true);
  }

  /// <summary>
  /// Clearing both flags first keeps the count-up from resuming when the window is opened again.
  /// </summary>
  public void CloseMenu()
  {
    this.soundStarted = false;
    this.animateCurrency = false;
    Close(true, null, true);
  }

  public void OnOkClick(GUIEventTarget target, string type)
  {
    this.CloseMenu();
  }

  public void onBGClick(GUIEventTarget target, string type)
  {
    this.animator.speed = 5f;
  }

  public void SetOkListener(GUIEventHandler okHandler)
  {
    // Closes the window, then calls okHandler if one was given. resultPanel is only set by OnOpen,
    // which also assigns a handler to this button.
    SetEventHandler(this.resultPanel.OkButton, (GUIEventTarget t, string e) =>
    {
      Close(true, null, true);
      if (okHandler != null)
      {
        okHandler(t, e);
      }
    });
  }
}
