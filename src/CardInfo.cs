/*
 * Shows a popup with one card's details: stat rows for a unit card, effect texts for an instant
 * card, plus merge, use and remove buttons. Open(cardId, infoOnly, trueCombine) stores its three
 * inputs and calls the base Open, and OnOpen rebuilds the image, texts, button states and
 * statistic rows from them; OnClose destroys the image and rows again. Merging takes two clicks:
 * the first merge button reopens the popup on the combined card with trueCombine set and keeps the
 * source card in oldCardData, and the second button runs the combine command against that source.
 * Tutorial state and MergeAllowed gate the merge paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CardInfo : PopupController
{
	/// <summary>
	/// X position given to the description while the remove button is shown; AdjustDescription uses
	/// 0 otherwise.
	/// </summary>
	public float CardDescriptionOffsetWithTrashcan = 50f;
	public GUIEventTarget ClickableCancel;
	public GUIEventTarget ClickableBG;
	public GUIEventTarget ClickableCombineUnit;
	public GUIEventTarget ClickableCombineInstant;
	public GUIEventTarget ClickableUseInstant;
	public GUIEventTarget ClickableCombine;
	public GUIEventTarget ClickableCombineSteel;
	public GUIEventTarget ClickableRemove;

	public UISprite UnitButtonImage;
	public UISprite UnitButtonBackground;
	public UISprite InstantCombineBackground;
	public UISprite InstantActionIcon;

	public UISprite CoinsIcon;
	public UISprite GoodsIcon;

	public GameObject StatisticHolder;
	public GameObject StatisticPrefab;

	public GameObject InstantInfo;

	public GameObject CardImageHolder;
	public GameObject CardImagePrefab;

	public UILabel CardDescription;
	public UILabel CardTitle;

	public UILabel CostCoins;
	public UILabel CostGoods;

	public UISprite IconCoinsSteel;
	public UISprite IconGoodsSteel;
	public UILabel CostCoinsSteel;
	public UILabel CostGoodsSteel;
	public UILabel CostSteel;

	/// <summary>
	/// Background sprite names: disabled when a merge is impossible, error when only more copies
	/// are missing, ok when the merge can go ahead.
	/// </summary>
	public string ButtonBackgroundDisabled = "ui_btn_bg_disabled";
	public string ButtonBackgroundError = "ui_button_bg_mission";
	public string ButtonBackgroundOk = "ui_btn_bg_gold_goods";

	public UILabel InstantUseDescription;
	public UILabel InstantCombineDescription;
	public UILabel UnitCombineDescription;
	public UILabel InstantShortDescription;
	public UILabel InstantUseDescription2;

	/// <summary>
	/// Card shown now, reloaded from economy data in OnOpen; after the first merge click it is the
	/// combined card, not the source.
	/// </summary>
	protected WestModel.CardData cardData;

	private List<CardStatistic> statistics;
	/// <summary>
	/// Vertical spacing of statistic rows: row i sits at y = -(i * 40), so the third row is at -80.
	/// </summary>
	private static float statisticOffset = 40f;
	/// <summary>
	/// Y position of StatisticHolder in the info-only layout; statisticHolderOffset is the one for
	/// the normal layout.
	/// </summary>
	private static float emptyStatisticOffset = 148f;
	private static float statisticHolderOffset = 222f;
	/// <summary>
	/// Source card of a pending merge, set by OnClickableCombineFake before reopening;
	/// OnClickableCombine builds its command from it, so it must be set before the real merge
	/// button is clicked.
	/// </summary>
	private WestModel.CardData oldCardData;

	private RecruitCard cardImage;
	/// <summary>
	/// cardId, infoOnly and trueCombine are the inputs for OnOpen and are kept as fields because
	/// the base Open() takes no arguments.
	/// </summary>
	private string cardId = null;
	private bool infoOnly = false;
	private bool trueCombine = false;

	public CardInfo() : base()
	{
		
	}

	protected override void Start()
	{
		base.Start();
		// Both unit and instant merge buttons lead to the first merge step; the plain and steel
		// buttons both lead to the real merge.
		SetEventHandler(ClickableCancel, OnCloseClick);
		SetEventHandler(ClickableBG, OnCloseClick);
		SetEventHandler(ClickableCombineUnit, OnClickableCombineFake);
		SetEventHandler(ClickableCombineInstant, OnClickableCombineFake);
		SetEventHandler(ClickableUseInstant, OnClickableUseInstant);
		SetEventHandler(ClickableCombine, OnClickableCombine);
		SetEventHandler(ClickableCombineSteel, OnClickableCombine);
		SetEventHandler(ClickableRemove, OnClickableRemove);
		// Closes the popup once the handlers are wired.
		Close(false, null, false);
	}

	/// <summary>
	/// While the tutorial runs and a use or merge button is visible, the close click is ignored; in
	/// every other case the popup closes.
	/// </summary>
	public void OnCloseClick(GUIEventTarget eventTarget, string eventType)
	{
		if (ClickableUseInstant.gameObject.activeSelf || ClickableCombine.gameObject.activeSelf || ClickableCombineUnit.gameObject.activeSelf)
		{
			if (TutorialLogic.instance.Running)
			{
				return;
			}
		}

		Close();
	}

	/// <summary>
	/// Also called directly by OnClickableCombineFake before OnOpen, so the merge view is built on
	/// an empty image holder and empty stat list.
	/// </summary>
	protected override void OnClose()
	{
		ClearCard();
		ClearStatistics();
	}

	protected void ClearCard()
	{
		if (cardImage != null)
		{
			UnityEngine.Object.Destroy(cardImage.gameObject);
			cardImage = null;
		}
	}
	
	/// <summary>
	/// First merge step. It returns silently when merging is off outside the tutorial or the
	/// tutorial disallows "card-merge". Outside the tutorial it stops with a notification when
	/// there is no higher card, the saloon is too low, or too few copies are held; with
	/// CombineCount 5 and 3 available it reports 2 more needed. Otherwise it reopens the popup on
	/// the combined card in merge mode.
	/// </summary>
	public void OnClickableCombineFake(GUIEventTarget eventTarget, string eventType)
	{
		WestModel.PlayerModel playerModel = GameManager.instance.playerModel;
		if (!playerModel.MergeAllowed && !TutorialLogic.instance.Running || TutorialLogic.instance.Running && !TutorialLogic.instance.Allow("card-merge"))
		{
			return;
		}
		// This local shadows the field: it is the combined card, while this.cardData is still the
		// source.
		WestModel.CardData cardData = playerModel.Troops.GetCombinedCard(this.cardData);
		if (!TutorialLogic.instance.Running)
		{
			if (cardData == null)
			{
				TownManager.instance.townView.hud.SetNotification("LOC_CARD_COMBINE_MAXRANK", 4f);
				return;
			}
			else if (cardData.SaloonLevelUnlock > playerModel.Town.GetBuilding(WestModel.BuildingType.Saloon).Level)
			{
				TownManager.instance.townView.hud.SetNotificationText(LocalizationManager.GetText("LOC_CARD_COMBINE_SALOONREQUIRED", new object[] {
					cardData.SaloonLevelUnlock
				}), 4f);
				return;
			}
			else if (cardData.CombineCount > playerModel.Troops.GetAvailableCardAmount(this.cardData.Id))
			{
				TownManager.instance.townView.hud.SetNotificationText(LocalizationManager.GetText("LOC_CARD_COMBINE_BUTTON_NEEDMORECARDS", new object[] {
					Helpers.NumbersToString(cardData.CombineCount - playerModel.Troops.GetAvailableCardAmount(this.cardData.Id))
				}), 4f);
				return;
			}
		}

		// oldCardData must take the source before OnOpen reloads the field from the new cardId, or
		// the source would be lost.
		oldCardData = this.cardData;
		cardId = cardData.Id;
		infoOnly = false;
		trueCombine = true;
		GameManager.instance.NotifyClick(eventTarget, "merge-card");
		OnClose();
		OnOpen();
	}

	/// <summary>
	/// Second merge step. It repeats the first step's gate and checks against oldCardData, then
	/// flags a merge in progress. Outside the tutorial it sends CombineCardsCommand with the
	/// combined card's costs through the currency-consuming call, whose handler plays the merge on
	/// OK and clears the flag on any other result; in the tutorial no command is sent and only the
	/// UI merge plays.
	/// </summary>
	public void OnClickableCombine(GUIEventTarget eventTarget, string eventType)
	{
		WestModel.PlayerModel playerModel = GameManager.instance.playerModel;
		// Looked up before the checks; null when the source has no higher card, which the checks
		// below report outside the tutorial.
		WestModel.CardData combined = playerModel.Troops.GetCombinedCard(oldCardData);
		TownHUD hud = TownManager.instance.townView.hud;
		if (!playerModel.MergeAllowed && !TutorialLogic.instance.Running || TutorialLogic.instance.Running && !TutorialLogic.instance.Allow("card-merge"))
		{
			return;
		}
		if (!TutorialLogic.instance.Running)
		{
			if (combined == null)
			{
				hud.SetNotification("LOC_CARD_COMBINE_MAXRANK", 4f);
				return;
			}
			else if (combined.SaloonLevelUnlock > playerModel.Town.GetBuilding(WestModel.BuildingType.Saloon).Level)
			{
				hud.SetNotificationText(LocalizationManager.GetText("LOC_CARD_COMBINE_SALOONREQUIRED", new object[] {
					combined.SaloonLevelUnlock
				}), 4f);
				return;
			}
			else if (combined.CombineCount > playerModel.Troops.GetAvailableCardAmount(oldCardData.Id))
			{
				hud.SetNotificationText(LocalizationManager.GetText("LOC_CARD_COMBINE_BUTTON_NEEDMORECARDS", new object[] {
					Helpers.NumbersToString(combined.CombineCount - playerModel.Troops.GetAvailableCardAmount(oldCardData.Id))
				}), 4f);
				return;
			}
		}

		// Set before the command so it stays on while the result is pending; in this file it is
		// cleared only on a non-OK result.
		hud.troopManagement.MergeInProgress = true;

		if (!TutorialLogic.instance.Running)
		{
			var modelCommand = new WestModel.CombineCardsCommand(playerModel.Troops);
			modelCommand.CardId = oldCardData.Id;
			modelCommand.CostCoins = combined.CombineCostCoins;
			modelCommand.CostGoods = combined.CombineCostGoods;
			modelCommand.CostSteel = combined.CombineCostSteel;
			GameManager.instance.ExecuteConsumeCurrencyCommand(modelCommand, new ConfirmationHandler(delegate (WestModel.DrillModelResult result)
			{
				if (result == WestModel.DrillModelResult.OK)
				{
					ShowMergeInUI(combined, oldCardData);
				}
				else
				{
					hud.troopManagement.MergeInProgress = false;
				}
			}), this);
		}
		else
		{
			ShowMergeInUI(combined, oldCardData);
		}
		

		// Runs right after the command is sent, without waiting for its result.
		GameManager.instance.NotifyClick(eventTarget, "merge-card");
	}

	/// <summary>
	/// Reports the merge by the source card's name, hides that card's merge notification, closes
	/// the popup, then starts the merge effect and sound.
	/// </summary>
	private void ShowMergeInUI(WestModel.CardData combined, WestModel.CardData old)
	{
		TownHUD hud = TownManager.instance.townView.hud;
		hud.SetNotificationText(LocalizationManager.GetText("LOC_CARD_COMBINE_NOTIFICATION", new object[] {
					GameManager.instance.GetCardName(old.Id)
				}), 4f);
		hud.troopManagement.HideMergeNotification(old.Id);
		Close();
		hud.StartMergeEffect(old.Id);
		AudioManager.PlayEffect(AudioManager.instance.CardMerge);
	}

	public void OnClickableUseInstant(GUIEventTarget eventTarget, string eventType)
	{
		// On any result other than OK the popup stays open and nothing else happens.
		if (GameManager.instance.UseTownCard(cardData) == WestModel.DrillModelResult.OK)
		{
			TownManager.instance.townView.hud.OnClickMap(eventTarget, eventType);
			Close();
			GameManager.instance.NotifyClick(eventTarget, "activate-card");
		}
	}
	
	/// <summary>
	/// Ignored during the tutorial. Otherwise opens a confirmation; confirming removes one copy of
	/// the shown card through a model command and closes the popup on OK, or shows a cannot-delete
	/// notification on any other result, while cancelling does nothing.
	/// </summary>
	public void OnClickableRemove(GUIEventTarget eventTarget, string eventType)
	{
		TownHUD hud = TownManager.instance.townView.hud;
		if (TutorialLogic.instance.Running)
		{
			return;
		}

		hud.confirmation.SetContent(
			  LocalizationManager.GetText("LOC_REMOVECARD_TITLE"),
			  LocalizationManager.GetText("LOC_REMOVECARD_MESSAGE", new object[]{ GameManager.instance.GetCardName(cardData.Id) }),
			  LocalizationManager.GetText("LOC_OK"),
			  LocalizationManager.GetText("LOC_CANCEL")
			);
		hud.confirmation.SetListeners(
			delegate (GUIEventTarget t, string e)
			{
				var removeCardCommand = new WestModel.RemoveCardCommand(GameManager.instance.playerModel.Troops);
				removeCardCommand.CardId = cardData.Id;
				removeCardCommand.Amount = 1;
				var response = GameManager.instance.modelManager.ExecuteCommand(removeCardCommand);
				var respond = response as WestModel.DrillModelCommandRespond;
				var result = respond.GetModelResult();
				if (result == WestModel.DrillModelResult.OK)
				{
					Close();
				}
				else
				{
					hud.SetNotification(LocalizationManager.GetText("LOC_CANNOT_DELETE"), 4f);
				}
			} ,
			delegate (GUIEventTarget t, string e)
			{
				//jos peruutetaan, ei tehdä mitään.
			} );
		hud.confirmation.Open();
	}

	/// <summary>
	/// The fields have to be set before Open() because OnOpen reads them.
	/// </summary>
	public void Open(string cardId, bool infoOnly = false, bool trueCombine = false)
	{
		this.cardId = cardId;
		this.infoOnly = infoOnly;
		this.trueCombine = trueCombine;
		Open();
	}

	/// <summary>
	/// Rebuilds the whole popup: clears stat rows, reloads cardData, replaces the image, then
	/// branches on CharacterType, where units get stat rows and a unit merge label and cards of
	/// type None get instant texts. After that infoOnly hides action buttons, the remove button and
	/// description position are set, and trueCombine swaps in the real merge button with its costs.
	/// </summary>
	protected override void OnOpen()
	{
		ClearStatistics();

		cardData = GameManager.instance.gameEconomyData.GetCardData(cardId);
		// Destroys any image left from an earlier open before creating the new one.
		if (cardImage != null)
		{
			UnityEngine.Object.Destroy(cardImage.gameObject);
			cardImage = null;
		}
		GameObject cardImageObject = Helpers.InstantiateToParent(CardImagePrefab, CardImageHolder);
		cardImageObject.transform.localPosition = Vector3.zero;
		cardImage = cardImageObject.GetComponent<RecruitCard>();
		cardImage.SetType(cardId, true);

		CardTitle.text = GameManager.instance.GetCardName(cardId);
		CardDescription.text = GameManager.instance.GetCardDescription(cardId);
		if (cardData.CharacterType != WestModel.CharacterType.None)
		{
			ClickableCombineUnit.gameObject.SetActive(true);
			ClickableCombineInstant.gameObject.SetActive(false);
			ClickableUseInstant.gameObject.SetActive(false);
			StatisticHolder.SetActive(true);
			InstantInfo.SetActive(false);

			SetUpStatistics();

			UnitButtonImage.spriteName = Helpers.GetMediumSpriteName(cardId);
			
			WestModel.PlayerModel playerModel = GameManager.instance.playerModel;
			// Same combined-card checks as the click handlers, here only choosing label and
			// background: no higher card or too low saloon gives disabled, too few copies gives
			// error with the missing count, otherwise the merge text with count and rank.
			WestModel.CardData cardData = playerModel.Troops.GetCombinedCard(this.cardData);
			if (TutorialLogic.instance.Running && !TutorialLogic.instance.Allow("card-merge") || (!TutorialLogic.instance.Running && !playerModel.MergeAllowed))
			{
				UnitCombineDescription.text = LocalizationManager.GetText("LOC_MERGE_NOT_AVAILABLE");
				UnitButtonBackground.spriteName = ButtonBackgroundDisabled;
			}
			else
			{
				if (cardData == null)
				{
					UnitCombineDescription.text = LocalizationManager.GetText("LOC_CARD_COMBINE_BUTTON_MAXRANK");
					UnitButtonBackground.spriteName = ButtonBackgroundDisabled;
				}
				else if (cardData.SaloonLevelUnlock > playerModel.Town.GetBuilding(WestModel.BuildingType.Saloon).Level)
				{
					UnitCombineDescription.text = LocalizationManager.GetText("LOC_CARD_COMBINE_BUTTON_SALOONREQUIRED", new object[] {
						cardData.SaloonLevelUnlock
					} );
					UnitButtonBackground.spriteName = ButtonBackgroundDisabled;
				}
				else if (cardData.CombineCount > playerModel.Troops.GetAvailableCardAmount(this.cardData.Id))
				{
					UnitCombineDescription.text = LocalizationManager.GetText("LOC_CARD_COMBINE_BUTTON_NEEDMORECARDS", new object[] {
						Helpers.NumbersToString(cardData.CombineCount - playerModel.Troops.GetAvailableCardAmount(this.cardData.Id))
					});
					UnitButtonBackground.spriteName = ButtonBackgroundError;
				}
				else
				{
					UnitCombineDescription.text = LocalizationManager.GetText("LOC_CARD_COMBINE_BUTTON_MERGE", new object[] {
						cardData.CombineCount,
						Helpers.RankToString(cardData.Rank)
					});
					UnitButtonBackground.spriteName = ButtonBackgroundOk;
				}

				// During the tutorial, for the rank 1 Gunslinger, the merge label and ok
				// background overwrite whatever the checks above chose.
				if (TutorialLogic.instance.Running && TutorialLogic.instance.Allow("card-merge") && cardId == WestModel.CardData.GetId(WestModel.CardName.Gunslinger, 1))
				{
					UnitCombineDescription.text = LocalizationManager.GetText("LOC_CARD_COMBINE_BUTTON_MERGE", new object[] {
						cardData.CombineCount,
						Helpers.RankToString(cardData.Rank)
					});
					UnitButtonBackground.spriteName = ButtonBackgroundOk;
				}
			}
		}
		else
		{
			ClickableCombineUnit.gameObject.SetActive(false);
			ClickableCombineInstant.gameObject.SetActive(true);
			ClickableUseInstant.gameObject.SetActive(true);
			StatisticHolder.SetActive(false);
			InstantInfo.SetActive(true);

			WestModel.PlayerModel playerModel = GameManager.instance.playerModel;
			WestModel.CardData cardData = playerModel.Troops.GetCombinedCard(this.cardData);
			if (TutorialLogic.instance.Running && !TutorialLogic.instance.Allow("card-merge") || (!TutorialLogic.instance.Running && !playerModel.MergeAllowed))
			{
				InstantCombineDescription.text = LocalizationManager.GetText("LOC_MERGE_NOT_AVAILABLE");
				InstantCombineBackground.spriteName = ButtonBackgroundDisabled;
			}
			else if (cardData == null)
			{
				InstantCombineDescription.text = LocalizationManager.GetText("LOC_CARD_COMBINE_INSTANT_MAXRANK");
				InstantCombineBackground.spriteName = ButtonBackgroundDisabled;
			}
			else if (cardData.SaloonLevelUnlock > playerModel.Town.GetBuilding(WestModel.BuildingType.Saloon).Level)
			{
				InstantCombineDescription.text = LocalizationManager.GetText("LOC_CARD_COMBINE_INSTANT_SALOONREQUIRED", new object[] {
					cardData.SaloonLevelUnlock
				} );
				InstantCombineBackground.spriteName = ButtonBackgroundDisabled;
			}
			else if (cardData.CombineCount > playerModel.Troops.GetAvailableCardAmount(this.cardData.Id))
			{
				InstantCombineDescription.text = LocalizationManager.GetText("LOC_CARD_COMBINE_INSTANT_NEEDMORECARDS", new object[] {
					Helpers.NumbersToString(cardData.CombineCount - playerModel.Troops.GetAvailableCardAmount(this.cardData.Id))
				});
				InstantCombineBackground.spriteName = ButtonBackgroundError;
			}
			else
			{
				InstantCombineDescription.text = LocalizationManager.GetText("LOC_CARD_COMBINE_INSTANT_MERGE", new object[] {
					cardData.CombineCount,
					Helpers.RankToString(cardData.Rank)
				});
				InstantCombineBackground.spriteName = ButtonBackgroundOk;
			}

			InstantUseDescription.text = GameManager.instance.GetCardEffectDescription(this.cardData);
			InstantUseDescription2.text = GameManager.instance.GetCardEffectDescription(this.cardData);
			InstantShortDescription.text = GameManager.instance.GetCardShortDescription(this.cardData);
			InstantActionIcon.spriteName = Helpers.GetSpeedUpIconImageName(this.cardData.Name);
			// The icon sprite is set but the icon is kept hidden.
			InstantActionIcon.enabled = false;
		}		

		// infoOnly hides the three action buttons and uses the info-only height; otherwise
		// InstantInfo is hidden here and shown again below only for an instant card in merge mode.
		if (infoOnly)
		{
			ClickableCombineUnit.gameObject.SetActive(false);
			ClickableCombineInstant.gameObject.SetActive(false);
			ClickableUseInstant.gameObject.SetActive(false);
			StatisticHolder.transform.localPosition = new Vector3(StatisticHolder.transform.localPosition.x, emptyStatisticOffset, StatisticHolder.transform.localPosition.y);
		}
		else
		{
			InstantInfo.SetActive(false);
			StatisticHolder.transform.localPosition = new Vector3(StatisticHolder.transform.localPosition.x, statisticHolderOffset, StatisticHolder.transform.localPosition.y);
		}

		// The remove button shows only outside infoOnly when the player owns at least one copy.
		bool active = (!infoOnly && GameManager.instance.playerModel.Troops.GetCardAmount(cardId) > 0);
		
		ClickableRemove.gameObject.SetActive(active);

		// The argument reduces to !active || trueCombine: centred when the remove button is hidden
		// or in merge mode, where it is hidden below. An owned card in normal view gives active
		// true and trueCombine false, so the offset is used.
		AdjustDescription(!active && !trueCombine || trueCombine);
		
		// Here cardData is the combined card, so the costs shown are the ones OnClickableCombine
		// charges.
		if (trueCombine)
		{
			ClickableCombineUnit.gameObject.SetActive(false);
			ClickableCombineInstant.gameObject.SetActive(false);
			ClickableUseInstant.gameObject.SetActive(false);
			ClickableCombineSteel.gameObject.SetActive(false);
			ClickableCombine.gameObject.SetActive(true);
			if (!TutorialLogic.instance.Running)
			{
				// With no steel cost the plain button shows coins and goods, each zero shown as
				// free text; with steel the steel button shows instead, zero coin or goods entries
				// are hidden and the table is asked to lay out again.
				if (cardData.CombineCostSteel == 0)
				{
					CostCoins.text = (cardData.CombineCostCoins == 0) ? LocalizationManager.GetText("LOC_PREMIUM_FREE") : Helpers.FormatNumber(cardData.CombineCostCoins);
					CostGoods.text = (cardData.CombineCostGoods == 0) ? LocalizationManager.GetText("LOC_PREMIUM_FREE") : Helpers.FormatNumber(cardData.CombineCostGoods);
				}
				else
				{
					ClickableCombineSteel.gameObject.SetActive(true);
					ClickableCombine.gameObject.SetActive(false);

					IconCoinsSteel.gameObject.SetActive(cardData.CombineCostCoins != 0);
					CostCoinsSteel.gameObject.SetActive(cardData.CombineCostCoins != 0);
					IconGoodsSteel.gameObject.SetActive(cardData.CombineCostGoods != 0);
					CostGoodsSteel.gameObject.SetActive(cardData.CombineCostGoods != 0);
					CostCoinsSteel.text = Helpers.FormatNumber(cardData.CombineCostCoins);
					CostGoodsSteel.text = Helpers.FormatNumber(cardData.CombineCostGoods);
					CostSteel.text = Helpers.FormatNumber(cardData.CombineCostSteel);
					IconCoinsSteel.transform.parent.GetComponent<UITable>().repositionNow = true;
				}
			}
			else if (TutorialLogic.instance.Running && TutorialLogic.instance.Allow("card-merge"))
			{
				CostCoins.text = LocalizationManager.GetText("LOC_PREMIUM_FREE");
				CostGoods.text = LocalizationManager.GetText("LOC_PREMIUM_FREE");
			}

			if (cardData.CharacterType == WestModel.CharacterType.None)
			{
				InstantInfo.SetActive(true);
			}

			ClickableRemove.gameObject.SetActive(false);
		}
		else
		{
			ClickableCombine.gameObject.SetActive(false);
			ClickableCombineSteel.gameObject.SetActive(false);
		}

		GameManager g = GameManager.instance;
		// Outside the tutorial, when the merge view into rank 2 Gunslinger opens while
		// MergeWarningCompleted is unset, merging is allowed, at most 7 rank 1 Gunslingers are
		// available and the saloon is at level 2 or lower, the "MergeWarning" tutorial starts.
		if (cardId == "Gunslinger_2" && trueCombine && !TutorialLogic.instance.Running && !g.playerModel.Tutorial.MergeWarningCompleted && g.playerModel.MergeAllowed && g.playerModel.Troops.GetAvailableTroopAmount("Gunslinger_1") <= 7 && g.playerModel.Town.GetBuilding(WestModel.BuildingType.Saloon).Level <= 2)
		{
			TutorialLogic.instance.Run("MergeWarning");
		}
	}

	/// <summary>
	/// Destroys each row's object, skipping null entries, then drops the list so SetUpStatistics
	/// starts a new one.
	/// </summary>
	public void ClearStatistics()
	{
		if (statistics != null)
		{
			for (int i = 0; i < statistics.Count; i++)
			{
				if (statistics[i] != null)
				{
					UnityEngine.Object.Destroy(statistics[i].gameObject);
				}
			}
			statistics.Clear();
			statistics = null;
		}
	}

	/// <summary>
	/// Creates one row per entry from GetCharacterStatistics for the card's type and rank, in list
	/// order; the first row has its divider hidden.
	/// </summary>
	public void SetUpStatistics()
	{
		List<CardStatisticItem> stats = GetCharacterStatistics(cardData.CharacterType, cardData.Rank);
		statistics = new List<CardStatistic>();
		for (int i = 0; i < stats.Count; i++)
		{
			var stat = stats[i];
			GameObject statisticObject = Helpers.InstantiateToParent(StatisticPrefab, StatisticHolder);
			Vector3 pos = statisticObject.transform.localPosition;
			pos.y = -(i * statisticOffset);
			statisticObject.transform.localPosition = pos;
			CardStatistic cs = statisticObject.GetComponent<CardStatistic>();
			if (i == 0)
			{
				cs.Divider.enabled = false;
			}
			cs.SetStatistics(stat.Title, stat.Value);
			statistics.Add(cs);
		}
	}

	/// <summary>
	/// Builds title and value pairs for the character's level data at the given rank. Most stats
	/// appear only when positive; range appears at 0 too. A Shaman's damage per second is labelled
	/// as healing. Recovery comes from PartyTime read as seconds. Deployment appears only when a
	/// card is found for the type, and speed comes from character data rather than level data.
	/// </summary>
	public List<CardStatisticItem> GetCharacterStatistics(WestModel.CharacterType characterType, int rank)
	{
		WestModel.CardData cardData = GameManager.instance.gameEconomyData.GetCardData(characterType);
		WestModel.CharacterData characterData = GameManager.instance.gameEconomyData.GetCharacterData(characterType);
		WestModel.CharacterLevelData levelData = characterData.GetLevelData(rank);
		List<CardStatisticItem> ret = new List<CardStatisticItem>(); // Title, Value


		if (levelData.HitPoints > 0)
		{
			ret.Add(new CardStatisticItem()
			{
				Title = LocalizationManager.GetText("LOC_CARD_STAT_HEALTH"),
				Value = Helpers.FormatNumber(levelData.HitPoints)
			});
		}


		if (levelData.AttackRange >= 0)
		{
			ret.Add(new CardStatisticItem()
			{
				Title = LocalizationManager.GetText("LOC_CARD_STAT_RANGE"),
				Value = Helpers.RangeToString(levelData.AttackRange)
			});
		}


		if (levelData.DamagePerSecond > 0)
		{
			if (characterType == WestModel.CharacterType.Shaman)
			{
				ret.Add(new CardStatisticItem() {
					Title = LocalizationManager.GetText("LOC_CARD_STAT_HEALING"),
					Value = Helpers.FormatNumber(levelData.DamagePerSecond) + LocalizationManager.GetText("LOC_UNIT_PER_SECOND")
				} );
			}
			else
			{
				ret.Add(new CardStatisticItem()
				{
					Title = LocalizationManager.GetText("LOC_CARD_STAT_DAMAGE"),
					Value = Helpers.FormatNumber(levelData.DamagePerSecond) + LocalizationManager.GetText("LOC_UNIT_PER_SECOND")
				} );
			}
		}


		if (levelData.PartyTime > 0)
		{
			ret.Add(new CardStatisticItem()
			{
				Title = LocalizationManager.GetText("LOC_CARD_STAT_RECOVERY"),
				Value = Helpers.FormatTime2ofDHMS(TimeSpan.FromSeconds((double)levelData.PartyTime))
			});
		}
		
		if (cardData != null && cardData.DeploymentCost > 0)
		{
			ret.Add(new CardStatisticItem()
			{
				Title = LocalizationManager.GetText("LOC_CARD_STAT_DEPLOYMENT"),
				Value = cardData.DeploymentCost + LocalizationManager.GetText("LOC_UNIT_POINTS")
			});
		}
		
		if (characterData.MoveSpeed > 0)
		{
			ret.Add(new CardStatisticItem()
			{
				Title = LocalizationManager.GetText("LOC_CARD_STAT_SPEED"),
				Value = Helpers.SpeedToString(characterData.MoveSpeed)
			});
		}

		return ret;
	}

	/// <summary>
	/// Centred sets x to 0, otherwise x becomes CardDescriptionOffsetWithTrashcan; y and z are
	/// kept, and a null label is left alone.
	/// </summary>
	private void AdjustDescription(bool centered)
	{
		// this function adjusts card description in order to convey correct information about card actions.

		// if trashcan will not be visible the description needs to be centered properly.
		if (CardDescription != null) 
		{
			if (centered)
			{
				CardDescription.gameObject.transform.localPosition = new Vector3(0, CardDescription.gameObject.transform.localPosition.y, CardDescription.gameObject.transform.localPosition.z);
			}
			else
			{
				CardDescription.gameObject.transform.localPosition = new Vector3(CardDescriptionOffsetWithTrashcan, CardDescription.gameObject.transform.localPosition.y, CardDescription.gameObject.transform.localPosition.z);
			}
		}
	}
}
