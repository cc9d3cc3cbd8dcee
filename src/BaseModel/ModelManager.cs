using System.Collections.Generic;

namespace BaseModel
{
	public enum ModelManagerMode
	{
		Client,
		Server
	}

	/// <summary>
	/// Holds the models by id and the group models by group id, keeps the simulation clock (ms) and
	/// executes commands against the models.
	/// </summary>
	public class ModelManager
	{
		readonly Dictionary<int, ModelObject> models = new Dictionary<int, ModelObject>();
		int lastModelId;
		int lastSequenceId;

		protected Dictionary<string, GroupModelBase> GroupModels = new Dictionary<string, GroupModelBase>();

		public ModelManager()
		{
			Debug = new ModelLogger();
			Random = new ModelRandom(0);
		}

		public ModelManagerMode Mode { get; set; }

		public long Time { get; set; }

		public IModelLogger Debug { get; set; }

		/// <summary>
		/// Source of the seeds that new models draw with GetRandomSeed.
		/// </summary>
		public ModelRandom Random { get; set; }

		public virtual int GetRandomSeed()
		{
			return Random.Next(int.MaxValue);
		}

		public virtual void Tick(long deltaTime)
		{
			Time += deltaTime;
		}

		/// <summary>
		/// A new command is stamped with the next sequence id and the current time; a command
		/// stamped ahead of the clock first ticks the models up to its time.
		/// </summary>
		public virtual IModelCommandRespond ExecuteCommand(ModelCommand command)
		{
			if (command.SequenceId == 0)
			{
				command.SequenceId = ++lastSequenceId;
			}
			else
			{
				lastSequenceId = command.SequenceId;
			}
			if (command.Time == 0)
			{
				command.Time = Time;
			}
			else if (command.Time > Time)
			{
				Tick(command.Time - Time);
			}
			return command.Execute(this);
		}

		public T GetModel<T>(int modelId) where T : ModelObject
		{
			return GetModel(modelId) as T;
		}

		public ModelObject GetModel(int modelId)
		{
			ModelObject model;
			models.TryGetValue(modelId, out model);
			return model;
		}

		public virtual void AddGroupModel(GroupModelBase groupModel)
		{
			groupModel.SetManager(this);
			GroupModels[groupModel.Id] = groupModel;
		}

		/// <summary>
		/// Null when the group is not loaded on this client.
		/// </summary>
		public virtual GroupModelBase GetGroupModel(string groupId)
		{
			GroupModelBase groupModel;
			if (groupId == null || !GroupModels.TryGetValue(groupId, out groupModel))
			{
				return null;
			}
			return groupModel;
		}

		/// <summary>
		/// Registers a model and returns its id: a model keeps its (saved) id unless another model
		/// already holds it; a new model gets the next free id.
		/// </summary>
		internal int AddModel(ModelObject model)
		{
			ModelObject known;
			if (model.ModelId != 0)
			{
				if (!models.TryGetValue(model.ModelId, out known))
				{
					models[model.ModelId] = model;
					lastModelId = System.Math.Max(lastModelId, model.ModelId);
					return model.ModelId;
				}
				if (known == model)
				{
					return model.ModelId;
				}
			}
			models[++lastModelId] = model;
			return lastModelId;
		}
	}
}
