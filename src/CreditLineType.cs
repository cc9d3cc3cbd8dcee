/// <summary>
/// Kinds of credit line: Normal, Title and NormalLocalized.
/// </summary>
public enum CreditLineType
{
	Normal,
	Title,
	NormalLocalized
}
