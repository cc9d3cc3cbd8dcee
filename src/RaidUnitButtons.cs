using System;
using System.Collections;
using System.Collections.Generic;
using WestModel;
using BaseModel;
using UnityEngine;

/// <summary>
/// This class contains the logic for the row of troop buttons shown before and during a raid.
/// </summary>
public class RaidUnitButtons : MonoBehaviour 
{
	public int BarMaxWidth = 600;
	public int BarMinWidth = 22;
	public int SafeZoneOverflow = 20;
	
    /// <summary>
    /// The prefab for troop buttons.
    /// </summary>
    public GameObject raidUnitButtonPrefab;
    /// <summary>
    /// The prefab for action buttons.
    /// </summary>
    public GameObject raidActionButtonPrefab;
    /// <summary>
    /// The parent object for the action buttons.
    /// </summary>
    public GameObject raidActionButtonContainer;

    /// <summary>
    /// The horizontal spacing between the buttons.
    /// </summary>
    public float buttonSpacingH;
    /// <summary>
    /// The vertical spacing between the buttons.
    /// </summary>
    public float buttonSpacingV;
    /// <summary>
    /// The max amount of buttons per row when the screen is in landscape mode.
    /// </summary>
    public int buttonAmountH;
    /// <summary>
    /// The max amount of buttons per row when the screen is in portrait mode.
    /// </summary>
    public int buttonAmountV;

    /// <summary>
    /// The vertical position of the buttons when in landscape mode.
    /// </summary>
    public float WideY;
    /// <summary>
    /// The vertical position of the buttons when in portrait mode.
    /// </summary>
    public float TallY;

    /// <summary>
    /// ActionButtons have different horizontal offset because troop buttons can have decimals and action ones can't. PPY-877
    /// </summary>
    public float actionButtonOffsetH;
    /// <summary>
    /// ActionButtons have different horizontal spacing because troop buttons can have decimals and action ones can't. PPY-877
    /// </summary>
    public float actionButtonSpacingH;
    
	public UILabel remainingPoints;

	public UISprite ReservedBar;
	public UISprite AvailableBar;
	
    /// <summary>
    /// The gameobject containing the bar
    /// </summary>
	public GameObject DeploymentBar;

    /// <summary>
    /// The sprite name of the bar when there are available cards.
    /// </summary>
    public string AvailableSpriteName;
    /// <summary>
    /// The sprite name of the bar when there are not available cards.
    /// </summary>
    public string UnavailableSpriteName;
    /// <summary>
    /// The sprite name of the bar when the available bar is showing through the reserved bar.
    /// </summary>
    public string AvailableReservedSpriteName;

    /// <summary>
    /// The tutorial circle highlighter.
    /// </summary>
	public TutorialCircle[] pointsCircle;

	List<RaidUnitButton> raidUnitButtons;
	List<RaidActionButton> actionButtons;
	
	float AvailablePosition = 1; 
	float ReservedPosition = 1; 
    float AvailableTarget = 1;
    bool AvailableScaling = false;
    float ReservedTarget = 1;
    bool ReservedScaling = false;
    
    /// <summary>
    /// The prefab for the divider between the deployment points.
    /// </summary>
    public GameObject DeploymentBarDividerPrefab;
    
    /// <summary>
    /// The prefab for the animation of the battle point collection.
    /// </summary>
    public GameObject BattlePointAnimPrefab;
    
    List<DeployBarDivider> dividers;
    int pendingBattlePoints = 0;
    
    protected TutorialCircle[] tutorialCircles;
    
    public TownHUD HUD;
    
    public List<UIWidget> ClickSafeZones;
    
    /// <summary>
    /// Is this element active?
    /// </summary>
    public bool IsActive { get; protected set; }

    /// <summary>
    /// Event for when the device is rotated. Buttons get updated to match the new screen orientation.
    /// </summary>
    /// <param name="changed"></param>
    /// <param name="args"></param>
    public void OrientationChange(ScreenOrientation changed, object args)
    {
        DrillLog.Log("Orientation");
        UpdateButtons();
    }
    
