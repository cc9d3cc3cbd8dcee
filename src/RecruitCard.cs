/*
 * Fills a large card view from the card data that GameManager's economy data holds for a card id.
 * Each fill sets the title, rank banner, roman rank, description, artwork, atlases, back-face
 * colours and rank effects. The three SetType overloads serve different screens, and each one
 * stores CardId first. EnableFX, EnableTutorialArrow and OnClickCardInfo read CardId later, so a
 * SetType call must come before them. Atlas lookups go through TownManager's HUD, while the info
 * click finds the HUD by its tag.
 */
using UnityEngine;
using WestModel;

public class RecruitCard : MonoBehaviour 
{
	/// <summary>
	/// Colour defaults are RGB bytes divided by 255; values set in the Unity inspector replace
	/// them.
	/// </summary>
	public GameObject[] CardCorners;
	public UILabel topicName;
	public UILabel Description;
	public UILabel Rank;
	public UISprite RankBannerBGSprite;
	public UILabel RankBannerName;
	public GameObject MergeFXRuggedPrefab;
	public GameObject MergeFXVeteranPrefab;
	public GameObject MergeFXNotoriousPrefab;
	public GameObject MergeFXLegendaryPrefab;
	
	public GameObject RareFX;
	public GameObject EpicFX;
	public GameObject NotoriousFX;
	public GameObject LegendaryFX;
	public GameObject MysteryFloatingFX;
	public GameObject MysteryRevealedFX;
		
	public UISprite InfoBG;

    public UISprite cardSprite;
	public UISprite characterSprite;
	public UISprite InstantSprite;
    public UIAtlas NormalCardAtlas;
    public UIAtlas InstaCardAtlas;
	
	public UISprite BackFaceGradient;
	public UISprite BackFaceEdge;
	public UISprite BackFacePattern;
	public UISprite BackFaceMysteryDetail;
	
	public Color CommonBackColor = new Color(123.0f/255f, 139f/255f, 195f/255f);
	public Color CommonDetailColor = new Color(123.0f/255f, 139f/255f, 195f/255f);
	
	public Color RuggedBackColor = new Color(137.0f/255f, 186.0f/255f, 108.0f/255f);
	public Color RuggedDetailColor = new Color(137.0f/255f, 186.0f/255f, 108.0f/255f);
	
	public Color VeteranBackColor = new Color(236.0f/255f, 178.0f/255f, 90.0f/255f);
	public Color VeteranDetailColor = new Color(236.0f/255f, 178.0f/255f, 90.0f/255f);
	
	public Color NotoriousBackColor = new Color(206.0f/255f, 109.0f/255f, 99.0f/255f);
	public Color NotoriousDetailColor = new Color(206.0f/255f, 109.0f/255f, 99.0f/255f);
	
	public Color LegendaryBackColor = new Color(206.0f/255f, 109.0f/255f, 99.0f/255f);
	public Color LegendaryDetailColor = new Color(206.0f/255f, 109.0f/255f, 99.0f/255f);
	
	public Color MysteryBackColor = new Color(206.0f/255f, 109.0f/255f, 99.0f/255f);
	public Color MysteryDetailColor = new Color(206.0f/255f, 109.0f/255f, 99.0f/255f);
	
	/// <summary>
	/// BackFacePattern shows the first sprite name when SetMystery(true) is called and the second
	/// when SetMystery(false) is called.
	/// </summary>
	public string MysteryCardPatternName = "ui_unit_card_back_mystery_pattern";
	public string DefaultCardPatternName = "ui_unit_card_back_pattern";
	
	/// <summary>
	/// SetType picks one banner sprite per rank: rare for Rugged, epic for Veteran, notorious for
	/// Notorious and Legendary for Legendary.
	/// </summary>
	public string commonRankBannerName;
	public string rareRankBannerName;
	public string epicRankBannerName;
	public string notoriousRankBannerName;
	public string LegendaryRankBannerName;
	
	public UISprite TypeIcon;

	public bool HasRotated;
	public float rotation;
	
	public int index;
	
	/// <summary>
	/// Set by every SetType overload, and read later for effects, the tutorial arrow check and the
	/// card info popup.
	/// </summary>
	public string CardId { get; protected set; }
	
