/*
 * Lists heuristic formula choices numbered from 1, so default zero names none.
 */
namespace WestModel
{
	public enum HeuristicFormula
	{
		Manhattan = 1,
		MaxDXDY,
		DiagonalShortCut,
		Euclidean,
		EuclideanNoSQR,
		Custom1
	}
}