    /// <summary>
    /// Start is called on the frame when a script is enabled just before 
    /// any of the Update methods is call the first time.
    /// </summary>
    void Start()
    {
        PlayerModel player = GameManager.instance.playerModel;
        actionButtons = new List<RaidActionButton>();
        for (int i = 0; i < player.BattleAbilities.Count; i++)
        {
            BattleAbilityModel current = player.BattleAbilities[i];
            // Deployment abilities get no action button; only the other ability types are listed.
            if (current.Type == BattleAbilityType.Deployment)
                continue;
            GameObject button = Helpers.InstantiateToParent(raidActionButtonPrefab, raidActionButtonContainer);
            RaidActionButton actionButton = button.GetComponent<RaidActionButton>();
            actionButton.Type = current.Type;
            Clickable clickable = button.GetComponent<Clickable>();
            clickable.SetEventHandler(OnActionButtonClick, null);
            actionButtons.Add(actionButton);
        }
    }
    
    /// <summary>
    /// Gets the action button for a battle ability.
    /// </summary>
    /// <param name="battleAbilityType"> The battle ability type. </param>
    /// <returns> The action button. </returns>
    public RaidActionButton GetActionForAbility(BattleAbilityType battleAbilityType)
    {
        for (int i = 0; i < actionButtons.Count; i++)
        {
            if (actionButtons[i].Type == battleAbilityType)
                return actionButtons[i];
        }
        return null;
    }
    
    /// <summary>
    /// Set up the buttons.
    /// </summary>
    public void SetUpButtons()
    {
		AvailablePosition = 1; 
	    ReservedPosition = 1; 
	    AvailableTarget = 1;
	    ReservedTarget = 1;
	    
        
        dividers = new List<DeployBarDivider>();
        raidUnitButtons = new List<RaidUnitButton>();
        List<CharacterType> list = GameManager.instance.playerModel.Troops.GetAvailableTroopCharacterTypes(false);
        for (int i = 0; i < list.Count; i++)
        {
        	CharacterType cType = list[i];
			string charID = GameManager.instance.playerModel.Troops.GetAvailableTroopByCharacterType(cType, false);
			CardData cardData = GameManager.instance.gameEconomyData.GetCardData(charID);
            raidUnitButtons.Add(CreateButton(cardData, list.Count, cardData.DeploymentCost));
		}
		
			
		UpdateButtons();

        TutorialCircle[] buttonCircles = GetComponentsInChildren<TutorialCircle>();
        TutorialCircle[] finalCircles = pointsCircle;
        // Button circles come first, then the points circles. Because button circles are collected
        // at setup, circles on buttons created later are not included.
        tutorialCircles = new TutorialCircle[buttonCircles.Length + finalCircles.Length];
        buttonCircles.CopyTo(tutorialCircles, 0);
        finalCircles.CopyTo(tutorialCircles, buttonCircles.Length);

        EnableTutorialCircles(false);

		SetSelected();
		
		// Ability counts come from raid logic and are not refreshed while scouting.
		if (GameManager.instance.modelManager.VisitMode != VisitMode.ScoutPVE && GameManager.instance.modelManager.VisitMode != VisitMode.ScoutPVP)
		{
		    UpdateActionAmounts();
		}

		UpdateUnitAmounts();
    }
	
	/// <summary>
	/// Activates or deactivates the tutorial circles.
	/// </summary>
	/// <param name="enable">
	/// Enable or disable value. <see cref="System.Boolean"/>
	/// </param>
	public void EnableTutorialCircles(bool enable)
	{
	    for (int i = 0; i < tutorialCircles.Length; i++)
	    {
	        TutorialCircle circle = tutorialCircles[i];
	        if (circle != null)
	            tutorialCircles[i].gameObject.SetActive(enable);
	    }
	}
	