	public GameObject infoHolder;
	public Clickable infoButton;
	
	public Animation IdleAnim;
	
	public GameObject TutorialArrow;
	public GameObject FrontFaceRoot;

    /// <summary>
    /// Offsets stack widgets from the base: card frame +2, instant background +3, artwork +4, texts
    /// and banner +5 to +8, type icon +10, rank and info background +11. The back-face widgets get
    /// +16 to +19, so when they are active they draw over the whole front face.
    /// </summary>
    public void SetDepth(int depth)
    {
        topicName.depth = depth + 5;
        Description.depth = depth + 6;
        Rank.depth = depth + 11;
		
		BackFaceGradient.depth = depth + 16;
		BackFaceEdge.depth = depth + 17;
		BackFacePattern.depth = depth + 18;
		BackFaceMysteryDetail.depth = depth + 19;
		
		cardSprite.depth = depth + 2;
		
		characterSprite.depth = depth + 4;
		
		InstantSprite.depth = depth + 3;
		RankBannerBGSprite.depth = depth + 7;
		RankBannerName.depth = depth + 8;
		TypeIcon.depth = depth + 10;
		InfoBG.depth = depth + 11;
    }

	/** Adds a prefab animation on top of itself. Relies on the card being already loaded and having its UI!
	 * */
	public void StartMergeEffect(int rank)
	{
		// The switch picks the next rank's effect: Common plays the Rugged one and Notorious plays
		// the Legendary one. Legendary and any other rank keep this default.
		GameObject MergeFX = MergeFXRuggedPrefab;
		switch(rank)
		{
			case CardRank.Common: MergeFX = MergeFXRuggedPrefab; break;
			case CardRank.Rugged: MergeFX = MergeFXVeteranPrefab; break;
			case CardRank.Veteran: MergeFX = MergeFXNotoriousPrefab; break;
			case CardRank.Notorious: MergeFX = MergeFXLegendaryPrefab; break;
		}
		
		// The effect is created as a child of the card so that it follows the card's transform.
		Helpers.InstantiateToParent(MergeFX, this.gameObject);
	}
	
