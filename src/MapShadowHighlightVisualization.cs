using System.Collections.Generic;
using UnityEngine;
using WestModel;

/// <summary>
/// Lights up the unrevealed tiles of one reveal group, the area a pony express would open.
/// </summary>
public class MapShadowHighlightVisualization : MonoBehaviour
{
	private MapModel model;

	public List<MapTile> HighlightedTiles { get; private set; }

	public void Initialize(MapModel model)
	{
		this.model = model;
		HighlightedTiles = new List<MapTile>();
	}

	/// <summary>
	/// -1 clears the highlight.
	/// </summary>
	public void UpdateVisuals(int revealGroupId)
	{
		HighlightedTiles.Clear();
		for (int i = 0; revealGroupId != -1 && i < model.MapTiles.Count; i++)
		{
			MapTile tile = model.MapTiles[i];
			if (tile.RevealGroupId == revealGroupId && tile.TileType == MapTileType.Unrevealed)
			{
				HighlightedTiles.Add(tile);
			}
		}
	}
}
