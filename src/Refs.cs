/// <summary>
/// Shared constants; holds the number of milliseconds in one second.
/// </summary>
public static class Refs
{
	public const long MILLISECONDS_IN_ONE_SECOND = 1000;
}