	/// <summary>
	/// Updates the action amounts.
	/// </summary>
	public void UpdateActionAmounts()
	{
	    for (int i = 0; i < actionButtons.Count; i++)
	    {
	        if (actionButtons[i] != null && GameManager.instance != null &&
	            GameManager.instance.modelManager != null &&
	            GameManager.instance.modelManager.RaidLogic != null)
	        {
	                actionButtons[i].SetActionAmount(GameManager.instance.modelManager.RaidLogic.GetBattleAbilityAmountLeft(actionButtons[i].Type));
	        }
	    }
	}
	
    /// <summary>
    /// Creates a troop button.
    /// </summary>
	RaidUnitButton CreateButton(CardData cData, int totalAmount, int deploymentCost)
	{
		GameObject button = Helpers.InstantiateToParent(raidUnitButtonPrefab, this.gameObject);
		Clickable clickable = button.GetComponent<Clickable>();
		
		clickable.SetEventHandler(OnClickButton, null);
		RaidUnitButton raidUnitButton = button.GetComponent<RaidUnitButton>();
		
		var charData = GameManager.instance.gameEconomyData.GetCharacterData(cData.CharacterType);
        int deployAmount = charData.GetLevelData(cData.Rank).DeployAmount;
        
		raidUnitButton.SetType(cData.CharacterType, Helpers.GetSmallSpriteName(cData.CharacterType), GetRankHighlightColor(cData.Rank), deployAmount, deploymentCost);
		button.SetActive(true);

		return raidUnitButton;
	}

	Color GetRankHighlightColor(int rank)
	{
	    if (HUD != null)
	        return HUD.GetRarityColor(rank);
	    else
	        return Color.white;
	}
    
	/// <summary>
    /// Positions the buttons according to the orientation of the device.
    /// </summary>
	void UpdateButtons()
	{
		int max = 0;
		float y = 0;
		if (Screen.orientation == ScreenOrientation.LandscapeRight ||
		    Screen.orientation == ScreenOrientation.LandscapeLeft ||
		    Screen.orientation == ScreenOrientation.Landscape)
		{
			max = buttonAmountH;
			y = WideY;
		}
		else	
		{
			max = buttonAmountV;
			y = TallY;
		}		
		
		float ActionX=actionButtonOffsetH;
		// Action buttons use their own offset and spacing and don't wrap into rows.
		for (int i = 0; i < (actionButtons?.Count ?? 0); ++i)
		{
		    RaidActionButton item = actionButtons[i];
		    if (item != null && item.gameObject != null)
		    {
		        Vector3 pos = item.transform.localPosition;
				pos.x = ActionX;
				pos.y = y;
				actionButtons[i].transform.localPosition = pos;

				ActionX += actionButtonSpacingH; // We can't use the same spacing we use for regular troop buttons, for details look above. PPY-877
		    }
		}

		for (int i = 0; i < (raidUnitButtons?.Count ?? 0); ++i)
		{
		    RaidUnitButton item = raidUnitButtons[i];
		    if (item != null && item.gameObject != null)
		    {
		        Vector3 pos = Vector3.zero;
	            pos.x += buttonSpacingH * i;

	            if(raidUnitButtons.Count >= max) {
	            // Wrap onto rows of max buttons; row index is i/max. With max 4, button 5 lands at
	            // x = 1*spacing, y = 1*buttonSpacingV. Layout only wraps when the count reaches
	            // max, so a single short row is never shifted.
	            pos.x -= buttonSpacingH * max * (i/max);
	            pos.y += buttonSpacingV * (i/max);
	            }

	            TweenPosition.Begin(item.gameObject, 0.25f, pos);
			}
		}
	    
	    
	    for (int i = 0; i < ClickSafeZones.Count; i++)
	    {
	        // Each safe zone covers one row. With 6 buttons and max 4, zone 0 gets 4 units and
	        // zone 1 gets 2; a zone past the last row gets 0 width and no overflow padding.
	        int remaining = raidUnitButtons.Count-(i*max);
	        int replacements = (remaining % max);
	        int unitsInLine = remaining >= max ? max : replacements;
	        ClickSafeZones[i].width = (int)buttonSpacingH*unitsInLine+((unitsInLine == 0) ? 0 : SafeZoneOverflow*2);
	        ClickSafeZones[i].height = (int)buttonSpacingV+SafeZoneOverflow;
	        // Rows stack by buttonSpacingV.
	        ClickSafeZones[i].transform.localPosition = new Vector3(ClickSafeZones[i].transform.localPosition.x, buttonSpacingV*i);
	    }
	}
	
