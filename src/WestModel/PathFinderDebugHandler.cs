/*
 * Callback signature reporting one path-finder node with its from and own coordinates, node type
 * and costs.
 */
namespace WestModel
{
	public delegate void PathFinderDebugHandler(int fromX, int fromY, int x, int y, PathFinderNodeType type, int totalCost, int cost);
}
