/*
 * Maps game enums and card ids to localized strings. Most getters build a key from a fixed prefix
 * plus the value's name in capitals and look it up in LocalizationManager through Text. Building
 * names, rank names and card short and effect descriptions come from Helpers instead. Card names
 * and descriptions are keyed by the card's economy-data Name, so gameEconomyData must be loaded
 * before they are called. The upgrade notification picks its name getter by model type and returns
 * the text for every language.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using WestModel;

/// <summary>
/// Localized names and descriptions; each key is a prefix followed by the enum name in capitals,
/// e.g. LOC_CHARACTER_NAME_GUNSLINGER.
/// </summary>
public partial class GameManager
{
	private static string Text(string prefix, object value)
	{
		// For an enum, value.ToString() gives the member name, so CharacterType.Gunslinger becomes
		// LOC_CHARACTER_NAME_GUNSLINGER; a null value throws here.
		return LocalizationManager.GetText(prefix + value.ToString().ToUpper());
	}

	public string GetBuildingName(BuildingType type)
	{
		return Helpers.GetBuildingName(type);
	}

	public string GetBuildingDescription(BuildingType type)
	{
		return Text("LOC_BUILDING_DESC_", type);
	}

	public string GetCharacterName(CharacterType type)
	{
		return Text("LOC_CHARACTER_NAME_", type);
	}

	public string GetCharacterDescription(CharacterType type)
	{
		return Text("LOC_CHARACTER_DESC_", type);
	}

	public string GetShopDescription(BuildingType type)
	{
		return Text("LOC_SHOP_DESC_", type);
	}

	public string GetShopDescription(CharacterType type)
	{
		return Text("LOC_SHOP_DESC_", type);
	}

	/// <summary>
	/// Vegetation variants share a name: Tree1 and Tree2 are both LOC_VEGETATION_NAME_TREE.
	/// </summary>
	public string GetVegetationName(VegetationType type)
	{
		// Only the leading letters are kept, so Tree2 becomes Tree and then
		// LOC_VEGETATION_NAME_TREE. A name that starts with a non-letter matches nothing and
		// leaves the bare prefix as the key.
		return Text("LOC_VEGETATION_NAME_", Regex.Match(type.ToString(), "^[A-Za-z]+").Value);
	}

	public string GetBattleAbilityName(BattleAbilityType type)
	{
		return Text("LOC_ABILITY_NAME_", type);
	}

	public string GetBattleAbilityDescription(BattleAbilityType type)
	{
		return Text("LOC_ABILITY_DESC_", type);
	}

	public string GetBattleAbilityHighlightText(BattleAbilityType type)
	{
		return Text("LOC_ABILITY_HIGHLIGHT_", type);
	}

	public string GetBoosterName(BoosterType type)
	{
		return Text("LOC_BOOSTER_NAME_", type);
	}

	public string GetBoosterDescription(BoosterType type)
	{
		return Text("LOC_BOOSTER_DESC_", type);
	}

	public string GetDeckName(DeckName deck)
	{
		return Text("LOC_DECK_NAME_", deck);
	}

	/// <summary>
	/// The card's name without its rank.
	/// </summary>
	public string GetRank1CardName(string cardId)
	{
		// Every rank of a card shares the same Name, so they all share this base text.
		return Text("LOC_CARD_NAME_", gameEconomyData.GetCardData(cardId).Name);
	}

	/// <summary>
	/// The card's name, preceded by its rank from rank 2 on ("Veteran Gunslinger").
	/// </summary>
	public string GetCardName(string cardId)
	{
		CardData card = gameEconomyData.GetCardData(cardId);
		// Any rank of 1 or below, including 0 or a negative rank, gets the plain name with no
		// prefix.
		if (card.Rank <= 1)
			return GetRank1CardName(cardId);
		// The rank's name and the base name fill the two arguments of the LOC_CARD_NAME_RANKED
		// text. The card data is looked up a second time inside GetRank1CardName.
		return LocalizationManager.GetText("LOC_CARD_NAME_RANKED", GetCardRankName(card.Rank), GetRank1CardName(cardId));
	}

	public string GetCardNamePlural(CardName name)
	{
		return Text("LOC_CARD_NAME_PLURAL_", name);
	}

	public string GetCardRankName(int rank)
	{
		return Helpers.RankToString(rank);
	}

	public string GetCardDescription(string cardId)
	{
		return Text("LOC_CARD_DESC_", gameEconomyData.GetCardData(cardId).Name);
	}

	public string GetCardShortDescription(CardData card)
	{
		return Helpers.GetLocalizedCardDescription(card);
	}

	public string GetCardEffectDescription(CardData card)
	{
		return Helpers.GetLocalizedCardEffect(card);
	}

	public string GetPosseJoinType(PosseJoinType type)
	{
		return Text("LOC_POSSE_JOIN_TYPE_", type);
	}

	public string GetPosseJoinTypeDesc(PosseJoinType type)
	{
		return Text("LOC_POSSE_JOIN_TYPE_DESC_", type);
	}

	public string GetPosseMemberRole(PosseMemberRole role)
	{
		return Text("LOC_POSSE_ROLE_", role);
	}

	public string GetPosseMemberRoleDesc(PosseMemberRole role)
	{
		return Text("LOC_POSSE_ROLE_DESC_", role);
	}

	/// <summary>
	/// The push notification, in every language, that an upgrade of this building, guard or
	/// battle ability has finished.
	/// </summary>
	public Dictionary<string, string> GetUpgradeNotificationMessage(DrillModelObject model)
	{
		// Building, character and ability are tried in that order. All three use the same
		// notification text, with the localized name as its argument.
		BuildingModel building = model as BuildingModel;
		if (building != null)
			return LocalizationManager.GetTextForNotification("LOC_NOTIFICATION_UPGRADED", GetBuildingName(building.Type));
		CharacterModel character = model as CharacterModel;
		if (character != null)
			return LocalizationManager.GetTextForNotification("LOC_NOTIFICATION_UPGRADED", GetCharacterName(character.Type));
		BattleAbilityModel ability = model as BattleAbilityModel;
		if (ability != null)
			return LocalizationManager.GetTextForNotification("LOC_NOTIFICATION_UPGRADED", GetBattleAbilityName(ability.Type));
		// Any other model type, or a null model, returns null, so callers must check the result
		// before sending.
		return null;
	}
}