	/// <summary>
	/// Clear the troop buttons.
	/// </summary>
	public void ClearButtons()
	{
		if (raidUnitButtons != null)
		{
			for (int i = 0; i < (raidUnitButtons?.Count ?? 0); ++i)
			{
			    RaidUnitButton item = raidUnitButtons[i];
			    if (item != null)
			    {
			        Destroy(item.gameObject);
			    }
			}
			raidUnitButtons.Clear();
		}
		raidUnitButtons = null;
	}
    
	/// <summary>
    /// Toggles the visibility of the element.
    /// </summary>
	public void SetActive(bool state)
	{
		this.gameObject.SetActive(state);

		// Ability buttons stay hidden while scouting even when the row is shown.
		bool actionActive = state && GameManager.instance.modelManager.VisitMode != VisitMode.ScoutPVE && GameManager.instance.modelManager.VisitMode != VisitMode.ScoutPVP;
		for (int i = 0; i < (actionButtons?.Count ?? 0); ++i)
		{
		    RaidActionButton item = actionButtons[i];
		    if (item != null)
				actionButtons[i].gameObject.SetActive(actionActive);
		}

		// Subscriptions and button setup run only on a real state change, so repeat calls don't
		// subscribe twice or rebuild buttons.
		if (IsActive != state)
		{
			IsActive = state;
			if (state)
			{
			    if (GameManager.instance != null)
			    {
			       GameManager.instance.OnOrientationChange += OrientationChange;
			       GameManager.instance.playerModel.Troops.Changed += OnTroopChange;
			    }
			    SetUpButtons();
			}
			else
			{
			    if (GameManager.instance != null)
			    {
			        GameManager.instance.OnOrientationChange -= OrientationChange;
			        GameManager.instance.playerModel.Troops.Changed -= OnTroopChange;
			    }
				ClearButtons();
			}
		}
	}
	
    /// <summary>
    /// Removes a troop button.
    /// </summary>
	public void RemoveButton(RaidUnitButton button)
	{
		button.SetSelected(false);
		raidUnitButtons.Remove(button);
		GameObject.Destroy(button.gameObject);
	}
	
	public void OnTroopChange(ModelObject model, string changed, object args)
	{
	    // "use" only refreshes counts. "earn" expects args to be the rewarding BuildingModel.
	    if (changed == "use")
	    {
	        UpdateUnitAmounts();
	    }else if (changed == "earn")
	    {
	        BuildingModel building = (BuildingModel)args;
	        int amount =  building.LevelData.DeploymentPointReward;
	        // Points are counted as pending before the icons spawn, so the label does not jump
	        // before the animation.
	        pendingBattlePoints += amount;
	    	StartCoroutine(SpawnBattlePointAnimations(TownManager.instance.townView.GetWorldPosition(building.CenterPosition), amount));
	        UpdateActionAmounts();
	    }
	}
	
	/// <summary>
	/// Clear the deployment bar dividers.
	/// </summary>
	public void ClearDividers()
	{
		if (dividers != null)
		{
			for (int i = 0; i < dividers.Count; ++i)
			{
			    Destroy(dividers[i].gameObject);
			}
			dividers.Clear();
		}
		dividers = null;
	}

