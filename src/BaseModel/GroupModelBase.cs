using System;

namespace BaseModel
{
	/// <summary>
	/// A model shared by a group of players, kept by its Id. LifeTime counts the ms ticked since Created.
	/// </summary>
	public abstract class GroupModelBase : ModelObject
	{
		protected GroupModelBase()
		{
			Created = DateTime.UtcNow;
		}

		protected GroupModelBase(string id) : this()
		{
			Id = id;
		}

		public string Id { get; set; }

		public string Name { get; set; }

		public int Score { get; set; }

		public string Description { get; set; }

		public DateTime Created { get; set; }

		public long LifeTime { get; set; }

		public override void Tick(long deltaTime)
		{
			LifeTime += deltaTime;
			base.Tick(deltaTime);
		}
	}
}
