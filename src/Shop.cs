/*
 * A building shop popup with three tabs of cards. Start binds the close and tab targets,
 * subscribes to town changes so the tab badges stay current, and renders one preview texture per
 * shopTextures entry, once and only outside visit mode. Each tab switch destroys the current cards
 * and builds a fresh set from a fixed building list for that tab (the third tab also gets guard
 * cards), sorts available cards first and lays them out in a row. Clicking a card asks TownManager
 * to place the building, then either closes the shop or shows a HUD message for the failure. While
 * the tutorial runs, switching tabs, closing and unavailable building cards are blocked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pairs a building type with the UITexture that receives its rendered preview; being serializable,
/// the list can be filled in the inspector.
/// </summary>
[Serializable]
public class ShopTexture
{
    public WestModel.BuildingType BuildingType;
    public UITexture BuildingTexture;
}

public class Shop : PopupController
{
    public GUIEventTarget ClickableDarken, ClickableClose;
    public UIDragScrollView ContentPanel;
    public GUIEventTarget[] ClickableTab1, ClickableTab2, ClickableTab3;
    public GameObject Tab1, Tab2, Tab3;
    public GameObject[] Tab1Notification;
    public GameObject[] Tab2Notification;
    public GameObject[] Tab3Notification;
    public UILabel[] Tab1NotificationAmount;
    public UILabel[] Tab2NotificationAmount;
    public UILabel[] Tab3NotificationAmount;
    /// <summary>
    /// Local position of the first card. Each next card sits cardSpacing further along x.
    /// </summary>
    public Vector3 cardPosition = new Vector3(0f, 0f, 0f);
    private static float cardSpacing = 265f;
    public GameObject ShopCardPrefab;
    public GameObject modelRenderer;
    /// <summary>
    /// GetShopTexture searches this list from the start and returns the first entry whose type
    /// matches, so a duplicated type after the first is never returned.
    /// </summary>
    public List<ShopTexture> shopTextures;

    public int CurrentTab { get; set; }

    /// <summary>
    /// Null before the first SetShopCards call and again after ClearCards.
    /// </summary>
    private List<ShopCard> cards;

    /// <summary>
    /// Makes sure the building previews are rendered at most once per instance.
    /// </summary>
    private bool PicsLoaded;

    void Awake()
    {
        PicsLoaded = false;
    }

    protected override void Start()
    {
        // Without a GameManager, Start returns before base.Start. No handlers are bound and the
        // popup is not closed.
        if (GameManager.instance == null)
        {
            return;
        }
        base.Start();
        // OnDestroy removes this subscription again, with the same GameManager check.
        GameManager.instance.playerModel.Town.Changed += HandleChanged;
        SetEventHandler(ClickableDarken, OnClickClose);
        SetEventHandler(ClickableClose, OnClickClose);
        for (int i = 0; i < ClickableTab1.Length; i++)
        {
            SetEventHandler(ClickableTab1[i], OnClickTab1);
        }
        for (int i = 0; i < ClickableTab2.Length; i++)
        {
            SetEventHandler(ClickableTab2[i], OnClickTab2);
        }
        for (int i = 0; i < ClickableTab3.Length; i++)
        {
            SetEventHandler(ClickableTab3[i], OnClickTab3);
        }
        // Previews are built only when not visiting another town. Otherwise PicsLoaded stays false
        // and the previews stay empty.
        if ((PicsLoaded == false) && (GameManager.instance.modelManager.VisitMode == BaseModel.VisitMode.None))
        {
            PicsLoaded = true;
            CreateBuildingTextures();
        }


        Close(false);
    }

    /// <summary>
    /// Destroys each preview that holds a Texture2D. Other texture types give null from the as cast
    /// and are skipped. The reference is cleared before Destroy, so the UITexture never points at a
    /// destroyed texture.
    /// </summary>
    public void ReleaseBuildingTextures()
    {
        for (int i = 0; i < shopTextures.Count; i++)
        {
            Texture2D tex = shopTextures[i].BuildingTexture.mainTexture as Texture2D;
            if (tex != null)
            {
                shopTextures[i].BuildingTexture.mainTexture = null;
                Destroy(tex);
            }
        }
    }

    /// <summary>
    /// For each entry, takes the prefab for the GfxLevel of the building's level-1 data, creates a
    /// renderer instance and has it draw into that entry's UITexture. Instances are placed at x =
    /// 2500 + i * 400, so entry 2 sits at 3300 and no two share a position.
    /// </summary>
    public void CreateBuildingTextures()
    {
        float itemPadding = 400;
        float XPos = 2500;
        for (int i = 0; i < shopTextures.Count; i++)
        {
            var visData = TownManager.instance.townView.GetBuildingVisualizationData(shopTextures[i].BuildingType);
            var prefab = visData.GetLevelPrefab(GameManager.instance.gameEconomyData.GetBuildingData(shopTextures[i].BuildingType).GetLevelData(1).GfxLevel,0);
            GameObject model = (GameObject)GameObject.Instantiate(modelRenderer);
            model.transform.localPosition = new Vector3(XPos + i * itemPadding, 0, 0);
            model.SetActive(true);
            TextureRenderer textureRenderer = model.GetComponent<TextureRenderer>();
            textureRenderer.SetTexture(prefab, shopTextures[i].BuildingTexture, new Vector3(5, 5, 5), new Vector3(0, -62, -80), new Vector3(15, 230, 15));
        }
    }


    /// <summary>
    /// Returns null when no entry matches; callers pass that null on, or skip the card.
    /// </summary>
    public UITexture GetShopTexture(WestModel.BuildingType buildingType)
    {
        for (int i = 0; i < shopTextures.Count; i++)
        {
            if (shopTextures[i].BuildingType == buildingType)
            {
                return shopTextures[i].BuildingTexture;
            }
        }
        return null;
    }
    public void OnDestroy()
    {
        if (GameManager.instance == null)
        {
            return;
        }
        GameManager.instance.playerModel.Town.Changed -= HandleChanged;
    }

    /// <summary>
    /// Any change on the town model recomputes all three badges, whatever property changed.
    /// </summary>
    private void HandleChanged(BaseModel.ModelObject model, string changed, object args)
    {
        SetNotifications();
    }

    /// <summary>
    /// The third tab's count is available guards plus the index-2 buildings. Each badge is shown
    /// only when its count is above zero. The amount text is written only then, so hidden badges
    /// may keep old numbers.
    /// </summary>
    public void SetNotifications()
    {
        int count = TownManager.instance.playerModel.Town.GetAvailableGuardAmount() + GetAvailableBuildingAmount(2);
        if (count > 0)
        {
            for (int i = 0; i < Tab3Notification.Length; i++)
            {
                Tab3Notification[i].SetActive(true);
            }
            for (int i = 0; i < Tab3NotificationAmount.Length; i++)
            {
                Tab3NotificationAmount[i].text = count.ToString();
            }
        }
        else
        {
            for (int i = 0; i < Tab3Notification.Length; i++)
            {
                Tab3Notification[i].SetActive(false);
            }
        }

        int count1 = GetAvailableBuildingAmount(0);

        if (count1 > 0)
        {
            for (int i = 0; i < Tab1Notification.Length; i++)
            {
                Tab1Notification[i].SetActive(true);
            }
            for (int i = 0; i < Tab1NotificationAmount.Length; i++)
            {
                Tab1NotificationAmount[i].text = count1.ToString();
            }
        }
        else
        {
            for (int i = 0; i < Tab1Notification.Length; i++)
            {
                Tab1Notification[i].SetActive(false);
            }
        }

        int count2 = GetAvailableBuildingAmount(1);

        if (count2 > 0)
        {
            for (int i = 0; i < Tab2Notification.Length; i++)
            {
                Tab2Notification[i].SetActive(true);
            }
            for (int i = 0; i < Tab2NotificationAmount.Length; i++)
            {
                Tab2NotificationAmount[i].text = count2.ToString();
            }
        }
        else
        {
            for (int i = 0; i < Tab2Notification.Length; i++)
            {
                Tab2Notification[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sums, for the town's current dependency level, how many more of each listed type may still
    /// be built. If the limit is 3 Farms and 1 is built, Farms add 2; with 4 built they add 0,
    /// never a negative amount.
    /// </summary>
    public int GetAvailableBuildingAmount(int index)
    {
        WestModel.BuildingDependencyLevelData dependencyLevelData = null;
        GameManager gm = GameManager.instance;
        int dependencyLevel = gm.playerModel.Town.GetBuildingDependencyLevel();
        dependencyLevelData = gm.gameEconomyData.BuildingDependencyData.GetLevelData(dependencyLevel);

        List<WestModel.BuildingType> specialBuildingTypes = new List<WestModel.BuildingType>();
        if (index == 0)
        {
            specialBuildingTypes.Add(WestModel.BuildingType.Barn);
            specialBuildingTypes.Add(WestModel.BuildingType.Bank);
            specialBuildingTypes.Add(WestModel.BuildingType.Farm);
            specialBuildingTypes.Add(WestModel.BuildingType.ProspectorsCabin);
            specialBuildingTypes.Add(WestModel.BuildingType.Furnace);
            specialBuildingTypes.Add(WestModel.BuildingType.SteelStorage);
            // Seasonal vanity items count only once unlocked, matching the cards that tab 0 shows.
            if (GameManager.instance.playerModel.IsVanityItemUnlocked(WestModel.BuildingType.Pumpkin))
            {
                specialBuildingTypes.Add(WestModel.BuildingType.Pumpkin);
            }
            if (GameManager.instance.playerModel.IsVanityItemUnlocked(WestModel.BuildingType.XmasTree))
            {
                specialBuildingTypes.Add(WestModel.BuildingType.XmasTree);
            }
        }
        else if (index == 1 && (gm.playerModel.GetTutorialStep() > 5 || gm.playerModel.GetTutorialStep() == -1))
        {
            specialBuildingTypes.Add(WestModel.BuildingType.PonyExpress);
            specialBuildingTypes.Add(WestModel.BuildingType.MedicineWagon);
            specialBuildingTypes.Add(WestModel.BuildingType.Saloon);
            specialBuildingTypes.Add(WestModel.BuildingType.Camp);
            specialBuildingTypes.Add(WestModel.BuildingType.Fort);
        }
        else if (gm.playerModel.GetTutorialStep() == 16)
        {
            specialBuildingTypes.Add(WestModel.BuildingType.PonyExpress);
        }
        else if (index == 2)
        {
            specialBuildingTypes.Add(WestModel.BuildingType.Mine);
            specialBuildingTypes.Add(WestModel.BuildingType.MudPit);
        }

        int amount = 0;
        for (int i = 0; i < dependencyLevelData.BuildingAmountData.Count; i++)
        {
            WestModel.BuildingAmountData data = dependencyLevelData.BuildingAmountData[i];
            // Entries with a zero limit and types outside the tab's list are skipped.
            if (data.Amount > 0)
            {
                if (specialBuildingTypes.Contains(data.Type) == false)
                {
                    continue;
                }
                int current = gm.playerModel.Town.GetBuildingAmount(data.Type);
                if (data.Amount - current > 0)
                {
                    amount += (data.Amount - current);
                }
            }
        }
        return amount;
    }

    /// <summary>
    /// Walks the cards in order and waits frame by frame until each card's preview has a
    /// mainTexture before assigning it. Cards without a preview entry are skipped.
    /// </summary>
    public IEnumerator RefreshTextures()
    {
        if (cards == null)
        {
            yield break;
        }
        for (int i = 0; i < cards.Count; i++)
        {
            UITexture tex = GetShopTexture(cards[i].GetBuildingType());
            if (tex == null)
            {
                continue;
            }
            while (tex.mainTexture == null)
            {
                yield return null;
            }
            cards[i].SetTexture(tex);
        }
    }

    /// <summary>
    /// While the tutorial runs, only the current tab may be activated again. An index outside 0 to
    /// 2 leaves the tab objects as they are but still stores it and builds an empty card list.
    /// </summary>
    protected void ActivateTab(int index)
    {
        if ((TutorialLogic.instance.Running == true) && (index != CurrentTab))
        {
            return;
        }
        switch (index)
        {
            case 0:
                Tab1.SetActive(true);
                Tab2.SetActive(false);
                Tab3.SetActive(false);
                break;
            case 1:
                Tab1.SetActive(false);
                Tab2.SetActive(true);
                Tab3.SetActive(false);
                break;
            case 2:
                Tab1.SetActive(false);
                Tab2.SetActive(false);
                Tab3.SetActive(true);
                break;
        }
        CurrentTab = index;
        SetShopCards(index);
    }

    protected void OnClickTab1(GUIEventTarget target, string eventType)
    {
        ActivateTab(0);
    }

    protected void OnClickTab2(GUIEventTarget target, string eventType)
    {
        ActivateTab(1);
    }

    protected void OnClickTab3(GUIEventTarget target, string eventType)
    {
        ActivateTab(2);
    }

    protected void OnClickClose(GUIEventTarget target, string eventType)
    {
        if (TutorialLogic.instance.Running)
        {
            return;
        }
        Close(true);
    }

    /// <summary>
    /// Recomputes the badges and rebuilds the current tab's cards on every open, so the cards
    /// reflect the town at that moment. The scroll view is disabled while the tutorial runs.
    /// </summary>
    protected override void OnOpen()
    {
        SetNotifications();
        ActivateTab(CurrentTab);
        gameObject.SetActive(true);
        ContentPanel.scrollView.ResetPosition();
        ContentPanel.scrollView.enabled = !TutorialLogic.instance.Running;
    }

    /// <summary>
    /// Destroys every card object and resets the list to null; it does nothing when no cards exist.
    /// </summary>
    public void ClearCards()
    {
        if (cards != null)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                Destroy(cards[i].gameObject);
            }
            cards = null;
        }
    }

    /// <summary>
    /// Always starts from an empty list, so cards from the previous tab never remain.
    /// </summary>
    protected void SetShopCards(int TabId)
    {
        ClearCards();
        cards = new List<ShopCard>();
        var buildingTypes = new List<WestModel.BuildingType>();
        switch (TabId)
        {
            case 0:
                buildingTypes.Add(WestModel.BuildingType.Barn);
                buildingTypes.Add(WestModel.BuildingType.Bank);
                buildingTypes.Add(WestModel.BuildingType.Farm);
                buildingTypes.Add(WestModel.BuildingType.ProspectorsCabin);
                buildingTypes.Add(WestModel.BuildingType.Furnace);
                buildingTypes.Add(WestModel.BuildingType.SteelStorage);
                if (GameManager.instance.playerModel.IsVanityItemUnlocked(WestModel.BuildingType.Pumpkin))
                {
                    buildingTypes.Add(WestModel.BuildingType.Pumpkin);
                }
                if (GameManager.instance.playerModel.IsVanityItemUnlocked(WestModel.BuildingType.XmasTree))
                {
                    buildingTypes.Add(WestModel.BuildingType.XmasTree);
                }
                AddBuildingCards(buildingTypes);
                break;
            case 1:
                buildingTypes.Add(WestModel.BuildingType.PonyExpress);
                buildingTypes.Add(WestModel.BuildingType.MedicineWagon);
                buildingTypes.Add(WestModel.BuildingType.Saloon);
                buildingTypes.Add(WestModel.BuildingType.Camp);
                buildingTypes.Add(WestModel.BuildingType.Fort);
                AddBuildingCards(buildingTypes);
                break;
            case 2:
                buildingTypes.Add(WestModel.BuildingType.Mine);
                buildingTypes.Add(WestModel.BuildingType.MudPit);
                AddBuildingCards(buildingTypes);
                AddGuardCards();
                break;
        }
        // sort so that available cards are first
        cards.Sort(delegate(ShopCard a, ShopCard b) {
            // bool.CompareTo ranks true above false, and comparing b with a gives descending
            // order. List.Sort is not stable, so cards with equal availability may not keep the
            // order in which they were added.
            return b.IsAvailable.CompareTo(a.IsAvailable);
        });
        // set card positions
        for (int i = 0; i < cards.Count; i++)
        {
            // Card i goes at cardPosition.x + 265 * i, so card 3 is 795 to the right of the first.
            Vector3 cardPos = cardPosition;
            cardPos.x += cardSpacing * i;
            cards[i].transform.localPosition = cardPos;
        }
        ContentPanel.scrollView.ResetPosition();
    }

    /// <summary>
    /// Both the card root and its buy button are bound to the same handler. The handler then finds
    /// the ShopCard on the target or on the target's parent.
    /// </summary>
    protected void AddBuildingCards(List<WestModel.BuildingType> buildings)
    {
        for (int i = 0; i < buildings.Count; i++)
        {
            GameObject card = Helpers.InstantiateToParent(ShopCardPrefab, ContentPanel.gameObject);
            Clickable click = card.GetComponent<Clickable>();
            SetEventHandler(click, OnClickBuildingCard);
            ShopCard ShopCard = card.GetComponent<ShopCard>();
            ShopCard.SetBuildingType(buildings[i], Helpers.GetImageName(buildings[i]), GetShopTexture(buildings[i]));
            click = ShopCard.buyButton.GetComponent<Clickable>();
            SetEventHandler(click, OnClickBuildingCard);
            cards.Add(ShopCard);
        }
    }

    protected void AddGuardCards()
    {
        for (int i = 0; i < GameManager.instance.gameEconomyData.CharacterData.Count; i++)
        {
            var cData = GameManager.instance.gameEconomyData.CharacterData[i];
            // Adds a card for each guard character in the economy data, skipping outlaw guards, in
            // list order.
            if ((cData.IsGuard() == true) && (cData.IsOutlawGuard() == false))
            {
                GameObject card = Helpers.InstantiateToParent(ShopCardPrefab, ContentPanel.gameObject);
                Clickable click = card.GetComponent<Clickable>();
                SetEventHandler(click, OnClickGuardCard);
                ShopCard ShopCard = card.GetComponent<ShopCard>();
                ShopCard.SetGuardType(cData.Type, Helpers.GetImageName(cData.Type));
                click = ShopCard.buyButton.GetComponent<Clickable>();
                SetEventHandler(click, OnClickGuardCard);
                cards.Add(ShopCard);
            }
        }
    }

    /// <summary>
    /// Maps the guard type to its building and places that building. When the card is available,
    /// the popup closes whatever PlaceBuilding returns, after any failure message has been set.
    /// </summary>
    protected void OnClickGuardCard(GUIEventTarget target, string eventType)
    {
        ShopCard card = target.GetComponent<ShopCard>();
        if (card == null)
        {
            // A click on the buy button has no ShopCard on the target itself, so the card is read
            // from the button's parent.
            card = target.transform.parent.GetComponent<ShopCard>();
        }
        if (card.IsAvailable)
        {
            var gameEconomyData = GameManager.instance.gameEconomyData;
            TownHUD hud = TownManager.instance.townView.hud;
            var result = TownManager.instance.PlaceBuilding(gameEconomyData.GetBuildingForGuard(card.GetGuardType()));
            if (result == WestModel.DrillModelResult.OK)
            {
                GameManager.instance.NotifyClick(target, "shop-card");
                Close(true);
            }
            else if (result == WestModel.DrillModelResult.NotEnoughCurrency)
            {
                hud.SetNotification("LOC_NOT_ENOUGH_CURRENCY_TO_BUY", 4);
            }
            else if (result == WestModel.DrillModelResult.AlreadyMaxAmount)
            {
                hud.SetNotification("LOC_ALREADY_MAX_AMOUNT_BUILDING", 4);
            }
            else if (result == WestModel.DrillModelResult.NoFreeCarpenters)
            {
                hud.SetNotification("LOC_NO_FREE_CARPENTERS", 4);
            }
            Close(true);
        }
        else
        {
            // An unavailable guard card is treated as one already at its maximum amount.
            TownManager.instance.townView.hud.SetNotification("LOC_ALREADY_MAX_AMOUNT_GUARD", 4);
        }
    }

    /// <summary>
    /// Unlike guard cards, the shop closes only on OK. Results other than the three listed ones
    /// show no message.
    /// </summary>
    protected void OnClickBuildingCard(GUIEventTarget target, string eventType)
    {
        ShopCard card = target.GetComponent<ShopCard>();
        if (card == null)
        {
            card = target.transform.parent.GetComponent<ShopCard>();
        }
        // Outside the tutorial, unavailable cards still try placement, and the result returned by
        // PlaceBuilding picks the message.
        if (TutorialLogic.instance.Running && card.IsAvailable == false)
        {
            return;
        }
        WestModel.BuildingType buildingType = card.GetBuildingType();
        TownHUD hud = TownManager.instance.townView.hud;
        var result = TownManager.instance.PlaceBuilding(buildingType);
        if (result == WestModel.DrillModelResult.OK)
        {
            GameManager.instance.NotifyClick(target, "shop-card");
            Close(true);
        }
        else if (result == WestModel.DrillModelResult.NotEnoughCurrency)
        {
            hud.SetNotification("LOC_NOT_ENOUGH_CURRENCY_TO_BUY", 4);
        }
        else if (result == WestModel.DrillModelResult.AlreadyMaxAmount)
        {
            hud.SetNotification("LOC_ALREADY_MAX_AMOUNT_BUILDING", 4);
        }
        else if (result == WestModel.DrillModelResult.NoFreeCarpenters)
        {
            hud.SetNotification("LOC_NO_FREE_CARPENTERS", 4);
        }
    }

    /// <summary>
    /// Logs and closes with no tutorial check.
    /// </summary>
    protected void OnClickDarken(GUIEventTarget target, string eventType)
    {
        DrillLog.Log("Shop.OnClickDarken");
        Close(true);
    }
}
