/// <summary>
/// One tab, PosseSearch, with its value set to 1 instead of 0.
/// </summary>
public enum PosseManagementTab
{
	PosseSearch = 1
}
