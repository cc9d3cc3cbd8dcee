using UnityEngine;

/// <summary>
/// Card detail popup. Open stores the card and OnOpen shows its name, image and description. OnOpen
/// enables or disables the combine and use buttons from the player's troops, saloon level and the
/// card's character type. Combining re-checks the same conditions, then spends coins and goods
/// through GameManager's currency command with an async callback. Using runs an instant-card
/// command synchronously, either on a guard picked from the card's "type" parameter or on the
/// player.
/// </summary>
public class UseCard : GUIController
{
	#region IMSPECTOR

	[SerializeField]
	private
	UISprite cardImage;

	[SerializeField]
	private
	UILabel descriptionLabel;

	[SerializeField]
	private
	UILabel useInformationLabel;

	[SerializeField]
	private
	GUIEventTarget closeButton;

	[SerializeField]
	private
	GUIEventTarget darkenBG;

	[SerializeField]
	private
	GUIEventTarget useButton;

	[SerializeField]
	private
	GUIEventTarget combineButton;

	[SerializeField]
	private
	UILabel titleLabel;

	[SerializeField]
	private
	UILabel combineGoodsLabel;

	[SerializeField]
	private
	UILabel combineCoinsLabel;

	[SerializeField]
	private
	UISprite combineSprite;

	[SerializeField]
	private
	UISprite useSprite;

	#endregion

	#region GUICONTROLLER IMPLEMENTATION
	protected override void Start() 
	{
		base.Start();
		SetEventHandler(closeButton, OnCloseClicked);
		SetEventHandler(darkenBG, OnCloseClicked);
		SetEventHandler(useButton, OnUseClicked);
		SetEventHandler(combineButton, OnCombineClicked);
		Close(false, null, true);
	}
	#endregion

	#region EVENTHANDLER
	private void OnCloseClicked(GUIEventTarget target, string type) {
		this.Close (true, null, true);
	}
	#endregion

	#region INPUT
	/// <summary>
	/// Set by Open before the base Open; OnOpen and all click handlers read it.
	/// </summary>
	private WestModel.CardData cardData;
	public void Open(WestModel.CardData cardData)
	{
		this.cardData = cardData;
		this.Open(true, null, true);
	}

	#endregion

	#region IMPLEMENTATION

	protected override void OnOpen()
	{
		descriptionLabel.text = GameManager.instance.GetCardDescription(this.cardData.Id);
		cardImage.spriteName = Helpers.GetLargeSpriteName(this.cardData.Id);
		titleLabel.text = GameManager.instance.GetCardName(this.cardData.Id);

		WestModel.PlayerModel playerModel = GameManager.instance.playerModel;
		// A null result means the card has no higher rank to combine into; the cost labels are
		// filled only when one exists.
		WestModel.CardData combinedCardData  = playerModel.Troops.GetCombinedCard(cardData);
		if(combinedCardData != null) {
			combineCoinsLabel.text = Helpers.FormatNumber(combinedCardData.CombineCostCoins);
			combineGoodsLabel.text = Helpers.FormatNumber(combinedCardData.CombineCostGoods);
		}

		// Both buttons are re-enabled on every open, then each check below may hide them again, so
		// state from a previous card never carries over.
		combineButton.gameObject.SetActive(true);
		useButton.gameObject.SetActive (true);
		// The checks run in order, and the first failing one decides the message: max rank, then
		// saloon level, then owned card count. For example, a combine needing 3 cards with 2 owned
		// hides the button and shows the required-amount text.
		if(combinedCardData == null) {
			combineButton.gameObject.SetActive(false);
			useInformationLabel.text = LocalizationManager.GetText("LOC_CARD_COMBINE_MAXRANK");
		} else if(combinedCardData.SaloonLevelUnlock > playerModel.Town.GetBuilding(WestModel.BuildingType.Saloon).Level) {
			combineButton.gameObject.SetActive(false);
			useInformationLabel.text = LocalizationManager.GetText("LOC_CARD_COMBINE_SALOON_LEVEL_REQUIRED", new object[] {combinedCardData.SaloonLevelUnlock});
		} else if(combinedCardData.CombineCount > playerModel.Troops.GetAvailableCardAmount(cardData.Id)) {
			combineButton.gameObject.SetActive(false);
			useInformationLabel.text = LocalizationManager.GetText("LOC_CARD_COMBINE_REQUIRED_AMOUNT", new object[] {combinedCardData.CombineCount, GameManager.instance.GetCardName(cardData.Id), GameManager.instance.GetCardName(combinedCardData.Id)});
		} else {
			useInformationLabel.text = LocalizationManager.GetText("LOC_CARD_COMBINE_INFO_AMOUNT", new object[] {combinedCardData.CombineCount, GameManager.instance.GetCardName(cardData.Id), GameManager.instance.GetCardName(combinedCardData.Id)});
		}

		// Only cards with CharacterType Any can be used directly; they also get the footer text
		// appended.
		if(cardData.CharacterType == WestModel.CharacterType.Any) {
			useInformationLabel.text += LocalizationManager.GetText("LOC_CARD_COMBINE_FOOTER");
			useButton.gameObject.SetActive (true);
		} else {
			useButton.gameObject.SetActive (false);
		}

		// Owning none of the card overrides everything above, hiding both buttons and replacing
		// the message.
		if(GameManager.instance.playerModel.Troops.GetAvailableCardAmount(cardData.Id) == 0) {
			combineButton.gameObject.SetActive(false);
			useButton.gameObject.SetActive (false);
			useInformationLabel.text = LocalizationManager.GetText("LOC_CARD_COMBINE_NONE_AVAILABLE");
		}
	}

