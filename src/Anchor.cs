/// <summary>
/// Names the four corners: top or bottom, left or right.
/// </summary>
public enum Anchor
{
	TopLeft,
	TopRight,
	BottomLeft,
	BottomRight
}