	/// <summary>
	/// Enables/ disables dividers.
	/// </summary>
	/// <param name="enabled"></param>
	public void SetDividerAvailability( bool enabled )
	{
	    if (dividers != null)
	    {
	        for (int i = 0; i < dividers.Count; ++i)
	        {
	            dividers[i].SetAvailable(enabled);
	        }
	    }
	}

	/// <summary>
	/// Updates the dividers.
	/// </summary>
	public void UpdateDividers()
	{
		ClearDividers();
	    dividers = new List<DeployBarDivider>();
	    
		PlayerModel player = GameManager.instance.playerModel;
        // Dividers are drawn only across the reserved width. The width uses the target, not the
        // animated position, so they match where the bar ends up.
        int totalWidth = (int)Mathf.Lerp(this.BarMinWidth, BarMaxWidth, ReservedTarget); 
        // Pixel width of one deployment point. With BarMaxWidth 600 and a max of 7 points, the
        // width is 85, and the first divider sits at 85 + 600 % 7 = 90. The remainder shifts the
        // first divider, keeping the last one aligned to the bar end. A max of 0 divides by zero
        // in the modulo.
        int dividerDistance = Mathf.FloorToInt(BarMaxWidth/(float)player.GetMaxDeploymentPoints());
        int Xoffset = dividerDistance + BarMaxWidth % player.GetMaxDeploymentPoints();
        while (Xoffset < totalWidth)
        {
            GameObject divider = Helpers.InstantiateToParent(DeploymentBarDividerPrefab, AvailableBar.gameObject);
            Vector3 pos = divider.transform.localPosition;
            pos.x = Xoffset;
            divider.transform.localPosition = pos;
            DeployBarDivider dBarDivider = divider.GetComponent<DeployBarDivider>();
            dividers.Add(dBarDivider);
            Xoffset += dividerDistance;
        }
	}

	/// <summary>
	/// Updates visible data for rough idea of unit amounts and available battle points.
	/// </summary>
	public void UpdateUnitAmounts()
	{
		TroopsModel troops = GameManager.instance.playerModel.Troops;
		if (raidUnitButtons != null)
		{
		    RaidUnitButton destroyButton = null;
			for (int i = 0; i < raidUnitButtons.Count; ++i)
			{
			    RaidUnitButton button = raidUnitButtons[i];
				if (button != null && button.gameObject != null)
				{
			        int count = troops.GetAvailableTroopCharacterCount(button.cType, false);
				    // Falls back to rank 1 when no card of this type is available.
				    int rank = 1;
				    string cardId = troops.GetAvailableTroopByCharacterType(button.cType, false);
				    if (cardId != null)
				    {
				        CardData cData = GameManager.instance.gameEconomyData.GetCardData(cardId);
				        rank = cData.Rank;
				    }
					button.SetUnitAmount(count, troops.ReservedDeploymentPoints, GetRankHighlightColor(rank));
					if (button.UnitAmount < 1)
						destroyButton = button;
				}
			}
			// Only the last emptied button found is removed per call. Removing it changes layout
			// and selection, so both are redone.
			if (destroyButton != null)
			{
				RemoveButton(destroyButton);
				SetSelected();
				UpdateButtons();
			}
		}
		
		int volume = troops.ReservedDeploymentPoints;
	    // Pending points are earned but their fly-in icons have not landed yet. The label
	    // subtracts them so the number climbs as each icon arrives. They are capped at the
	    // reserved total so the label never drops below zero.
	    if (volume - pendingBattlePoints < 0)
	    	pendingBattlePoints = volume;
	    
		if (volume > 0)
		{
	        remainingPoints.gameObject.SetActive(true);
	        // Shows reserved points minus points whose animation is still in flight.
	        remainingPoints.text = (volume-pendingBattlePoints).ToString();
			ReservedTarget = Mathf.Min( ((float)troops.ReservedDeploymentPoints / GameManager.instance.playerModel.GetMaxDeploymentPoints()), 1 );
			ReservedScaling = true;

			// The available bar is the reserved share less the selected troop's cost, so it shows
			// what stays after one deploy. With 10 reserved, max 20 and a cost of 3, the target is
			// 0.35. It can go negative when the cost exceeds what is reserved.
			AvailableTarget = Mathf.Min( ((float)(troops.ReservedDeploymentPoints - GetSelectedPoints()) / GameManager.instance.playerModel.GetMaxDeploymentPoints()), 1 );
			AvailableScaling = true;
		}
		else
		{
		    ReservedTarget = 0;
			ReservedScaling = true;
			
			AvailableTarget = 0;
			AvailableScaling = true;
			
			remainingPoints.text = (volume-pendingBattlePoints).ToString();
		    remainingPoints.gameObject.SetActive(true);
		}
		
		bool hasAvailableCard = false;         
        int ii;
        // The bar stays in the available colour while any unreserved non-worker card fits the
        // reserved points. Workers are ignored.
        for (ii = 0; ii < troops.Cards.Count; ii++)
        {
            TroopCard card = troops.Cards[ii];
            if(card.CardData.CharacterType == CharacterType.Worker)
                continue;

            if (!card.Reserved && card.CardData.DeploymentCost <= troops.ReservedDeploymentPoints)
            {
                hasAvailableCard = true;
                break;
            }
        }
		
        // With no troop buttons left, the bar is not shown in the unavailable colour.
        if (hasAvailableCard || raidUnitButtons.Count == 0)
        {
            AvailableBar.spriteName = AvailableSpriteName;
            ReservedBar.spriteName = AvailableReservedSpriteName;
		}
		else
		{
		    AvailableBar.spriteName = UnavailableSpriteName;
		    ReservedBar.spriteName = UnavailableSpriteName;
		}
	}
	
