/*
 * A plain integer pair, x and y, set by field or constructor.
 */
namespace WestModel {
	public class GridSize {
	
		public int x;
		public int y;
		
		public GridSize() {
		
		}
		
		public GridSize(int x, int y) {
			this.x = x;
			this.y = y;
		}
	}
}