	/// <summary>
	/// Used for troop incubator
	/// </summary>
	/// <param name='cardId'>
	/// Card identifier.
	/// </param>
	public void SetType(string cardId, int depth)
	{
		// Stored even when GameManager is missing, so later CardId readers still see the id.
		CardId = cardId;
		
		if(GameManager.instance != null)
		{
			WestModel.CardData d = GameManager.instance.gameEconomyData.GetCardData(cardId);
			
			topicName.text = GameManager.instance.GetRank1CardName(cardId);
			// Instant cards replace the rank-1 name with their localized effect text.
			if (d.IsInstantCard()) topicName.text = Helpers.GetLocalizedCardEffect(d);
			
			RankBannerName.text = GameManager.instance.GetCardRankName(d.Rank);
			Description.text = GameManager.instance.GetCardShortDescription(d);
			
			cardSprite.spriteName = Helpers.GetLargeCardName(d.Rank);

			if(d.Rank == CardRank.Common)
			{
				SetBackfaceColor(d.Rank);
				RankBannerBGSprite.spriteName = commonRankBannerName;
				
				InstantSprite.color = CommonBackColor;
			}
			else if(d.Rank == CardRank.Rugged)
			{
				// Only ranks above Common switch on an effect object here. Each rank branch also
				// tints the back face to match its rank.
				RareFX.SetActive(true);
				
				SetBackfaceColor(d.Rank);
				RankBannerBGSprite.spriteName = rareRankBannerName;
				
				InstantSprite.color = RuggedBackColor;
			}
			else if(d.Rank == CardRank.Veteran)
			{
				EpicFX.SetActive(true);
				
				SetBackfaceColor(d.Rank);
				RankBannerBGSprite.spriteName = epicRankBannerName;
				InstantSprite.color = VeteranBackColor;
				
			}
			else if(d.Rank == CardRank.Notorious)
			{
				NotoriousFX.SetActive(true);
				
				SetBackfaceColor(d.Rank);
				
				RankBannerBGSprite.spriteName = notoriousRankBannerName;
				InstantSprite.color = NotoriousBackColor;
			}
			else if(d.Rank == CardRank.Legendary)
			{
				LegendaryFX.SetActive(true);
				
				SetBackfaceColor(d.Rank);
				
				RankBannerBGSprite.spriteName = LegendaryRankBannerName;
				InstantSprite.color = LegendaryBackColor;
			}
            // Cards with no character type use base artwork. For an id like "abc_3" it reads
            // "abc_1". The id must contain "_", because IndexOf returns -1 otherwise and Substring
            // then throws.
            if (d.CharacterType == WestModel.CharacterType.None)
            {
				InstantSprite.enabled = true;
				TypeIcon.spriteName = "ui_icon_building_upgrade_timer";
				characterSprite.spriteName = Helpers.GetLargeSpriteName(cardId.Substring(0, cardId.IndexOf("_")) + "_1");	
				
				InstantSprite.spriteName = (Helpers.GetLargeSpriteBG());
            }
			
			else
			{
				InstantSprite.enabled = false;
				TypeIcon.spriteName = "ui_icon_raider_upgrade_timer";
				characterSprite.spriteName = Helpers.GetLargeSpriteName(cardId);
			}
				
			Rank.text = Helpers.RankToRoman(d.Rank);
			
			// The atlas is resolved only after spriteName is final, since the lookup is keyed by
			// that name.
			characterSprite.atlas = TownManager.instance.townView.hud.ResolveUIAtlasForSprite(characterSprite.spriteName);
		}
		
		infoButton.gameObject.SetActive(true);
		infoButton.SetEventHandler(OnClickCardInfo);
		
		// This overload leaves the card face-down, with the back face showing and the description
		// hidden.
		SetBackface(true);
		Description.enabled = false;
	}
	/// <summary>
	/// Uses the Clickable on the card's own GameObject, so a click anywhere on the card opens the
	/// info. That component must exist, or the call fails on null.
	/// </summary>
	public void EnableBigInfoCollider()
	{
		Clickable infoButton = this.gameObject.GetComponent<Clickable>();
		infoButton.SetEventHandler(OnClickCardInfo);
	}
	
	
	/// <summary>
	/// Enabling leaves the mystery detail as SetMystery last set it, while disabling always hides
	/// it as well. This keeps the detail from showing without the rest of the back face.
	/// </summary>
	public void SetBackface(bool enable)
	{
		BackFaceGradient.gameObject.SetActive(enable);
		BackFaceEdge.gameObject.SetActive(enable);
		BackFacePattern.gameObject.SetActive(enable);
		
		if(!enable)
		{
			BackFaceMysteryDetail.gameObject.SetActive(enable);
		}
	}
	
	/// <summary>
	/// Set type for reward tier 
	/// </summary>
	/// <param name='cardId'>
	/// Card identifier.
	/// </param>
	public void SetType(string cardId, bool isInfo = false)
	{
		// Unlike the depth overload, this one does not change effects or back-face colours.
		CardId = cardId;
		
		if(GameManager.instance != null)
		{
			WestModel.CardData d = GameManager.instance.gameEconomyData.GetCardData(cardId);
			
			topicName.text = GameManager.instance.GetRank1CardName(cardId);
			RankBannerName.text = GameManager.instance.GetCardRankName(d.Rank);
			
			Description.text = GameManager.instance.GetCardShortDescription(d);
			
			cardSprite.spriteName = Helpers.GetLargeCardName(d.Rank);

			if(d.Rank == CardRank.Common)
			{
				RankBannerBGSprite.spriteName = commonRankBannerName;
				
				InstantSprite.color = CommonBackColor;
			}
			else if(d.Rank == CardRank.Rugged)
			{
				RankBannerBGSprite.spriteName = rareRankBannerName;
				
				InstantSprite.color = RuggedBackColor;
			}
			else if(d.Rank == CardRank.Veteran)
			{
				RankBannerBGSprite.spriteName = epicRankBannerName;
				InstantSprite.color = VeteranBackColor;
				
			}
			else if(d.Rank == CardRank.Notorious)
			{
				RankBannerBGSprite.spriteName = notoriousRankBannerName;
				InstantSprite.color = NotoriousBackColor;
			}
			else if(d.Rank == CardRank.Legendary)
			{
				RankBannerBGSprite.spriteName = LegendaryRankBannerName;
				InstantSprite.color = LegendaryBackColor;
			}
			
            if (d.CharacterType == WestModel.CharacterType.None) 
            {
				InstantSprite.enabled = true;
            	TypeIcon.spriteName = "ui_icon_building_upgrade_timer";
				characterSprite.spriteName = Helpers.GetLargeSpriteName(cardId.Substring(0, cardId.IndexOf("_")) + "_1");	
				
				InstantSprite.spriteName = Helpers.GetLargeSpriteBG();
            }
			
			else
			{
				InstantSprite.enabled = false;
				TypeIcon.spriteName = "ui_icon_raider_upgrade_timer";
				characterSprite.spriteName = Helpers.GetLargeSpriteName(cardId);
			}
					
			Rank.text = Helpers.RankToRoman(d.Rank);
			
			characterSprite.atlas = TownManager.instance.townView.hud.ResolveUIAtlasForSprite(characterSprite.spriteName);
		}
		
		
		// Info mode shows the card face-up with no info button. Otherwise the button is shown and
		// wired to open the card info.
		if(isInfo)
		{
			infoButton.gameObject.SetActive(false);
			SetBackface(false);
			Description.enabled = false;
		}
		else
		{
			infoButton.gameObject.SetActive(true);
			infoButton.SetEventHandler(OnClickCardInfo);
		}
	}
	