	/// <summary>
	/// Updates the deployment bars, animating them if necessary.
	/// </summary>
	public void Update()
	{
		if (ReservedScaling)
		{
		    ReservedBar.enabled = true;
			if (ReservedPosition > ReservedTarget)
			{
				// Bars move one full width (0..1) per second and snap to the target once the next
				// step would pass it, so they never overshoot.
				if ((ReservedPosition - Time.deltaTime) <= ReservedTarget)
				{
					ReservedPosition = ReservedTarget;
					ReservedScaling = false;
				}
				else
				{
					ReservedPosition -= Time.deltaTime;
				}
				
				if (ReservedPosition < 0)
					ReservedPosition = 0;
			}
			else if (ReservedPosition < ReservedTarget)
			{
				if ((ReservedPosition + Time.deltaTime) >= ReservedTarget)
				{
					ReservedPosition = ReservedTarget;
					ReservedScaling = false;
				}
				else
				{
					ReservedPosition += Time.deltaTime;
				}
				
				if (ReservedPosition > 1)
					ReservedPosition = 1;
			}
			else
			{
				ReservedScaling = false;
			}
			
			ReservedBar.width = (int)(Mathf.Lerp(BarMinWidth, BarMaxWidth, ReservedPosition));
			
			// Under roughly its minimum drawable size the sprite is hidden so no sliver is drawn.
			// Scaling also stops once the target is reached.
			if (ReservedBar.width <=  BarMinWidth + ReservedBar.minWidth)
			{
			    ReservedBar.enabled = false;
			    if (ReservedPosition == ReservedTarget)
			        ReservedScaling = false;
			}
		}
		if (AvailableScaling)
		{
		    AvailableBar.enabled = true;
		    
			if (AvailablePosition > AvailableTarget)
			{
				if ((AvailablePosition - Time.deltaTime) <= AvailableTarget)
				{
					AvailablePosition = AvailableTarget;
					AvailableScaling = false;
				}
				else
				{
					AvailablePosition -= Time.deltaTime;
				}
				
				if (AvailablePosition < 0)
					AvailablePosition = 0;
			}
			else if (AvailablePosition < AvailableTarget)
			{
				if ((AvailablePosition + Time.deltaTime) >= AvailableTarget)
				{
					AvailablePosition = AvailableTarget;
					AvailableScaling = false;
				}
				else
				{
					AvailablePosition += Time.deltaTime;
				}
				
				if (AvailablePosition > 1)
					AvailablePosition = 1;
			}
			else
			{
				AvailableScaling = false;
			}
			
			AvailableBar.width = (int)(Mathf.Lerp(BarMinWidth, BarMaxWidth, AvailablePosition));
			
			if (AvailableBar.width <=  BarMinWidth + AvailableBar.minWidth)
			{
			    AvailableBar.enabled = false;
			    if (AvailablePosition == AvailableTarget)
			        AvailableScaling = false;
			}
		}
	}