	private void OnCombineClicked(GUIEventTarget target, string type) {
		DrillLog.Log ("combine.click");
		WestModel.PlayerModel playerModel = GameManager.instance.playerModel;

		// Repeats the checks from OnOpen, because the player's state may have changed since the
		// popup opened. Each failure shows a notification and stops.
		WestModel.CardData combinedCardData  = playerModel.Troops.GetCombinedCard(cardData);
		if(combinedCardData == null) {
			TownManager.instance.townView.hud.SetNotification(LocalizationManager.GetText("LOC_CARD_COMBINE_MAXRANK"));
			return;
		} else if(combinedCardData.SaloonLevelUnlock > playerModel.Town.GetBuilding(WestModel.BuildingType.Saloon).Level) {
			TownManager.instance.townView.hud.SetNotification(LocalizationManager.GetText("LOC_CARD_COMBINE_SALOONREQUIRED", new object[] {combinedCardData.SaloonLevelUnlock}));
			return;
		} else if(combinedCardData.CombineCount > playerModel.Troops.GetAvailableCardAmount(cardData.Id)) {
			TownManager.instance.townView.hud.SetNotification(LocalizationManager.GetText("LOC_CARD_COMBINE_NEEDMORECARDS", new object[] {combinedCardData.CombineCount}));
			return;
		}

		// The costs come from the target card, so the command charges the combined card's
		// CombineCostCoins and CombineCostGoods.
		var combineCommand = new WestModel.CombineCardsCommand(playerModel.Troops);
		combineCommand.CardId = cardData.Id;
		combineCommand.CostCoins = combinedCardData.CombineCostCoins;
		combineCommand.CostGoods = combinedCardData.CombineCostGoods;
		
		GameManager.instance.ExecuteConsumeCurrencyCommand(combineCommand, delegate(WestModel.DrillModelResult result) {
			// On OK the popup closes. A Cancelled result shows nothing, and any other result shows
			// its enum name.
			if(result == WestModel.DrillModelResult.OK) {
				TownManager.instance.townView.hud.SetNotification(LocalizationManager.GetText("LOC_CARD_COMBINE_NOTIFICATION", new object[] {GameManager.instance.GetCardName(cardData.Id)}));
				this.Close (true, null, true);
			}
			else if(result != WestModel.DrillModelResult.Cancelled){
				TownManager.instance.townView.hud.SetNotification(result.ToString());
			}
		}, this, true);
	}

	private void OnUseClicked(GUIEventTarget target, string type) {

		TownHUD hud = TownManager.instance.townView.hud;

		// Guard-upgrade cards need a guard whose type comes from the card's "type" effect
		// parameter. Without one, only a notice is shown and no command runs.
		if (cardData.EffectType == WestModel.CardEffectType.GuardUpgrade) {
			WestModel.CharacterModel guard = GameManager.instance.playerModel.Town.GetGuardToUpgrade (cardData.GetEffectParamEnum<WestModel.CharacterType> ("type"));
			if (guard != null) {
				WestModel.UseInstantCardCommand useCommand = new WestModel.UseInstantCardCommand (guard);
				useCommand.CardId = cardData.Id;
				WestModel.DrillModelCommandRespond respond = GameManager.instance.modelManager.ExecuteCommand (useCommand) as WestModel.DrillModelCommandRespond;
				WestModel.DrillModelResult result = respond.GetModelResult ();
				if (result == WestModel.DrillModelResult.OK) {
					this.Close (true, null, true);
				} else {
					hud.SetNotification (LocalizationManager.GetText ("LOC_CARD_USE_UNABLE"));
				}
			} else {
				hud.SetNotification (LocalizationManager.GetText ("LOC_NO_GUARD_TO_UPGRADE"));
			}
		} else {
			// Every other effect applies the card to the player model; a failure shows the generic
			// message followed by the result name.
			WestModel.UseInstantCardCommand useCommand = new WestModel.UseInstantCardCommand (GameManager.instance.playerModel);
			useCommand.CardId = cardData.Id;
			WestModel.DrillModelCommandRespond respond = GameManager.instance.modelManager.ExecuteCommand (useCommand) as WestModel.DrillModelCommandRespond;
			WestModel.DrillModelResult result = respond.GetModelResult ();
			if (result == WestModel.DrillModelResult.OK) {
				this.Close (true, null, true);
			} else {
				hud.SetNotification (LocalizationManager.GetText ("LOC_CARD_USE_UNABLE") + "\n" + result.ToString());
			}
		}
	}
	#endregion
}