	/// <summary>
	/// Set type (tier), and amount of cards gained. I's kind of weird.
	/// </summary>
	/// <param name='cardId'>
	/// Card identifier.
	/// </param>
	/// <param name='amount'>
	/// Amount.
	/// </param>
	/// <param name='isLast'>
	/// Is last.
	/// </param>
	public void SetType(string cardId, int amount, bool isLast)
	{	
		CardId = cardId;
		
		if(GameManager.instance != null)
		{
			WestModel.CardData d = GameManager.instance.gameEconomyData.GetCardData(cardId);
			
			// The last card shows its full face-up front with texts and a working info button.
			// Earlier cards show only the frame and artwork, with labels, type icon, back face and
			// info button hidden.
			if(isLast)
			{
				SetBackface(false);
				topicName.text = GameManager.instance.GetRank1CardName(cardId);
				RankBannerName.text = GameManager.instance.GetCardRankName(d.Rank);
				Description.enabled = false;
				
				cardSprite.spriteName = Helpers.GetLargeCardName(d.Rank);
				
				if(d.Rank == CardRank.Common)
				{
					RankBannerBGSprite.spriteName = commonRankBannerName;
					
					InstantSprite.color = CommonBackColor;
				}
				else if(d.Rank == CardRank.Rugged)
				{
					RankBannerBGSprite.spriteName = rareRankBannerName;
					
					InstantSprite.color = RuggedBackColor;
				}
				else if(d.Rank == CardRank.Veteran)
				{
					RankBannerBGSprite.spriteName = epicRankBannerName;
					InstantSprite.color = VeteranBackColor;
				}
				else if(d.Rank == CardRank.Notorious)
				{
					RankBannerBGSprite.spriteName = notoriousRankBannerName;
					InstantSprite.color = NotoriousBackColor;
				}
				else if(d.Rank == CardRank.Legendary)
				{
					RankBannerBGSprite.spriteName = LegendaryRankBannerName;
					InstantSprite.color = LegendaryBackColor;
				}
				
				if(d.CharacterType == WestModel.CharacterType.None) 
				{
					InstantSprite.enabled = true;
					TypeIcon.spriteName = "ui_icon_building_upgrade_timer";
					characterSprite.spriteName = Helpers.GetLargeSpriteName(cardId.Substring(0, cardId.IndexOf("_")) + "_1");
					
					InstantSprite.spriteName = Helpers.GetLargeSpriteBG();
				}
				
				else
				{
					InstantSprite.enabled = false;
					TypeIcon.spriteName = "ui_icon_raider_upgrade_timer";
					characterSprite.spriteName = Helpers.GetLargeSpriteName(cardId);
				}
					
				Rank.text = Helpers.RankToRoman(d.Rank);
				infoButton.gameObject.SetActive(true);
				infoButton.SetEventHandler(OnClickCardInfo);
			}
			else
			{
				infoButton.gameObject.SetActive(false);
				topicName.enabled = false;
				Description.enabled = false;
				Rank.enabled = false;
				SetBackface(false);
				TypeIcon.enabled = false;
				
				cardSprite.spriteName = Helpers.GetLargeCardName(d.Rank);
				
				if(d.Rank == CardRank.Common)
				{
					RankBannerBGSprite.spriteName = commonRankBannerName;
					
					InstantSprite.color = CommonBackColor;
				}
				else if(d.Rank == CardRank.Rugged)
				{
					RankBannerBGSprite.spriteName = rareRankBannerName;
					
					InstantSprite.color = RuggedBackColor;
				}
				else if(d.Rank == CardRank.Veteran)
				{
					RankBannerBGSprite.spriteName = epicRankBannerName;
					InstantSprite.color = VeteranBackColor;
				}
				else if(d.Rank == CardRank.Notorious)
				{
					RankBannerBGSprite.spriteName = notoriousRankBannerName;
					InstantSprite.color = NotoriousBackColor;
				}
				else if(d.Rank == CardRank.Legendary)
				{
					RankBannerBGSprite.spriteName = LegendaryRankBannerName;
					InstantSprite.color = LegendaryBackColor;
				}
				
				if(d.CharacterType == WestModel.CharacterType.None) 
				{
					InstantSprite.enabled = true;
					TypeIcon.spriteName = "ui_icon_building_upgrade_timer";
					characterSprite.spriteName = Helpers.GetLargeSpriteName(cardId.Substring(0, cardId.IndexOf("_")) + "_1");
					
					InstantSprite.spriteName = Helpers.GetLargeSpriteBG();
				}
				
				else
				{
					InstantSprite.enabled = false;
					TypeIcon.spriteName = "ui_icon_raider_upgrade_timer";
					characterSprite.spriteName = Helpers.GetLargeSpriteName(cardId);
				}
			}
				
				// This atlas is replaced straight away by UpdateAmount's lookup that takes the
				// unlocked flag into account.
				characterSprite.atlas = TownManager.instance.townView.hud.ResolveUIAtlasForSprite(characterSprite.spriteName);
				// Runs only while GameManager exists, and after every sprite name is set, because
				// UpdateAmount looks up atlases by the current names.
				UpdateAmount(amount);
		}
	}
	/// <summary>
	/// Resolves the atlas for five widgets from their current sprite names. An amount of 0 sets
	/// unlockedCard to true, and an amount of 3 sets it to false. The method needs
	/// TownManager.instance and a sprite name already set on each widget.
	/// </summary>
	public void UpdateAmount(int amount)
	{
		TownHUD hud = TownManager.instance.townView.hud;
		bool unlockedCard = amount == 0;
		
		cardSprite.atlas = hud.ResolveUIAtlasForSprite(cardSprite.spriteName, unlockedCard);
		characterSprite.atlas = hud.ResolveUIAtlasForSprite(characterSprite.spriteName, unlockedCard);
		
		InstantSprite.atlas = hud.ResolveUIAtlasForSprite(InstantSprite.spriteName, unlockedCard);
		TypeIcon.atlas = hud.ResolveUIAtlasForSprite(TypeIcon.spriteName, unlockedCard);
		RankBannerBGSprite.atlas = hud.ResolveUIAtlasForSprite(RankBannerBGSprite.spriteName, unlockedCard);
	}
	
