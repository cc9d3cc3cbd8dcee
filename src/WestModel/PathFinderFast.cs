using System.Collections.Generic;

namespace WestModel
{
	/// <summary>
	/// A* over a byte grid where 1 is walkable and every other value is blocked. Moves go to all 8
	/// neighbours; a diagonal step needs both cells beside it walkable. The start and end cells may
	/// themselves be blocked (a path may end inside a building). The grid is read at search time.
	/// </summary>
	public class PathFinderFast
	{
		const int StraightCost = 10;
		const int DiagonalCost = 14;
		const byte Unvisited = 0, Open = 1, Closed = 2;

		static readonly int[] dirX = { 0, 1, 0, -1, 1, 1, -1, -1 };
		static readonly int[] dirY = { -1, 0, 1, 0, -1, 1, 1, -1 };

		protected byte[,] grid;
		protected int width;
		protected int height;
		protected int[] cost;
		protected int[] parent;
		protected byte[] status;
		protected List<int> openHeap = new List<int>();
		protected List<int> openScore = new List<int>();

		public PathFinderFast(byte[,] grid)
		{
			this.grid = grid;
			width = grid.GetLength(0);
			height = grid.GetLength(1);
			cost = new int[width * height];
			parent = new int[width * height];
			status = new byte[width * height];
		}

		public void Reset()
		{
			System.Array.Clear(status, 0, status.Length);
			openHeap.Clear();
			openScore.Clear();
		}

		/// <summary>
		/// Returns the cells from end back to start (both included), or null when no path exists or a
		/// point is off the grid.
		/// </summary>
		public List<PathFinderNode> FindPath(Point start, Point end)
		{
			Reset();
			if (!Inside(start.X, start.Y) || !Inside(end.X, end.Y))
				return null;

			int startIndex = start.X + start.Y * width;
			int endIndex = end.X + end.Y * width;
			cost[startIndex] = 0;
			parent[startIndex] = startIndex;
			status[startIndex] = Open;
			Push(startIndex, Heuristic(start.X, start.Y, end));

			while (openHeap.Count > 0)
			{
				int current = Pop();
				if (status[current] == Closed)
					continue;
				status[current] = Closed;
				if (current == endIndex)
					return BuildPath(endIndex);

				int cx = current % width;
				int cy = current / width;
				for (int d = 0; d < 8; d++)
				{
					int nx = cx + dirX[d];
					int ny = cy + dirY[d];
					if (!Inside(nx, ny))
						continue;
					int next = nx + ny * width;
					if (status[next] == Closed || !Walkable(next, endIndex))
						continue;
					if (d >= 4 && (!Walkable(cx + (cy + dirY[d]) * width, endIndex) || !Walkable(nx + cy * width, endIndex)))
						continue;
					int newCost = cost[current] + (d >= 4 ? DiagonalCost : StraightCost);
					if (status[next] == Open && cost[next] <= newCost)
						continue;
					cost[next] = newCost;
					parent[next] = current;
					status[next] = Open;
					Push(next, newCost + Heuristic(nx, ny, end));
				}
			}
			return null;
		}

		protected bool Inside(int x, int y)
		{
			return x >= 0 && y >= 0 && x < width && y < height;
		}

		protected bool Walkable(int index, int endIndex)
		{
			return index == endIndex || grid[index % width, index / width] == 1;
		}

		protected int Heuristic(int x, int y, Point end)
		{
			int dx = System.Math.Abs(x - end.X);
			int dy = System.Math.Abs(y - end.Y);
			return StraightCost * (dx + dy) + (DiagonalCost - 2 * StraightCost) * System.Math.Min(dx, dy);
		}

		protected List<PathFinderNode> BuildPath(int endIndex)
		{
			List<PathFinderNode> path = new List<PathFinderNode>();
			int index = endIndex;
			while (true)
			{
				path.Add(new PathFinderNode(index % width, index / width));
				if (parent[index] == index)
					break;
				index = parent[index];
			}
			return path;
		}

		// Binary min-heap on score; ties go to the lower cell index so results never depend on timing.
		protected void Push(int index, int score)
		{
			openHeap.Add(index);
			openScore.Add(score);
			int i = openHeap.Count - 1;
			while (i > 0)
			{
				int p = (i - 1) / 2;
				if (!Less(i, p))
					break;
				Swap(i, p);
				i = p;
			}
		}

		protected int Pop()
		{
			int result = openHeap[0];
			int last = openHeap.Count - 1;
			Swap(0, last);
			openHeap.RemoveAt(last);
			openScore.RemoveAt(last);
			int i = 0;
			while (true)
			{
				int l = 2 * i + 1, r = l + 1, m = i;
				if (l < openHeap.Count && Less(l, m))
					m = l;
				if (r < openHeap.Count && Less(r, m))
					m = r;
				if (m == i)
					break;
				Swap(i, m);
				i = m;
			}
			return result;
		}

		protected bool Less(int a, int b)
		{
			return openScore[a] < openScore[b] || (openScore[a] == openScore[b] && openHeap[a] < openHeap[b]);
		}

		protected void Swap(int a, int b)
		{
			int t = openHeap[a]; openHeap[a] = openHeap[b]; openHeap[b] = t;
			t = openScore[a]; openScore[a] = openScore[b]; openScore[b] = t;
		}
	}
}
