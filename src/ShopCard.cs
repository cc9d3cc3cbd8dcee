/*
 * Fills one shop card for either a guard or a building, using level-1 cost data from the economy
 * rules and the town's current count against the limit allowed at the town's current
 * building-dependency level. SetGuardType and SetBuildingType each record what the card shows and
 * set IsAvailable. They then switch labels, atlases and the buy button between a normal look and a
 * black-and-white unavailable look. When the card is unavailable, both scan the dependency levels
 * for the first one that allows more of that type and show it in UnlocksLevel. Both wire the info
 * button to OnInfoClick, which uses the isGuard flag they set to decide between the unit and
 * building info panels.
 */
using System;
using UnityEngine;
using WestModel;

public class ShopCard : MonoBehaviour
{
	public UILabel topicName;
	public UILabel amountCostCoins;
	public UILabel amountCostGoods;
	public UILabel amountCostSteel;
	public UILabel amountBuildTime;
	public UILabel amountLimit;
	public UISprite buildingSprite;
	public UISprite coinsSprite;
	public UISprite goodsSprite;
	public UISprite bgSprite;
	public UISprite iconClock;
	public GameObject buyButton;
	public UILabel UnlocksLevel;
	public UILabel BuyTitle;
	public GUIEventTarget infoButton;
	public UILabel ShortDescription;
	public UITexture buildingTexture;
	public Shader NormalShader;
	public Shader BlackAndWhiteShader;
	public GameObject GoodsPrice;
	public GameObject CoinsPrice;
	public GameObject SteelPrice;
	public Vector2 BottomPrice;
	public Vector2 TopPrice;
	public float amountPositionBuilding;
	public float amountPositionGuard;
	public UIGrid Currencies;

	/// <summary>
	/// Only one of buildingType and guardType is meaningful at a time; isGuard, set by the last Set
	/// call, tells OnInfoClick which one to open.
	/// </summary>
	private BuildingType buildingType;
	private CharacterType guardType;
	private bool isGuard;
	private GameObject buildingVisualization;

	/// <summary>
	/// Local Y that BuyTitle is moved to in SetGuardType when a non-migrated guard's level-1 build
	/// time is zero.
	/// </summary>
	public float BuyTitleYOffset = 3.0f;

	/// <summary>
	/// True when the player may place another of this type; set by SetGuardType or SetBuildingType
	/// and used to choose normal or black-and-white visuals.
	/// </summary>
	public bool IsAvailable
	{
		get;
		protected set;
	}

	public BuildingType GetBuildingType()
	{
		return this.buildingType;
	}

	public CharacterType GetGuardType()
	{
		return this.guardType;
	}