	/// <summary>
	/// Turns off all six effect objects, the rank ones and both mystery ones.
	/// </summary>
	public void DisableFX()
	{
		RareFX.SetActive(false);
		EpicFX.SetActive(false);
		NotoriousFX.SetActive(false);
		LegendaryFX.SetActive(false);
		MysteryFloatingFX.SetActive(false);
		MysteryRevealedFX.SetActive(false);
	}
	
	public void EnableFX()
	{
		// Has no GameManager null check and needs CardId from an earlier SetType.
		WestModel.CardData d = GameManager.instance.gameEconomyData.GetCardData(CardId);
		
		// Common matches no case, so a Common card gets no effect.
		switch(d.Rank)
		{
		case CardRank.Rugged:
			RareFX.SetActive(true);
			break;
		case CardRank.Veteran:
			EpicFX.SetActive(true);
			break;
		case CardRank.Notorious:
			NotoriousFX.SetActive(true);
			break;
		case CardRank.Legendary:
			LegendaryFX.SetActive(true);
			break;
		}
	}
	
	public void EnableMysteryFloatingFX()
	{
		MysteryFloatingFX.SetActive(true);
	}
	
	/// <summary>
	/// Swaps the floating mystery effect for the revealed one, so the two never show together.
	/// </summary>
	public void EnableMysteryRevealedFX()
	{
		MysteryFloatingFX.SetActive(false);
		MysteryRevealedFX.SetActive(true);
	}
	
