/*
 * An integer rectangle stored as an origin plus a width and height, whose max edges are origin
 * plus size. It can grow to cover another rectangle.
 */
namespace WestModel {
	public class GridBounds {
	
		public int x;
		public int y;
		public int w;
		public int h;
		
		public GridBounds() {
		
		}
		
		public GridBounds(int x, int y, int w, int h) {
			this.x = x;
			this.y = y;
			this.w = w;
			this.h = h;
		}
		
		public int MinX {
			get { return x; }
		}

		public int MinY {
			get { return y; }
		}

		public int MaxX {
			get { return x + w; }
		}
		
		public int MaxY {
			get { return y + h; }
		}
		
		public void Encapsulate(GridBounds other) {
			// A rectangle with zero width or height is replaced by a copy of the other, so its
			// origin does not stretch the union.
			if(w == 0 || h == 0) {
				x = other.x;
				y = other.y;
				w = other.w;
				h = other.h; 
				return;
			}
			
			// Example: (0,0,2,2) with (3,1,2,4) gives min (0,0) and max (5,5), so 0,0 5x5.
			int minX = (MinX < other.MinX) ? MinX : other.MinX;
			int minY = (MinY < other.MinY) ? MinY : other.MinY;
			int maxX = (MaxX > other.MaxX) ? MaxX : other.MaxX;
			int maxY = (MaxY > other.MaxY) ? MaxY : other.MaxY;
			x = minX;
			y = minY;
			w = maxX - minX;
			h = maxY - minY;
		}
		
		public override string ToString ()
		{
			return "[GridBounds " + x + "," + y + "  " + w + "x" + h + "]";
		}
	}
}
