/*
 * Walks a polyline of grid positions by distance travelled. The constructor precomputes each
 * segment's length and the running total of lengths up to each point. GetPositionOnPath searches
 * those totals for the segment that holds a distance and interpolates linearly between its
 * endpoints. The normalized variant first scales a fraction by the total length.
 */
using System.Collections.Generic;
using WestModel;

public class GridPathIterator {

	private List<GridPosition> path = null;
	private float[] cumulativeLengths = null;
	private float[] segmentLengths = null;
		
	public GridPathIterator(List<GridPosition> path) {
		// Paths with fewer than two points leave every field null, so Valid is false and
		// PathLength must not be read.
		if(path.Count < 2) return;
		this.path = path;
		
		cumulativeLengths = new float[path.Count];
		segmentLengths = new float[path.Count - 1];
		
		for(int i = 1; i < path.Count; i++) {
			segmentLengths[i-1] = GridPosition.Distance(path[i-1], path[i]);
			cumulativeLengths[i] = cumulativeLengths[i-1] + segmentLengths[i-1];
		}
	}

	public bool Valid {
		get { return path != null && cumulativeLengths != null; }
	}
	
	public float PathLength {
	    get { return cumulativeLengths[cumulativeLengths.Length-1]; }	
	}
	
	public GridPosition GetPositionOnPath(float pos) {
		if (!Valid)
		{
			return null;
		}

		// Find the segment
		int i = 1;
		// Stops at the first point whose running total is at least pos, so a distance exactly at a
		// point ends the earlier segment.
		for(; i < cumulativeLengths.Length && pos > cumulativeLengths[i]; i++) {
			// no loop body
		}
		
		// Determine the relative proportion [0..1] in the segment
		pos = pos - cumulativeLengths[i-1];
		// Example: points (0,0),(3,4),(3,10) give totals 0,5,11; pos 8 picks i=2, leaves 3 into a
		// 6-long segment, alpha 0.5, result (3,7).
		float alpha = pos / segmentLengths[i-1];

		//interpolate position in segment
		GridPosition position = (path[i - 1] * (1 - alpha)) + (path[i] * alpha);
		return position;
	}
	
	public GridPosition GetPositionOnPathNormalized(float t) {
		return GetPositionOnPath(t * PathLength);
	}
}
