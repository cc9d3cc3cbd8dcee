namespace WestModel
{
	/// <summary>
	/// Per-player debug switches kept in the save; none are read yet.
	/// </summary>
	public class DebugFlags
	{
		public DebugFlags()
		{
		}
	}
}
