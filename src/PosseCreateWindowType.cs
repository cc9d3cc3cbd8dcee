/// <summary>
/// Whether the posse window creates a new posse or modifies one.
/// </summary>
public enum PosseCreateWindowType
{
	Create,
	Modify
}
