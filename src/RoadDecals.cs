using System.Collections.Generic;
using UnityEngine;
using WestModel;

/// <summary>
/// Road pieces on the town grid. Each road cell gets a decal shaped by its road neighbours: none
/// Single, one Straight2 (an end), two in line Straight3, two at a corner Curve, more T.
/// </summary>
public class RoadDecals : MonoBehaviour
{
	public RoadDecalVisualizationData visualizationData;

	private TownView town;
	private Dictionary<long, BuildingView> roads = new Dictionary<long, BuildingView>();
	private Dictionary<long, GameObject> decals = new Dictionary<long, GameObject>();
	private int step = 1;

	// Neighbour offsets in the order right, up, left, down; a decal turns 90 degrees per index.
	private static readonly int[] dx = { 1, 0, -1, 0 };
	private static readonly int[] dy = { 0, 1, 0, -1 };

	public void Create(TownView town)
	{
		this.town = town;
		for (int i = 0; i < town.buildings.Count; i++)
		{
			if (town.buildings[i].model.Type == BuildingType.Road)
			{
				UpdateRoadGrid(town.buildings[i].gridPosition, town.buildings[i]);
			}
		}
	}

	/// <summary>
	/// Sets the road at a cell, or clears it with a null road, and reshapes it and its neighbours.
	/// </summary>
	public void UpdateRoadGrid(GridPosition position, BuildingView road)
	{
		int x = (int)position.x;
		int y = (int)position.y;
		if (road != null)
		{
			step = Mathf.Max(road.model.Data.GridSize.x, 1);
			roads[Key(x, y)] = road;
		}
		else
		{
			roads.Remove(Key(x, y));
		}
		UpdateDecal(x, y);
		for (int i = 0; i < 4; i++)
		{
			UpdateDecal(x + dx[i] * step, y + dy[i] * step);
		}
	}

	/// <summary>
	/// Where the next road continues from a road just placed: straight on, away from the road it
	/// joins, else any free side; null when every side is taken.
	/// </summary>
	public GridPosition GetNextPosition(GridPosition position)
	{
		int x = (int)position.x;
		int y = (int)position.y;
		for (int i = 0; i < 4; i++)
		{
			int back = (i + 2) % 4;
			if (roads.ContainsKey(Key(x + dx[back] * step, y + dy[back] * step)) && IsFree(x + dx[i] * step, y + dy[i] * step))
			{
				return new GridPosition(x + dx[i] * step, y + dy[i] * step);
			}
		}
		for (int i = 0; i < 4; i++)
		{
			if (IsFree(x + dx[i] * step, y + dy[i] * step))
			{
				return new GridPosition(x + dx[i] * step, y + dy[i] * step);
			}
		}
		return null;
	}

	private bool IsFree(int x, int y)
	{
		return !roads.ContainsKey(Key(x, y)) && town.model.GetBuilding(new GridPosition(x, y)) == null;
	}

	private void UpdateDecal(int x, int y)
	{
		long key = Key(x, y);
		GameObject old;
		if (decals.TryGetValue(key, out old))
		{
			Destroy(old);
			decals.Remove(key);
		}
		BuildingView road;
		if (!roads.TryGetValue(key, out road) || road == null || visualizationData == null)
		{
			return;
		}
		bool[] linked = new bool[4];
		int count = 0;
		for (int i = 0; i < 4; i++)
		{
			linked[i] = roads.ContainsKey(Key(x + dx[i] * step, y + dy[i] * step));
			count += linked[i] ? 1 : 0;
		}
		RoadDecalType type = RoadDecalType.T;
		int turn = 0;
		if (count == 0)
		{
			type = RoadDecalType.Single;
		}
		else if (count == 1)
		{
			type = RoadDecalType.Straight2;
			turn = System.Array.IndexOf(linked, true);
		}
		else if (count == 2 && linked[0] == linked[2])
		{
			type = RoadDecalType.Straight3;
			turn = linked[0] ? 0 : 1;
		}
		else if (count == 2)
		{
			type = RoadDecalType.Curve;
			turn = linked[0] ? (linked[1] ? 0 : 3) : (linked[1] ? 1 : 2);
		}
		else if (count == 3)
		{
			turn = System.Array.IndexOf(linked, false);
		}
		GameObject prefab = visualizationData.GetDecalPrefab(type);
		if (prefab == null)
		{
			return;
		}
		GameObject decal = Helpers.InstantiateToParent(prefab, gameObject);
		Vector3 ground = Vector3.zero;
		town.GetGroundPosition(new GridPosition(x + step * 0.5f, y + step * 0.5f), ref ground);
		decal.transform.localPosition = ground;
		decal.transform.localRotation = Quaternion.Euler(0f, turn * 90f, 0f);
		decals[key] = decal;
	}

	private static long Key(int x, int y)
	{
		return ((long)x << 32) ^ (uint)y;
	}
}
