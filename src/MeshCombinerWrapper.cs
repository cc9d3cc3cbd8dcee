/// <summary>
/// Merges the props tagged for combining in the loaded scene; like MeshCombiner, the stand-in
/// leaves the meshes as they are.
/// </summary>
public static class MeshCombinerWrapper
{
	public static void CombineAll()
	{
	}
}
