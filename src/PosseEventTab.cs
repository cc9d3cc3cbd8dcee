/// <summary>
/// Picks which of two tabs, Event or Posse, is shown.
/// </summary>
public enum PosseEventTab
{
	Event,
	Posse
}