    /// <summary>
    /// Function that is called when any action button is clicked.
    /// </summary>
    /// <param name="target">The action button object that invoked the call (sender).</param>
    /// <param name="eventType">The name of the event being triggered.</param>
    protected void OnActionButtonClick(GUIEventTarget target, string eventType)
    {
        var button = target.GetComponent<RaidActionButton>();
        for (int i = 0; button != null && i < actionButtons.Count; i++)
        {
            if (actionButtons[i] == button)
            {
                DrillLog.Log(button.Type + " click");
                // Clicking the selected ability deselects it. Either way every troop loses its
                // selection, so at most one troop or ability is selected.
                if (actionButtons[i].IsSelected)
                {
                    SetSelected(CharacterType.None);
                    actionButtons[i].SetSelected(false);
                }
                else
                {
                    SetSelected(CharacterType.None);
                    actionButtons[i].SetSelected(true);
                }
            }
            else
            {
                actionButtons[i].SetSelected(false);
            }
        }
        UpdateUnitAmounts();
    }

    /// <summary>
    /// Function that is called when any troop button is clicked.
    /// </summary>
    /// <param name="target">The troop button object that invoked the call (sender).</param>
    /// <param name="eventType">The name of the event being triggered.</param>
    protected void OnClickButton(GUIEventTarget target, string eventType)
    {
        // Troop selection is ignored while scouting.
        if (GameManager.instance.modelManager.VisitMode != VisitMode.ScoutPVE && GameManager.instance.modelManager.VisitMode != VisitMode.ScoutPVP)
        {
            RaidUnitButton button = target.GetComponent<RaidUnitButton>();
			SetSelected(button.cType);
        	UpdateUnitAmounts();
        }
    }

    /// <summary>
    /// Returns the currently selected troop button. 
    /// </summary>
    /// <returns> CharacterType of the currently selected troop button. If none return CharacterType.None. </returns>
	public CharacterType GetSelected()
	{
	    for (int i = 0; i < raidUnitButtons.Count; i++)
		{
		    RaidUnitButton button = raidUnitButtons[i];
			if (button.IsSelected)
				return button.cType;
		}
		return CharacterType.None;
	}

    /// <summary>
    /// Returns the points of the currently selected troop button.
    /// </summary>
    /// <returns> Deployment points of the currently selected troop button. If none return 0. </returns>
    public int GetSelectedPoints()
    {
        for (int i = 0; i < raidUnitButtons.Count; i++)
        {
            RaidUnitButton button = raidUnitButtons[i];
            if (button.IsSelected) return button.DeployCost;
        }
        return 0;
    }