	/// <summary>
	/// A guard's cost, count and limit are all taken from the building that houses it
	/// (GetBuildingForGuard), at building level 1.
	/// </summary>
	public void SetGuardType(CharacterType guardType, string spriteName)
	{
		this.guardType = guardType;
		this.isGuard = true;
		this.buildingSprite.spriteName = spriteName;

		GameManager manager = GameManager.instance;
		GameEconomyData gameRules = manager.gameEconomyData;
		BuildingData buildingData = gameRules.GetBuildingData(gameRules.GetBuildingForGuard(guardType));
		BuildingLevelData buildingLevelData = buildingData.GetLevelData(1);

		// The limit comes from the dependency level data for the town's current dependency level,
		// so it grows only as that level rises.
		int maxCourtLevel = manager.playerModel.Town.GetBuildingDependencyLevel();
		BuildingDependencyLevelData courtLevel = gameRules.BuildingDependencyData.GetLevelData(maxCourtLevel);

		int currentBuildingCount = manager.playerModel.Town.GetBuildingAmount(gameRules.GetBuildingForGuard(guardType));
		int maxGuardCount = courtLevel.GetBuildingAmount(gameRules.GetBuildingForGuard(guardType));
		int migratedGuardCount = manager.playerModel.GetMigratedGuardAmount(guardType);

		// Migrated guards make the card available even when the limit is reached; for example, 3
		// built of 3 allowed with 1 migrated is still available.
		if (migratedGuardCount > 0)
		{
			this.IsAvailable = true;
		}
		else
		{
			this.IsAvailable = currentBuildingCount < maxGuardCount;
		}

		this.topicName.text = manager.GetCharacterName(guardType);

		// Migrated guards are shown as free, with zero build time, instead of the building's
		// level-1 prices.
		if (migratedGuardCount > 0)
		{
			this.amountCostCoins.text = LocalizationManager.GetText("LOC_PREMIUM_FREE");
			this.amountCostGoods.text = LocalizationManager.GetText("LOC_PREMIUM_FREE");
			this.amountBuildTime.text = "0";
		}
		else
		{
			this.amountCostCoins.text = Helpers.FormatNumber(buildingLevelData.CostCoins);
			this.amountCostGoods.text = Helpers.FormatNumber(buildingLevelData.CostGoods);
			this.amountCostSteel.text = Helpers.FormatNumber(buildingLevelData.CostSteel);

			CoinsPrice.SetActive(buildingLevelData.CostCoins > 0);
			GoodsPrice.SetActive(buildingLevelData.CostGoods > 0);
			SteelPrice.SetActive(buildingLevelData.CostSteel > 0);

			// With no build time there is nothing to show under the title, so BuyTitle is moved to
			// BuyTitleYOffset; nothing in this method moves it back.
			if (buildingLevelData.BuildTime == 0)
			{
				BuyTitle.transform.localPosition = new Vector3(BuyTitle.transform.localPosition.x, BuyTitleYOffset, BuyTitle.transform.localPosition.z);
			}

			this.amountBuildTime.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromSeconds(buildingLevelData.BuildTime));
		}

		// Shows built versus allowed, e.g. "2/3", and places the label at the guard position.
		this.amountLimit.text = currentBuildingCount + "/" + maxGuardCount;
		this.amountLimit.transform.localPosition = new Vector3(this.amountLimit.transform.localPosition.x, this.amountPositionGuard, this.amountLimit.transform.localPosition.z);
		
		ShortDescription.text = manager.GetShopDescription(guardType);
		
		// Hidden by default; only the unavailable branch may enable it again, and only if a higher
		// level raises the limit.
		UnlocksLevel.enabled = false;
		
		if (this.IsAvailable)
		{
			this.topicName.enabled = true;
			this.amountCostCoins.enabled = true;
			this.amountCostGoods.enabled = true;
			this.amountBuildTime.enabled = true;
			this.amountLimit.enabled = true;

			this.coinsSprite.enabled = true;
			this.goodsSprite.enabled = true;

			TownHUD hud = TownManager.instance.townView.hud;
			
			this.buildingSprite.atlas = hud.CompressedNormalAtlas;
			this.bgSprite.atlas = hud.CompressedNormalAtlas;
		}
		else
		{
			//if chief (or something like that) next level is not yet unlocked
			UnlocksLevel.enabled  = false;
			// Scans levels 1 to MaxLevel-1 of the Courthouse for the first level whose allowance
			// for the guard's building exceeds the current limit. For example, with a limit of 1
			// and level 3 allowing 2, nextLevel becomes 3. If no level qualifies, nextLevel stays
			// 1 and the label stays hidden.
			int nextLevel = 1;
			for ( int i = 1; i < gameRules.GetBuildingData(BuildingType.Courthouse).MaxLevel ; i++ )
			{
				BuildingDependencyLevelData model = gameRules.BuildingDependencyData.GetLevelData(i);
				if ( model.GetBuildingAmount(gameRules.GetBuildingForGuard(guardType) ) > maxGuardCount)
				{
					nextLevel = i;
					UnlocksLevel.enabled = true;
					break;
				}
			}
			// With none built the text asks the player to unlock the type; otherwise it asks to
			// unlock more, both with nextLevel as the argument.
			if (currentBuildingCount == 0)
			{
				UnlocksLevel.text = LocalizationManager.GetText("LOC_UNLOCK_COURTHOUSE", new object[] { nextLevel });
			}
			else
			{
				UnlocksLevel.text = LocalizationManager.GetText("LOC_UNLOCK_MORE_COURTHOUSE", new object[] { nextLevel });
			}

			this.topicName.enabled = true;
			this.amountLimit.enabled = true;

			// The buy button is hidden here; the available branch does not set it active.
			this.buyButton.SetActive(false);
			
			TownHUD hud = TownManager.instance.townView.hud;
			
			this.buildingSprite.atlas = hud.CompressedBlackAndWhiteAtlas;
			this.bgSprite.atlas = hud.CompressedBlackAndWhiteAtlas;
		}
		
