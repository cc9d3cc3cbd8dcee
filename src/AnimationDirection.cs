/// <summary>
/// Five directions, from Up through UpDiagonal, Side and DownDiagonal to Down.
/// </summary>
public enum AnimationDirection
{
	Up,
	UpDiagonal,
	Side,
	DownDiagonal,
	Down
}
