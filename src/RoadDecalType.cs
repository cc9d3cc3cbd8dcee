/// <summary>
/// Road decal shapes, chosen by RoadDecals from a cell's road neighbours.
/// </summary>
public enum RoadDecalType
{
	Single,
	Straight2,
	Straight3,
	Curve,
	T
}