		// Guard cards draw from buildingSprite, so the texture and the clock icon are hidden.
		this.iconClock.enabled = false;
		this.buildingTexture.enabled = false;

		infoButton.SetEventHandler(OnInfoClick);

		// Currencies is optional and is enabled only when assigned.
		if (Currencies != null)
		{
			Currencies.enabled = true;
		}

	}

	/// <summary>
	/// Copies the main texture from another UITexture; a null argument leaves the current texture
	/// as it is.
	/// </summary>
	public void SetTexture(UITexture bTexture)
	{
		if (bTexture == null)
		{
			return;
		}
		buildingTexture.mainTexture = bTexture.mainTexture;
	}

	/// <summary>
	/// Without a GameManager, only the type, sprite name and info handler are set and IsAvailable
	/// keeps its earlier value.
	/// </summary>
	public void SetBuildingType(BuildingType buildingType, string spriteName, UITexture bTexture)
	{
		this.buildingType = buildingType;
		this.isGuard = false;
		this.buildingSprite.spriteName = spriteName;

		if (GameManager.instance != null)
		{
			GameManager manager = GameManager.instance;
			GameEconomyData gameRules = manager.gameEconomyData;
			BuildingData buildingData = gameRules.GetBuildingData(buildingType);
			BuildingLevelData buildingLevelData = buildingData.GetLevelData(1);

			this.topicName.text = GameManager.instance.GetBuildingName(buildingType);
			this.amountCostCoins.text = Helpers.FormatNumber(buildingLevelData.CostCoins);
			this.amountCostGoods.text = Helpers.FormatNumber(buildingLevelData.CostGoods);
			this.amountCostSteel.text = Helpers.FormatNumber(buildingLevelData.CostSteel);
			
			CoinsPrice.SetActive(buildingLevelData.CostCoins > 0);
			GoodsPrice.SetActive(buildingLevelData.CostGoods > 0);
			SteelPrice.SetActive(buildingLevelData.CostSteel > 0);

			this.amountBuildTime.text = Helpers.FormatTime2ofDHMS(TimeSpan.FromSeconds(buildingLevelData.BuildTime));
			
			ShortDescription.text = manager.GetShopDescription(buildingType);
			
			int maxCourtLevel = GameManager.instance.playerModel.Town.GetBuildingDependencyLevel();
			BuildingDependencyLevelData courtLevel = GameManager.instance.gameEconomyData.BuildingDependencyData.GetLevelData(maxCourtLevel);

			int currentBuildingCount = manager.playerModel.Town.GetBuildingAmount(buildingType);
			int maxBuildingCount = courtLevel.GetBuildingAmount(buildingType);
			this.amountLimit.text = currentBuildingCount + "/" + maxBuildingCount;
			// Mine and MudPit keep their limit label where it is; they also use a sprite rather
			// than a texture further down.
			if (buildingType != BuildingType.Mine && buildingType != BuildingType.MudPit)
			{
				this.amountLimit.transform.localPosition = new Vector3(this.amountLimit.transform.localPosition.x, this.amountPositionBuilding, this.amountLimit.transform.localPosition.z);
			}

			// Base availability from the count and limit; the tutorial checks below can only turn
			// it off.
			this.IsAvailable = (currentBuildingCount < maxBuildingCount);

			//Hide fort
			if (buildingType == BuildingType.Fort || buildingData.IsVanity)
			{
				if (TutorialLogic.instance.Running)
				{
					this.IsAvailable = false;
				}
			}

			// The Pony Express should not be available to buy until it has been unlocked during the tutorial
			if (buildingType == BuildingType.PonyExpress)
			{
				// While the tutorial is running, the Pony Express is offered only at tutorial step
				// 16.
				if (TutorialLogic.instance.Running && GameManager.instance.playerModel.GetTutorialStep () != 16)
				{
					this.IsAvailable = false;
				}
			}

			UnlocksLevel.enabled  = false;
			if (!this.IsAvailable)
			{
				//if chief (or something like that) next level is not yet unlocked
				UnlocksLevel.enabled  = false;
				int nextLevel = 1;
				// Same next-level scan as for guards, checked against this building's own
				// allowance.
				for ( int i = 1; i < gameRules.GetBuildingData(BuildingType.Courthouse).MaxLevel ; i++ )
				{
					BuildingDependencyLevelData model = gameRules.BuildingDependencyData.GetLevelData(i);
					if ( model.GetBuildingAmount(buildingType ) > maxBuildingCount)
					{
						nextLevel = i;
						UnlocksLevel.enabled = true;
						break;
					}
				}
				if (currentBuildingCount == 0)
				{
					UnlocksLevel.text = LocalizationManager.GetText("LOC_UNLOCK_COURTHOUSE", new object[] { nextLevel });
				}
				else
				{
					UnlocksLevel.text = LocalizationManager.GetText("LOC_UNLOCK_MORE_COURTHOUSE", new object[] { nextLevel });
				}

				this.amountLimit.enabled = true;
				this.topicName.enabled = true;

				this.buyButton.SetActive(false);
				
				TownHUD hud = TownManager.instance.townView.hud;
				
				this.buildingSprite.atlas = hud.CompressedBlackAndWhiteAtlas;
				this.bgSprite.atlas = hud.CompressedBlackAndWhiteAtlas;
			}
			else
			{
				this.topicName.enabled = true;
				this.amountCostCoins.enabled = true;
				this.amountCostGoods.enabled = true;
				this.amountBuildTime.enabled = true;
				this.amountLimit.enabled = true;

				this.coinsSprite.enabled = true;
				this.goodsSprite.enabled = true;

				TownHUD hud = TownManager.instance.townView.hud;
				
				this.buildingSprite.atlas = hud.CompressedNormalAtlas;
				this.bgSprite.atlas = hud.CompressedNormalAtlas;
			}

			// On this path bTexture must not be null, because its mainTexture is read directly;
			// the shader is chosen to match availability.
			if (buildingType != BuildingType.Mine && buildingType != BuildingType.MudPit)
			{
				buildingTexture.enabled = true;
				this.buildingTexture.mainTexture = bTexture.mainTexture;
				if (IsAvailable)
				{
					this.buildingTexture.shader = NormalShader;
				}
				else
				{
					this.buildingTexture.shader = BlackAndWhiteShader;
				}
				this.buildingSprite.enabled = false;
			}
			else
			{
				this.buildingTexture.enabled = false;
				this.buildingSprite.enabled = true;
				// Mine and MudPit swap to their trap image name and take the atlas that matches
				// their availability.
				this.buildingSprite.spriteName = Helpers.GetTrapImageName(buildingType);

				TownHUD hud = TownManager.instance.townView.hud;
				if (IsAvailable)
				{
					this.buildingSprite.atlas = hud.CompressedNormalAtlas;
					this.bgSprite.atlas = hud.CompressedNormalAtlas;
				}
				else
				{
					this.buildingSprite.atlas = hud.CompressedBlackAndWhiteAtlas;
					this.bgSprite.atlas = hud.CompressedBlackAndWhiteAtlas;
				}

			}
		}
		
		infoButton.SetEventHandler(OnInfoClick);
		if (Currencies != null)
		{
			Currencies.enabled = true;
		}
	}

	/// <summary>
	/// Looks up the HUD by tag on each click and opens the info panel at level 1 for whichever type
	/// the last Set call stored.
	/// </summary>
	public void OnInfoClick(GUIEventTarget eventTarget, string eventType)
	{
		TownHUD hud = GameObject.FindGameObjectWithTag("HUD").GetComponent<TownHUD>();
		if (isGuard)
		{
			hud.unitInfo.Open(guardType, 1, false);
		}
		else
		{
			hud.buildingInfo.Open(buildingType, 1);
		}
	}
}
