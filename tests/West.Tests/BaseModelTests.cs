/*
 * Tests the base model layer without the engine. A command run through ModelManager returns a
 * respond carrying a result and a code, and NotifyChange fires Changed. ModelList forwards Start
 * and Tick to its items, equal seeds give ModelRandom equal draws, and a group command survives a
 * JsonCommand round trip.
 */
using System.Collections.Generic;
using BaseModel;
using WestModel;
using Xunit;

public class BaseModelTests
{
	/// <summary>
	/// Counts the calls that reach it and still calls the base methods, so whatever ModelObject
	/// does in Start and Tick keeps running.
	/// </summary>
	class Part : ModelObject
	{
		public int Starts;
		public long Ticked;

		public override void Start()
		{
			Starts++;
			base.Start();
		}

		public override void Tick(long deltaTime)
		{
			Ticked += deltaTime;
			base.Tick(deltaTime);
		}
	}

	[Fact]
	public void CommandThroughManagerChangesModelAndReturnsItsCode()
	{
		ModelManager manager = new ModelManager();
		BuildingModel building = new BuildingModel(BuildingType.Saloon, 1);
		building.Orientation = BuildingOrientation.Left;
		building.SetManager(manager);

		DrillModelCommandRespond respond = manager.ExecuteCommand(new FlipBuildingCommand(building)) as DrillModelCommandRespond;

		Assert.Equal(DrillModelResult.OK, respond.GetModelResult());
		Assert.Equal(0, respond.Code);
		Assert.Equal(BuildingOrientation.Right, building.Orientation);
	}

	[Fact]
	public void NotifyChangeReachesChangedSubscribers()
	{
		Part part = new Part();
		List<string> seen = new List<string>();
		// The handler joins the change name and its argument; the expected "flip" shows that an
		// omitted argument adds nothing.
		part.Changed += (model, changed, args) => seen.Add(changed + args);

		part.NotifyChange("level", 2);
		part.NotifyChange("flip");

		Assert.Equal(new[] { "level2", "flip" }, seen);
	}

	[Fact]
	public void ModelListHandsStartAndTickToItsItems()
	{
		ModelList<Part> list = new ModelList<Part>();
		list.Add(new Part());
		list.Add(new Part());

		list.Start();
		list.Tick(250);

		Assert.All(list.Models, p => { Assert.Equal(1, p.Starts); Assert.Equal(250, p.Ticked); });
	}

	[Fact]
	public void SameSeedDrawsSameSequenceAndNextNExcludesN()
	{
		ModelRandom a = new ModelRandom(1234);
		ModelRandom b = new ModelRandom(1234);
		for (int i = 0; i < 1000; i++)
		{
			Assert.Equal(a.Next(), b.Next());
			// Both generators are drawn in the same order (Next, then Next(3)) so they stay in
			// step; Next(3) must land in 0 to 2, never on 3.
			int n = a.Next(3);
			Assert.Equal(n, b.Next(3));
			Assert.InRange(n, 0, 2);
		}
	}

	[Fact]
	public void GroupCommandSurvivesJsonCommandRoundTrip()
	{
		MessageSerializer serializer = new MessageSerializer();
		PosseChatCommand sent = new PosseChatCommand { GroupId = "posse1", SenderId = "player1", Time = 5000 };
		sent.Message = new ChatMessage { Message = "howdy", SendTime = 4000 };

		JsonCommand json = new JsonCommand { Type = sent.GetType().ToString(), Command = serializer.SerializeObject(sent) };
		// The receiver resolves the type name through the assembly holding GroupCommandBase to
		// pick the concrete class before reading the command text.
		PosseChatCommand received = (PosseChatCommand)serializer.DeserializeObject(typeof(GroupCommandBase).Assembly.GetType(json.Type), json.Command);

		Assert.Equal("posse1", received.GroupId);
		Assert.Equal("player1", received.SenderId);
		Assert.Equal(5000, received.Time);
		Assert.Equal("howdy", received.Message.Message);
	}
}
