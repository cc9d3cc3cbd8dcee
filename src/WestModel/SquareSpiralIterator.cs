namespace WestModel
{
	/// <summary>
	/// Walks square rings outward around a rectangle (or a single cell). Ring 0 is the rectangle's
	/// own border; CirclesDone counts the rings finished so far. Each ring starts at its top-left
	/// corner and goes right, down, left and up.
	/// </summary>
	public class SquareSpiralIterator
	{
		protected int minX;
		protected int minY;
		protected int width;
		protected int height;
		protected int index;
		protected int x;
		protected int y;

		public int CirclesDone { get; protected set; }

		public SquareSpiralIterator(int x, int y) : this(x, y, 1, 1)
		{
		}

		public SquareSpiralIterator(int minX, int minY, int w, int h)
		{
			this.minX = minX;
			this.minY = minY;
			this.width = w < 1 ? 1 : w;
			this.height = h < 1 ? 1 : h;
			UpdatePosition();
		}

		public int GetX()
		{
			return x;
		}

		public int GetY()
		{
			return y;
		}

		public bool MoveNext()
		{
			index++;
			if (index >= RingLength())
			{
				index = 0;
				CirclesDone++;
			}
			UpdatePosition();
			return true;
		}

		protected int RingLength()
		{
			int w = width + 2 * CirclesDone;
			int h = height + 2 * CirclesDone;
			if (w == 1 || h == 1)
				return w * h;
			return 2 * (w + h) - 4;
		}

		protected void UpdatePosition()
		{
			int left = minX - CirclesDone;
			int top = minY - CirclesDone;
			int w = width + 2 * CirclesDone;
			int h = height + 2 * CirclesDone;
			int i = index;
			if (w == 1 || h == 1)
			{
				x = left + (w == 1 ? 0 : i);
				y = top + (w == 1 ? i : 0);
				return;
			}
			if (i < w - 1)
			{
				x = left + i;
				y = top;
				return;
			}
			i -= w - 1;
			if (i < h - 1)
			{
				x = left + w - 1;
				y = top + i;
				return;
			}
			i -= h - 1;
			if (i < w - 1)
			{
				x = left + w - 1 - i;
				y = top + h - 1;
				return;
			}
			i -= w - 1;
			x = left;
			y = top + h - 1 - i;
		}
	}
}
