/// <summary>
/// One row of a card's statistics: its title and value.
/// </summary>
public class CardStatisticItem
{
	public string Title;
	public string Value;
}
