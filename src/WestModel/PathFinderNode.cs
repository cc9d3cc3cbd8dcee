namespace WestModel
{
	/// <summary>
	/// One cell of a path found by PathFinderFast.
	/// </summary>
	public struct PathFinderNode
	{
		public int X;
		public int Y;

		public PathFinderNode(int x, int y)
		{
			X = x;
			Y = y;
		}
	}
}
