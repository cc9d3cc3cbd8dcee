using UnityEngine;

/// <summary>
/// A building's renderer with the shader it had before edit mode changed it.
/// </summary>
public class BuildingRenderer
{
	public MeshRenderer renderer;
	public Shader originalShader;
}
