namespace BaseModel
{
	/// <summary>
	/// A command carried as JSON: Type is the full type name, Command the serialized command.
	/// </summary>
	public class JsonCommand
	{
		public string Type { get; set; }

		public string Command { get; set; }
	}
}
