using System.Collections.Generic;
using UnityEngine;
using WestModel;

/// <summary>
/// Fog over the map's unrevealed tiles; tiles leave the fog as they are revealed.
/// </summary>
public class MapShadowGridVisualization : MonoBehaviour
{
	public List<MapTile> ShadowedTiles { get; private set; }

	public void Initialize(MapModel model)
	{
		ShadowedTiles = new List<MapTile>();
		for (int i = 0; i < model.MapTiles.Count; i++)
		{
			if (model.MapTiles[i].TileType == MapTileType.Unrevealed)
			{
				ShadowedTiles.Add(model.MapTiles[i]);
			}
		}
	}

	public void UpdateVisuals(List<MapTile> revealedTiles)
	{
		for (int i = 0; revealedTiles != null && i < revealedTiles.Count; i++)
		{
			ShadowedTiles.Remove(revealedTiles[i]);
		}
	}
}
