/*
 * Builds four-point LTBezierPath curves for mystery pack and card animations. It also has a
 * logging helper that prints a Vector3 array as C# initializer text.
 */
using UnityEngine;
using System.Text;

public class MysteryPackCurveHelper {

	public static LTBezierPath CreateMysteryPackPath (Vector3 from, Vector3 to) {
		var points = new [] {
			new Vector3(from.x, from.y, 300),
			new Vector3(to.x, from.y * 0.4f, -200),
			new Vector3(from.x, from.y * 0.8f, -40),
			to,
		};
		return new LTBezierPath(points);
	}
	
	public static LTBezierPath CreateMysteryCardPath (Vector3 from, float radius) {
		// The path starts and ends at from, so it loops back. The control points sit at plus or
		// minus radius on x and at -radius on z, as absolute positions.
		var points = new [] {
			from,
			new Vector3(-radius, 0, -radius),
			new Vector3( radius, 0, -radius),
			from,
		};
		return new LTBezierPath(points);
	}
	
	public static void DebugVectorArray (Vector3[] array) {
		
		var sb = new StringBuilder();
		sb.Append("new Vector3[]{");
		// A null array logs "new Vector3[]{}".
		for (int i = 0; i < (array == null ? 0 : array.Length); i++) {
			sb.Append( "new Vector3(" + array[i].x +"," + array[i].y + ","+ array[i].z +")");
			if (i < array.Length - 1) {
				sb.Append(",");
			}
		}
		sb.Append("}");
		Debug.Log(sb.ToString());
	}
}
