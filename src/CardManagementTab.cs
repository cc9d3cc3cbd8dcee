/// <summary>
/// Tabs of card management: TownCards and BattleCards.
/// </summary>
public enum CardManagementTab
{
	TownCards,
	BattleCards
}
