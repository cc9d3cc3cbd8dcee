using System;
using System.Collections.Generic;

namespace BaseModel
{
	/// <summary>
	/// The town the manager shows: None is the player's own town.
	/// </summary>
	public enum VisitMode
	{
		None,
		Visit,
		PVE,
		PVP,
		ScoutPVE,
		ScoutPVP,
		Replay
	}

	public enum PlayerModelType
	{
		Player
	}

	/// <summary>
	/// The log that models write to (their Debug member).
	/// </summary>
	public interface IModelLogger
	{
		void Log(string message);

		void LogWarning(string message);

		void LogError(string message);
	}

	public class ModelLogger : IModelLogger
	{
		public void Log(string message)
		{
			Console.WriteLine(message);
		}

		public void LogWarning(string message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public void LogError(string message)
		{
			Console.Error.WriteLine("Error: " + message);
		}
	}

	/// <summary>
	/// Hook for analytics events; the manager's Analytics may be null.
	/// </summary>
	public interface IAnalytics
	{
		void CreateEvent(string eventName, Dictionary<string, string> args);
	}

	public class PlayerInfo
	{
		public string HashedId { get; set; }

		public string Name { get; set; }

		public int Level { get; set; }

		public int Score { get; set; }
	}

	public interface IPlayerModel
	{
		string HashedId { get; }

		string Name { get; }

		int Level { get; }

		int Score { get; }
	}

	public interface IMessageSerializer
	{
		string SerializeObject(object value);

		string SerializeObjectIndented(object value);

		object DeserializeObject(Type type, string value);

		T DeserializeObject<T>(string value);

		T Deserialize<T>(string value);
	}

	public interface IGedParserContext
	{
	}

	public interface IGameEconomyData
	{
	}

	public interface IGedParser
	{
		IGameEconomyData Parse(IGedParserContext context);
	}

	public class ScoreEntry
	{
		public string HashedId { get; set; }

		public string Nickname { get; set; }

		public int Level { get; set; }

		public int Score { get; set; }

		public int Position { get; set; }

		public string GroupName { get; set; }

		public List<string> Socials { get; set; }
	}

	public class HighScores
	{
		public HighScores()
		{
			Scores = new List<ScoreEntry>();
		}

		public List<ScoreEntry> Scores { get; set; }
	}

	/// <summary>
	/// The server's answer to a request to lock a player for an attack.
	/// </summary>
	public class LockRespond
	{
		public enum LockStatus
		{
			Locked,
			AlreadyLocked,
			UnkonwnPlayer,
			Failed
		}

		public LockStatus Status { get; set; }
	}
}
