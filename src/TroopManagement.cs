/*
 * Runs the troop management screen: a scrollable grid in which each column is one card name under
 * a title and each row one rank, shown as an owned card item or a teaser. OnOpen sizes the clip
 * region, builds the grid for CurrentTab and refreshes counts; Close destroys the whole grid.
 * Troop changes in the player model refresh counts and badges unless a merge is running, and
 * orientation changes rebuild the grid over the next two frames. Each frame LateUpdate limits
 * upward scrolling, scrolls the table texture with the content and turns off dragging along any
 * axis that fits on screen.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using WestModel;

public class TroopManagement : GUIController
{
	public Camera TroopManagementCamera;
	public GameObject TableObject;
	public GameObject RecruitPrefab;
	public GameObject TextureContainer;
	public GameObject TexturePrefab;
	public GameObject CardBGPrefab;

    public GameObject CenterOffSet;
	public GameObject Center;

    public UIScrollView CardContainer;
    public GameObject CardPrefab;
    public GameObject TitlePrefab;
    public GameObject TeaserPrefab;
	
    public string NormalButtonName;
    public string SelectedButtonName;

	public GameObject TutorialArrow;

    /// <summary>
    /// The item and teaser lists are filled in step, so index i in both refers to the same card,
    /// which UpdateAmounts relies on. All three lists are null after ClearCards.
    /// </summary>
    private List<TroopCardItem> troopCardItems;
    private List<TroopCardTitle> troopCardTitles;
    private List<TroopCardTeaser> troopCardTeasers;
    
	public int CurrentTab { get; set; }
	/// <summary>
	/// While set, model change refreshes are ignored, and the card items ignore info clicks.
	/// </summary>
	public bool MergeInProgress { get; set; }
	
	public float StartTitleVertical = 50;
    public float SpacingCardVertical = 400;
    public float StartCardVertical = 150;
    public float SpacingHorizontal = 290;

    public float BottomSpace = 120;

    private PlayerModel player;

	public float minZoom = 0.5f;
	/// <summary>
	/// Upper bound for the grid scale chosen by AdjustZoom.
	/// </summary>
	public float maxZoom = 0.5f;
	/// <summary>
	/// UpdateTable divides by this to set the tiling and offset of the table texture.
	/// </summary>
	protected float zoomLevel = 0.5f;
	/// <summary>
	/// Panel position after the last scroll reset; LateUpdate and UpdateTable measure scroll
	/// offsets from it.
	/// </summary>
	protected Vector3 topLeftPos;
	protected Material tableMaterial;

    public GameObject CardParent;
    public GameObject CornerMin;
    public GameObject CornerMax;

    /// <summary>
    /// Unscaled size of the built grid, set at the end of CreateCards and read by AdjustZoom and
    /// AdjustContentSize.
    /// </summary>
    protected float cardsWidth;
    protected float cardsHeight;

    protected BuildingModel saloon;
	/// <summary>
	/// The clip region covers the screen in UI units, i.e. pixels divided by the pixel ratio. Work
	/// happens only when it differs from the current region, so repeated calls on an unchanged
	/// screen do nothing.
	/// </summary>
	protected void AdjustClipRegion()
	{
		Vector4 cr = new Vector4(0, 0, Screen.width / Helpers.GetPixelRatio(), Screen.height / Helpers.GetPixelRatio());
		if(CardContainer.panel.baseClipRegion != cr) 
		{
			AdjustContentSize();
			CardContainer.panel.baseClipRegion = cr;
			CardContainer.RestrictWithinBounds(false);
			
			// adjust the table's size to fill the whole screen
			float maxDimension = Mathf.Max(cr.z, cr.w);
			// The table becomes a square with the larger screen side, flipped by the negative y
			// scale, and shifted to stay over the screen; e.g. 1024 by 768 gives a 1024 square
			// moved by (0, -128).
			TableObject.transform.localPosition = new Vector3((maxDimension - cr.z) * 0.5f, (cr.w - maxDimension) * 0.5f, 1);
			TableObject.transform.localScale = new Vector3(maxDimension, -maxDimension, 1);
		}
	}

	/// <summary>
	/// Puts CornerMax at CornerMin plus the scaled grid size, with BottomSpace added to the height,
	/// but never less than the screen, so the scroll bounds always span at least one full screen.
	/// </summary>
	protected void AdjustContentSize()
	{
        AdjustZoom();

	    float rightWidth = cardsWidth * CardParent.transform.localScale.x;
	    float width = Mathf.Max(Screen.width / Helpers.GetPixelRatio(), rightWidth);
	    float bottomHeight = cardsHeight * CardParent.transform.localScale.y + BottomSpace;
        float height = Mathf.Max(Screen.height / Helpers.GetPixelRatio(), bottomHeight);

        Vector3 offset = new Vector3(width, -height);
        CornerMax.transform.localPosition = CornerMin.transform.localPosition + offset;
	}

    protected void AdjustZoom()
    {
        // The scale is the larger of the width fit and the height fit, each capped at maxZoom, so,
        // unless the cap applies, the grid fits one axis and scrolls along the other. E.g. a 1000
        // unit wide screen over a 2000 unit grid gives 0.5, which beats a height fit of 0.3.
        float widthScale = Mathf.Min(Screen.width / Helpers.GetPixelRatio() / cardsWidth, maxZoom);
        float heightScale = Mathf.Min((Screen.height / Helpers.GetPixelRatio() - BottomSpace) / cardsHeight, maxZoom);
        float scale = Mathf.Max(widthScale, heightScale);

        CardParent.transform.localScale = new Vector3(scale, scale, scale);
    }

	/// <summary>
	/// Subscribes to player model and orientation events, which OnDestroy removes again, then
	/// closes at once so the screen starts hidden.
	/// </summary>
	protected override void Start()
	{
		if(GameManager.instance == null)
			return;
		
		GameManager.instance.playerModel.Changed += HandleChanged;
		
		GameManager.instance.OnOrientationChange += HandleOnOrientationChange;
        base.Start();

		Close(false, null, true);
	}

	public void HandleOnOrientationChange (ScreenOrientation changed, object args)
	{
		// Only an active object can start the coroutine; a closed screen picks up the new size on
		// its next OnOpen.
		if (gameObject.activeInHierarchy) 
		{
			StartCoroutine(DoOrientationChange());
		}
	}

	/// <summary>
	/// Resizing and rebuilding each wait one more frame; CurrentTab is read only when the rebuild
	/// runs.
	/// </summary>
	protected IEnumerator DoOrientationChange()
	{
		yield return 0;
		AdjustClipRegion ();
		yield return 0;
		CreateCards(CurrentTab);
	}

	public void OnDestroy()
	{
		if(GameManager.instance == null)
			return;
		
		GameManager.instance.playerModel.Changed -= HandleChanged;
		GameManager.instance.OnOrientationChange -= HandleOnOrientationChange;
    }
	
	/// <summary>
	/// Ignored entirely while MergeInProgress is set; of all changes, only "troops" refreshes the
	/// counts.
	/// </summary>
	private void HandleChanged(BaseModel.ModelObject model, string changed, object args)
	{
		if (MergeInProgress)
			return;
			
		if(changed == "troops")
		{
			UpdateAmounts();
		}
	}
	
	public void UpdateAmounts()
	{
		// Does nothing while closed. For each item, zero owned copies shows the teaser at the same
		// index in its place; otherwise the item shows with a fresh count. Afterwards every title
		// rechecks its badge.
		if(!isOpen)
			return;

		///Hide Cards with 0 Troops
		if(troopCardItems != null)
		{
			for (int i = 0; i < troopCardItems.Count; i++) 
			{		
				TroopCardItem item = troopCardItems[i];
		        int amount = player.Troops.GetCardAmount(item.CardId);
		        if(amount == 0)
		        {
		            troopCardTeasers[i].gameObject.SetActive(true);
		            troopCardItems[i].gameObject.SetActive(false);
		        }
		        else
		        {
		            troopCardTeasers[i].gameObject.SetActive(false);
		            troopCardItems[i].gameObject.SetActive(true);
		            // During the card-merge tutorial step the rank 1 Gunslinger gets three fake
		            // copies, so its count and merge badge include them.
		            if(TutorialLogic.instance !=null && TutorialLogic.instance.Running
		               && TutorialLogic.instance.Allow("card-merge") && item.CardId == CardData.GetId(CardName.Gunslinger, 1))
		            {
		                troopCardItems[i].UpdateAmount(3);
		            }
		            else
		            {
						troopCardItems[i].UpdateAmount();
					}
		        }
		    }
		}
		if(troopCardTitles != null)
		{
			for (int i = 0; i < troopCardTitles.Count; i++) 
			{		
				troopCardTitles[i].UpdateNotification();
		    }
		}
	}
	
	/// <summary>
	/// Moves the tutorial arrow onto the first item whose id matches the name and rank, 130 units
	/// right and 16 down and turned -90 degrees; with no grid or no match the arrow stays where it
	/// is.
	/// </summary>
	public void SetTutorialArrow(CardName cardName, int rank)
	{
		//Find Troop in List
		if(troopCardItems != null)
		{
			for (int i = 0; i < troopCardItems.Count; i++) 
			{		
				if(troopCardItems[i].CardId == CardData.GetId(cardName, rank))
				{
					//found
					TutorialArrow.transform.parent = troopCardItems[i].gameObject.transform;
		            TutorialArrow.transform.localPosition = new Vector3(130, -16, 0);
		            TutorialArrow.transform.localEulerAngles = new Vector3(0, 0, -90);
		            break;
		        }
		    }
		}
	}
	
	//Card specific stuff
	protected override void OnOpen()
	{
		// Order matters: the table material must exist before any UpdateTable call, player must be
		// set before CreateCards reads the saloon level, and UpdateAmounts runs last over the
		// newly built lists.
		tableMaterial = TableObject.GetComponent<MeshRenderer>().material;
		AdjustClipRegion();
		player = GameManager.instance.playerModel;

		gameObject.SetActive(true);
		CreateCards(CurrentTab);
		UpdateAmounts();
	}
    
	protected override void OnClose()
	{
        // player is only set while the screen is open; OnOpen sets it again.
        player = null;
    }

    /// <summary>
    /// Rebuilds the whole grid for a tab. Tab 0 shows the town cards. Tab 1 shows everything else, and
    /// hides Wranglers and Bigfoot until the player owns one.
    /// </summary>
    public void CreateCards(int tabIndex)
    {
        this.CurrentTab = tabIndex;

        ClearCards();

        var gameEconomyData = GameManager.instance.gameEconomyData;
        List<CardData> cardDataList = new List<CardData>();

        // Ownership is found by scanning every card the player holds for the character type,
        // whatever its rank.
        bool wrangler = false;
        bool bigfoot = false;

        for (int i = 0; i < GameManager.instance.playerModel.Troops.Cards.Count; i++)
        {
            TroopCard tc = GameManager.instance.playerModel.Troops.Cards[i];
            if(tc.CardData.CharacterType == CharacterType.Wrangler)
                wrangler = true;
            if(tc.CardData.CharacterType == CharacterType.Bigfoot)
                bigfoot = true;
        }

        for (int i = 0; i < gameEconomyData.CardData.Count; ++i)
		{
			CardData cardData = gameEconomyData.CardData[i];

			// Instant cards never appear; a tab other than 0 or 1 leaves the list empty, and the
			// grid stays empty.
			if(cardData.IsInstantCard())
				continue;

			if(CurrentTab == 0)
			{
				if(cardData.CharacterType == CharacterType.None)
				{
					cardDataList.Add (cardData);
				}
			}
            else if(CurrentTab == 1)
            {
                if(cardData.CharacterType != CharacterType.None)
                {
                    if(wrangler || cardData.CharacterType != CharacterType.Wrangler)
                    {
                        if(bigfoot || cardData.CharacterType != CharacterType.Bigfoot)
                        {
                            cardDataList.Add (cardData);    
                        }    
                    }
                }
            }
        } 

        // Cards are ordered by the ManagementOrder and then the SaloonLevelUnlock of their name's
        // rank 1 entry, then by name, then by rank. All ranks of a name share the first two keys,
        // so each name forms one run from rank 1 up, which the column layout below depends on.
        cardDataList.Sort(delegate(CardData first, CardData second) 
		{
            int firstOrder = gameEconomyData.GetCardData(CardData.GetId(first.Name, 1)).ManagementOrder;
            int secondOrder = gameEconomyData.GetCardData(CardData.GetId(second.Name, 1)).ManagementOrder;
			int result = firstOrder.CompareTo(secondOrder);
			if(result != 0)
			{
				return result;
			}

            int firstUnlockLevel = gameEconomyData.GetCardData(CardData.GetId(first.Name, 1)).SaloonLevelUnlock;
            int secondUnlockLevel = gameEconomyData.GetCardData(CardData.GetId(second.Name, 1)).SaloonLevelUnlock;
			result = firstUnlockLevel.CompareTo(secondUnlockLevel);
			if(result != 0)
			{
				return result;
			}

			result = first.Name.CompareTo(second.Name);
			if(result != 0)
			{
				return result;
			}
			
			return first.Rank.CompareTo(second.Rank);
		});

        troopCardTitles = new List<TroopCardTitle>();
        troopCardItems = new List<TroopCardItem>();
        troopCardTeasers = new List<TroopCardTeaser>();

        // column counts the names placed so far, starting at 0, so the first title lands in column
        // 1 at x = 0.5 * SpacingHorizontal; row restarts at 0 for each new name.
        int saloonLevel = player.Town.GetBuilding(BuildingType.Saloon).Level;
        bool foundUnknown = false;
        CardName currentCardName = CardName.None;
        int column = 0;
        int row = 0;
        int maxRows = 0;

        for (int i = 0; i < cardDataList.Count; i++)
        {
            var card = cardDataList[i];

            // Once a locked, unowned rank 1 card has been placed, the loop ends at once if no
            // Bigfoot is owned; otherwise only Bigfoot cards are still placed.
            if(foundUnknown)
            {
                if (!bigfoot)
                {
                    break;
                }
                if (card.Name != CardName.Bigfoot)
                {
                    continue;
                }
            }
            if (currentCardName != card.Name)
            {
                column++;
                row = 0;
                currentCardName = card.Name;

                //Creating Card Title
                var title = Helpers.InstantiateToParent(TitlePrefab, CardParent);
                Vector3 titlePos = title.transform.localPosition;
                titlePos.y -= StartTitleVertical;
                titlePos.x = (column - 0.5f) * SpacingHorizontal;
                title.transform.localPosition = titlePos;
                TroopCardTitle titleGO = title.GetComponent<TroopCardTitle>();
                // The title shows the card name only when the first card of the run is unlocked at
                // the current saloon level; locked columns get a generic new card or new sidekick
                // text, depending on the character type.
                if (card.SaloonLevelUnlock <= player.Town.GetBuilding(BuildingType.Saloon).Level)
                {
                    titleGO.SetTitle(card.Name);
                }
                else if (card.CharacterType == CharacterType.None)
                {
                    titleGO.SetTitle(LocalizationManager.GetText("LOC_CARD_NEW_CARD"));
                }
                else
                {
                    titleGO.SetTitle(LocalizationManager.GetText("LOC_CARD_NEW_SIDEKICK"));
                }
                troopCardTitles.Add(titleGO);
            }
            int amount = player.Troops.GetCardAmount(card.Id);
            // An unowned card above the saloon level is skipped at rank 2 and up without using a
            // row. At rank 1 it is placed and sets foundUnknown; e.g. at saloon level 3, an
            // unowned rank 1 card unlocking at 5 shows as a teaser with the unlock title.
            if (amount == 0 && card.SaloonLevelUnlock > saloonLevel)
            {
                if(card.Rank > 1)
                {
                    continue;
                }
                foundUnknown = true;
            }

            // maxRows is the largest row index used, not a count, which is why the height formula
            // adds 0.5 to it.
            maxRows = Mathf.Max(maxRows, row);

            var cardGO = CreateCard(card, column, row);
			// Each slot gets both an item and a teaser at the same position, and only one of them
			// is active, chosen by whether any copies are owned.
			cardGO.gameObject.SetActive(amount > 0);
            troopCardItems.Add(cardGO);
            // Only the locked rank 1 card that set foundUnknown gets the unlock title; Bigfoot
            // teasers never do.
            var teaser = CreateTeaser(card, column, row, (card.Name != CardName.Bigfoot)? foundUnknown : false);
            teaser.gameObject.SetActive(amount == 0);
            troopCardTeasers.Add (teaser);
            
			row++;

        }

        ResetCardScrollPosition();

        // E.g. 4 columns with rows 0 to 2 and the default spacing give a width of 4 * 290 + 30 =
        // 1190 and a height of 2.5 * 400 + 150 + 20 = 1170.
        cardsWidth = column * SpacingHorizontal + 30;
        cardsHeight = (maxRows + 0.5f) * SpacingCardVertical + StartCardVertical + 20;

        AdjustContentSize();
    }

    /// <summary>
    /// Offsets the card from the prefab's own position by StartCardVertical plus the row spacing
    /// and centres it in its column; CreateTeaser uses the same formula, so item and teaser
    /// overlap.
    /// </summary>
    protected TroopCardItem CreateCard(CardData card, int column, int row)
    {
        var cardGO = Helpers.InstantiateToParent(CardPrefab, CardParent);
        Vector3 cardPos = cardGO.transform.localPosition;
        cardPos.y -= StartCardVertical + row * SpacingCardVertical;
        cardPos.x = (column - 0.5f) * SpacingHorizontal;
        cardGO.transform.localPosition = cardPos;
        TroopCardItem ctl = cardGO.GetComponent<TroopCardItem>();
        ctl.SetType(this, card.Id);

        return ctl;
    }

    protected TroopCardTeaser CreateTeaser(CardData card, int column, int row, bool tease)
    {
        var teaserGO = Helpers.InstantiateToParent(TeaserPrefab, CardParent);
        Vector3 teaserPos = teaserGO.transform.localPosition;
        teaserPos.y -= StartCardVertical + row * SpacingCardVertical;
        teaserPos.x = (column - 0.5f) * SpacingHorizontal;
        teaserGO.transform.localPosition = teaserPos;
        TroopCardTeaser ctl = teaserGO.GetComponent<TroopCardTeaser>();
        
        if(card.CharacterType == CharacterType.None)
        {
            // Town card teasers always use the rank 1 artwork. Other kinds use the art of their own
            // rank.
            ctl.SetImage(Helpers.GetLargeSpriteName(WestModel.CardData.GetId(card.Name, 1))); 
		}
		else
		{
		    ctl.SetImage(Helpers.GetLargeSpriteName(card.Id));
		}
        // The background depends only on the rank.
        ctl.SetBackground(Helpers.GetLargeCardName(card.Rank));
        
        if(tease)
        {
            if(card.CharacterType == CharacterType.None)
            {
                ctl.SetTitle(LocalizationManager.GetText("LOC_CARD_UNLOCK_CARD", card.SaloonLevelUnlock));
            }
            else
            {
                ctl.SetTitle(LocalizationManager.GetText("LOC_CARD_UNLOCK_SIDEKICK", card.SaloonLevelUnlock));
            }
        }
        else
        {
            ctl.Title.enabled = false;
        }

        return ctl;
    }

    public void ClearCards()
    {
        if (troopCardItems != null)
        {
            for (int i = 0; i < troopCardItems.Count; i++)
            {
                TroopCardItem item = troopCardItems[i];
                // The tutorial arrow is moved back under this screen before its item is destroyed,
                // since destroying a GameObject also destroys its children.
                if (TutorialArrow != null && TutorialArrow.transform.IsChildOf(item.transform))
                {
                    TutorialArrow.transform.parent = transform;
                }
                Object.Destroy(item.gameObject);
            }

            troopCardItems.Clear();
            troopCardItems = null;
        }

        ClearTroopCardTitles();

        if (troopCardTeasers != null)
        {
            for (int i = 0; i < troopCardTeasers.Count; i++)
            {
                TroopCardTeaser item = troopCardTeasers[i];
                Object.Destroy(item.gameObject);
            }

            troopCardTeasers.Clear();
            troopCardTeasers = null;
        }
    }

    public void ClearTroopCardTitles()
    {
        if (troopCardTitles != null)
        {
            for (int i = 0; i < troopCardTitles.Count; i++)
            {
                TroopCardTitle item = troopCardTitles[i];
                Object.Destroy(item.gameObject);
            }

            troopCardTitles.Clear();
            troopCardTitles = null;
        }
    }

    public void SetTab(int tab)
    {
        CreateCards(tab);
    }
    
    public override void Close(bool playDefaultSound = true, GUIEventHandler closeHandler = null, bool fade = true)
	{
        // Closing always destroys the grid first, and OnOpen builds it again.
        ClearCards();
        base.Close(playDefaultSound, closeHandler, fade);
	}

    /// <summary>
    /// Returns the world position of the first item with that id, or Vector3.zero when there is no
    /// grid or no match.
    /// </summary>
    public Vector3 GetCardPosition(string cardId)
    {
        if (troopCardItems != null)
        {
            for (int i = 0; i < troopCardItems.Count; i++)
            {
                if (troopCardItems[i].CardId == cardId)
                {
                    return troopCardItems[i].gameObject.transform.position;
                }
            }
        }
        return Vector3.zero;
    }

    public Quaternion GetCardRotation(string cardId)
    {
        if (troopCardItems != null)
        {
            for (int i = 0; i < troopCardItems.Count; i++)
            {
                if (troopCardItems[i].CardId == cardId)
                {
                    // The rotation comes from the item's recruit card, which SetType may have
                    // tilted; identity is returned when nothing matches or no recruit card is
                    // found.
                    RecruitCard recruitCard = troopCardItems[i].GetComponentInChildren<RecruitCard>();
                    if (recruitCard != null)
                    {
                        return recruitCard.gameObject.transform.rotation;
                    }
                    return Quaternion.identity;
                }
            }
        }
        return Quaternion.identity;
    }

    public void LateUpdate()
    {
        if(GameManager.instance == null || !this.isOpen)
            return;

        // restrict contents to the top of the clipping area
        const float topMargin = -100;
        Vector3 pos = CardContainer.transform.localPosition - topLeftPos;
        // If the content sits more than 100 units below its reset position, it is pushed back to
        // exactly 100; e.g. an offset of -150 moves it up by 50.
        if(pos.y < topMargin)
        {
            CardContainer.MoveRelative(new Vector3(0, topMargin - pos.y, 0));
        }
        
        UpdateTable();
        

        // Disables draggable panel when scroll area is unnessesary.
        int dragHorizontal = 1;
        int dragVertical = 1;

        // The 10 unit tolerance keeps dragging off when the content is only slightly larger than
        // the screen.
        if (CardContainer.bounds.size.x <= Screen.width / Helpers.GetPixelRatio() + 10) 
        {
            dragHorizontal = 0;
        }
        if (CardContainer.bounds.size.y <= Screen.height / Helpers.GetPixelRatio() + 10) 
        {
            dragVertical = 0;
        }

        CardContainer.customMovement = new Vector2(dragHorizontal, dragVertical);
    }
    
	protected void ResetCardScrollPosition()
	{
		// Both drag axes are enabled before ResetPosition; the panel position after the reset
		// becomes topLeftPos, the origin for the top limit and the table scrolling.
		UIScrollView scrollView = CardContainer;		
		scrollView.customMovement = Vector2.one;
		scrollView.ResetPosition();

        topLeftPos = scrollView.panel.transform.localPosition;
		UpdateTable();
	}
	
	/// <summary>
	/// Only the first item with a matching id is updated; null entries are skipped.
	/// </summary>
	public void HideMergeNotification(string id)
	{
		if(troopCardItems != null)
		{
			for (int i = 0; i < troopCardItems.Count; i++) 
			{
				if(troopCardItems[i] != null && troopCardItems[i].CardId == id)
				{
					troopCardItems[i].HideMergeNotification();
					return;
				}
			}
		}
	}
	
	/// <summary>
	/// The texture offset is the content offset divided by the table width times zoomLevel, with x
	/// negated, so the texture moves with the cards; the tiling is 1 / zoomLevel, e.g. 2 repeats at
	/// the default 0.5. This needs tableMaterial from OnOpen.
	/// </summary>
	protected void UpdateTable()
	{
		float scale = TableObject.transform.localScale.x * zoomLevel;
		Vector3 offset = CardContainer.transform.localPosition - topLeftPos;
		tableMaterial.SetTextureOffset("_DiffuseTex", new Vector2(-offset.x / scale, offset.y / scale));
		tableMaterial.SetTextureScale("_DiffuseTex", new Vector2(1 / zoomLevel, 1 / zoomLevel));
	}
}