    /// <summary>
    /// Returns the position of the currently selected troop button.
    /// </summary>
    /// <returns> Position of the currently selected troop button. If none return Vector3.zero. </returns>
    public Vector3 GetSelectedPosition()
    {
        for (int i = 0; i < raidUnitButtons.Count; i++)
        {
            RaidUnitButton button = raidUnitButtons[i];
            if (button.IsSelected) return button.gameObject.transform.position;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Set the selected troop to the first one in the last row.
    /// </summary>
	protected void SetSelected()
	{
		int max = 0;
		if (Screen.orientation == ScreenOrientation.LandscapeRight ||
		    Screen.orientation == ScreenOrientation.LandscapeLeft ||
		    Screen.orientation == ScreenOrientation.Landscape)
		{
			max = buttonAmountH;
		}
		else	
		{
			max = buttonAmountV;
		}

	    int count = 0;
		// Index of the first button in the last row. With max 4, 8 buttons give 4 and 6 buttons
		// give 4. With zero buttons the result is -max, which matches no index, so nothing is
		// selected.
		if (raidUnitButtons.Count % max == 0)
		{
		    count = raidUnitButtons.Count - max;
		}
		else
		{
		    count = (raidUnitButtons.Count / max) * max;
		}
		
		int buttonSelect = 0;
        for (int i = 0; i < raidUnitButtons.Count; i++)
		{
            RaidUnitButton button = raidUnitButtons[i];
            // buttonSelect always equals i here, so this compares the loop index with the first
            // index of the last row.
            if (buttonSelect++ == count)
			{
                // Scouting shows troops without deploying them, so no troop starts out selected or
                // enlarged.
                if (GameManager.instance.modelManager.VisitMode == VisitMode.ScoutPVE || GameManager.instance.modelManager.VisitMode == VisitMode.ScoutPVP)
                {
                    button.SetSelected(false);
                    button.gameObject.transform.localScale = Vector3.one;
                }
                else
                {
                    button.SetSelected(true);
                    button.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
                }
            }
			else
			{
				button.SetSelected(false);
			}
        }
         
		for (int i = 0; i < actionButtons.Count; i++)
		{
			actionButtons[i].SetSelected(false);
		}
	}
	
    /// <summary>
    /// Set the selected troop to the clicked one.
    /// </summary>
	protected void SetSelected(CharacterType type)
	{
	    for (int i = 0; i < raidUnitButtons.Count; i++)
		{
		    RaidUnitButton button = raidUnitButtons[i];
			if (button.cType == type)
			{
				button.SetSelected(true);
				button.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
			}
			else
			{
				button.SetSelected(false);
				button.gameObject.transform.localScale = Vector3.one;
			}
		}
		
		for (int i = 0; i < actionButtons.Count; i++)
		{
			actionButtons[i].SetSelected(false);
		}
	}
	
	IEnumerator SpawnBattlePointAnimations(Vector3 pos, int amount){
		Camera hudCamera = TownManager.instance.townView.hud.hudCamera;
		Camera townCamera = TownManager.instance.townView.cameraController.GetComponent<Camera>();
		
		// Spawns one flying icon per earned point, 0.1 s apart. Each icon landing decrements the
		// pending count once.
		for(int i = 0; i < amount; i++){
			
			GameObject icon = Helpers.InstantiateToParent(BattlePointAnimPrefab, this.gameObject);
			CollectTweenAnim anim = icon.GetComponent<CollectTweenAnim>();

			// Converts the building's town-space position to screen space, then into HUD space, so
			// the icon starts over the building. z is cleared so it draws on the HUD plane.
			icon.transform.position = hudCamera.ScreenToWorldPoint(townCamera.WorldToScreenPoint(pos));
			Vector3 iconPos = icon.transform.localPosition;
			iconPos.z = 0;
		    icon.transform.localPosition = iconPos;
			
			anim.Target = DeploymentBar;
			anim.TweenTarget = DeploymentBar;
			anim.CompletedDelegate = BattlePointAnimCompleted;

			yield return new WaitForSeconds(.1f);
		}
	}
	
	void BattlePointAnimCompleted(CollectTweenAnim anim)
	{
		// Clamped at zero because UpdateUnitAmounts may already have lowered the pending count.
		pendingBattlePoints = Math.Max(0, pendingBattlePoints-1);
		UpdateUnitAmounts();
	}
}
