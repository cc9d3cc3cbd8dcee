/*
 * Tests for the core model pieces that the rest of the game leans on: save migration, grid path
 * finding, fixed-point maths and a stable list sort. Each test builds its inputs in place and
 * checks exact results, so a change in any of these pieces shows up as a changed number or order.
 * The migration test serialises a new player through DrillModelManager, rewrites it as an old
 * save, and loads it back. The other tests call their static helpers or types directly, with no
 * manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using WestModel;
using Xunit;

public class ModelCoreTests
{
	static GameEconomyData LoadEconomyData()
	{
		// The path is built from AppContext.BaseDirectory, so the JSON must be copied under
		// Resources in the test output folder.
		string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "GameEconomyData.json"));
		return new MessageSerializer().DeserializeObject<GameEconomyData>(text);
	}

	[Fact]
	public void MigrationChainLiftsOldSaveToCurrentVersion()
	{
		GameEconomyData data = LoadEconomyData();
		DrillModelManager manager = new DrillModelManager(data);
		manager.SetPlayer(new PlayerModel());
		// A new player gets the latest version, and that value is also the last entry expected in
		// the pending list below.
		Assert.Equal("2.2.0", manager.Player.Version);

		// A 1.3.5 save: no posse events yet (Migration136) and no blackboard (Migration180).
		JObject save = JObject.Parse(manager.GetMessageSerializer().SerializeObject(manager.Player));
		save["Version"] = "1.3.5";
		save.Remove("PosseEvents");
		save.Remove("Blackboard");

		DrillModelManager loader = new DrillModelManager(data);
		PlayerModel player = loader.LoadPlayer(save.ToString());

		Assert.Equal(DrillModelManager.CurrentVersion, player.Version);
		Assert.NotNull(player.PosseEvents);
		Assert.NotNull(player.Blackboard);
		// The loaded counter must equal the troop card count; the -1 default would make this fail
		// if no migration set the counter.
		Assert.Equal(player.Troops.Cards.Count, player.Blackboard.GetCounter("Counter.Cards.Collected", -1));

		// Migrations above 1.8.0 come back in numeric version order, so "1.10.0" follows "1.9.0"
		// even though a plain string sort would put it first.
		List<string> order = DrillModelManager.GetPendingMigrations("1.8.0", DrillModelManager.GetMigrations()).ConvertAll(m => m.Version);
		Assert.Equal(new[] { "1.9.0", "1.10.0", "1.11.0", "2.0.0", "2.1.0", "2.2.0" }, order);
	}

	[Fact]
	public void PathFinderGoesAroundABlockedCellAndFailsWhenWalledIn()
	{
		byte[,] grid = new byte[5, 5];
		for (int x = 0; x < 5; x++)
			for (int y = 0; y < 5; y++)
				grid[x, y] = 1;
		grid[2, 2] = 0;

		// Cells holding 1 are walkable and 0 is blocked, so the straight line along y = 2 is cut
		// at (2,2).
		List<PathFinderNode> path = new PathFinderFast(grid).FindPath(new Point(0, 2), new Point(4, 2));

		Assert.NotNull(path);
		// The returned list runs from the goal back to the start: the first node has X 4 and the
		// last has X 0.
		Assert.Equal(4, path[0].X);
		Assert.Equal(0, path[path.Count - 1].X);
		for (int i = 0; i < path.Count; i++)
		{
			Assert.False(path[i].X == 2 && path[i].Y == 2);
			// Neighbouring nodes may differ by one in both axes at once, so diagonal steps are
			// allowed.
			if (i > 0)
				Assert.True(Math.Abs(path[i].X - path[i - 1].X) <= 1 && Math.Abs(path[i].Y - path[i - 1].Y) <= 1);
		}

		// Blocking the three neighbours of (0,0) leaves the start with no way out, and FindPath
		// then returns null.
		grid[1, 0] = 0;
		grid[0, 1] = 0;
		grid[1, 1] = 0;
		Assert.Null(new PathFinderFast(grid).FindPath(new Point(0, 0), new Point(4, 4)));
	}

	[Fact]
	public void FixedPointGivesTheSameRawValuesForTheSameInputs()
	{
		// Raw values are pinned exactly, so any change in the fixed-point routines changes these
		// numbers.
		Assert.Equal(92681L, FixedPoint.Sqrt(2).Value);
		Assert.Equal(55147L, FixedPoint.Sin(1).Value);
		Assert.Equal(32768L, FixedPoint.Cos(FixedPoint.PI / 3).Value);
		// (1,2) to (4,6) differs by 3 and 4, giving distance 5; the raw value 5 << 16 shows one
		// unit is 1 << 16.
		Assert.Equal(5L << 16, FixedVec2.Distance(new FixedVec2(1, 2), new FixedVec2(4, 6)).Value);
		Assert.Equal(FixedPoint.Sin((FixedPoint)(-2.5)).Value, FixedPoint.Sin((FixedPoint)(-2.5)).Value);
		// Besides being repeatable, the fixed-point results stay within four decimal places of the
		// double-precision Math results.
		Assert.Equal(Math.Sin(-2.5), (double)FixedPoint.Sin((FixedPoint)(-2.5)), 4);
		Assert.Equal(Math.Cos(3), (double)FixedPoint.Cos(3), 4);
	}

	[Fact]
	public void CoctailSortIsStable()
	{
		List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>
		{
			new KeyValuePair<int, string>(2, "a"), new KeyValuePair<int, string>(1, "b"),
			new KeyValuePair<int, string>(2, "c"), new KeyValuePair<int, string>(0, "d"),
			new KeyValuePair<int, string>(1, "e"), new KeyValuePair<int, string>(2, "f"),
		};

		// With the keys 2a 1b 2c 0d 1e 2f, a stable sort keeps equal keys in input order: d, then
		// b e, then a c f.
		list.CoctailSort((x, y) => x.Key - y.Key);

		Assert.Equal("dbeacf", string.Concat(list.ConvertAll(p => p.Value)));
	}
}
