/*
 * Creates one shared instance on first access of instance. Each event becomes one line, its name
 * followed by " key=value" pairs. Lines are kept in Events in call order and echoed to DrillLog.
 */
using System.Collections.Generic;

/// <summary>
/// Records analytics events in memory; nothing is sent anywhere.
/// </summary>
public class AnalyticsManager : BaseModel.IAnalytics
{
	private static AnalyticsManager _instance;

	public static AnalyticsManager instance
	{
		get
		{
			if (_instance == null)
				_instance = new AnalyticsManager();
			return _instance;
		}
	}

	public List<string> Events = new List<string>();

	public void CreateEvent(string name)
	{
		CreateEvent(name, null);
	}

	public void CreateEvent(string name, Dictionary<string, string> args)
	{
		string line = name;
		// For example, "buy" with {item=gun} becomes "buy item=gun". Null args leave just the
		// name.
		if (args != null)
		{
			foreach (KeyValuePair<string, string> arg in args)
				line += " " + arg.Key + "=" + arg.Value;
		}
		Events.Add(line);
		DrillLog.Log("Analytics: " + line);
	}
}