	public void EnableTutorialArrow(string cardId)
	{
		// The arrow appears only during the tutorial, when one of the two recruit steps is allowed
		// and this card's id matches. This method never hides the arrow; DisableTutorialArrow does
		// that.
		if(GameManager.instance.playerModel.GetTutorialStep() >= 0)
		{

			if(TutorialLogic.instance.Allow("recruit-amman") && CardId == cardId)
			{
				TutorialArrow.SetActive(true);
			}
			else if(TutorialLogic.instance.Allow("recruit-slinger") && CardId == cardId)
			{
				TutorialArrow.SetActive(true);
			}		
		}
	}
	
	public void DisableTutorialArrow()
	{
		TutorialArrow.SetActive(false);
	}
	
	protected void OnClickCardInfo (GUIEventTarget target, string eventType)
	{
		// Finds the HUD by its tag instead of through TownManager. If the HUD or its TownHUD
		// component is missing, the click is ignored.
		GameObject hudGO = GameObject.FindGameObjectWithTag("HUD");
		
		if(hudGO == null)
		{
			return;
		}
		
		TownHUD hud = hudGO.GetComponent<TownHUD>();
		
		if(hud == null)
		{
			return;
		}
		
		// Clicks are blocked while the background scrolls or a troop merge is running.
		if(!hud.ScrollingBG && !hud.troopManagement.MergeInProgress)
		{
			// Open card info
			hud.cardInfo.Open(CardId, true);
		}
	}
	
	/// <summary>
	/// Changes only the colours. BackFacePattern keeps whatever sprite SetMystery last gave it.
	/// </summary>
	private void SetBackfaceColor(int rank)
	{
		BackFaceGradient.color = GetBackColor(rank);
		BackFacePattern.color = GetDetailColor(rank);
	}
	
	/// <summary>
	/// Turning the mystery off resets the back face to the Common colours, not to the card's rank
	/// colours.
	/// </summary>
	public void SetMystery(bool isMystery)
	{
		if(isMystery)
		{
			BackFaceGradient.color = MysteryBackColor;
			
			BackFacePattern.spriteName = MysteryCardPatternName;
			BackFacePattern.color = MysteryDetailColor;
			
			BackFaceMysteryDetail.gameObject.SetActive(true);
		}
		else
		{
			BackFaceGradient.color = CommonBackColor;
			
			BackFacePattern.spriteName = DefaultCardPatternName;
			BackFacePattern.color = CommonDetailColor;

			BackFaceMysteryDetail.gameObject.SetActive(false);
		}
	}
	
	private Color GetBackColor(int rank)
	{
		
		Color c = CommonBackColor;
		
		// A rank that matches no case returns the Common back colour.
		switch(rank)
		{
		case CardRank.Common:
			c = CommonBackColor;
			break;
		case CardRank.Rugged:
			c = RuggedBackColor;
			break;
		case CardRank.Veteran:
			c = VeteranBackColor;
			break;
		case CardRank.Notorious:
			c = NotoriousBackColor;
			break;
		case CardRank.Legendary:
			c = LegendaryBackColor;
			break;
			
		}
		
		return c;
	}
	
	private Color GetDetailColor(int rank)
	{
		Color c = CommonDetailColor;
		
		// A rank that matches no case returns the Common detail colour.
		switch(rank)
		{
		case CardRank.Common:
			c = CommonDetailColor;
			break;
		case CardRank.Rugged:
			c = RuggedDetailColor;
			break;
		case CardRank.Veteran:
			c = VeteranDetailColor;
			break;
		case CardRank.Notorious:
			c = NotoriousDetailColor;
			break;
		case CardRank.Legendary:
			c = LegendaryDetailColor;
			break;
			
		}
		
		return c;
	}
}
