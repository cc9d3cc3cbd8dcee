using System;

namespace BaseModel
{
	public interface IModelCommandRespond
	{
	}

	/// <summary>
	/// Result of a command; Code 0 is OK.
	/// </summary>
	[Serializable]
	public class ModelCommandRespond : IModelCommandRespond
	{
		public ModelCommandRespond()
		{
		}

		public ModelCommandRespond(int sequenceId)
		{
			SequenceId = sequenceId;
		}

		public int SequenceId { get; set; }

		public int Code { get; set; }

		public string Message { get; set; }
	}

	/// <summary>
	/// A change to the models, executed by ModelManager.ExecuteCommand on the model named by ModelId.
	/// Time (ms) and SequenceId are stamped by the manager.
	/// </summary>
	[Serializable]
	public class ModelCommand
	{
		public ModelCommand()
		{
		}

		public ModelCommand(ModelObject model)
		{
			ModelId = model.ModelId;
		}

		public int ModelId { get; set; }

		public long Time { get; set; }

		public int SequenceId { get; set; }

		public virtual IModelCommandRespond Execute(ModelManager manager)
		{
			return new ModelCommandRespond(SequenceId);
		}
	}
}
