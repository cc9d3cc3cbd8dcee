using Newtonsoft.Json;

/// <summary>
/// JSON for the SignalR frames; members left null are not written.
/// </summary>
public static class SignalRSerialization
{
	private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

	public static T DeserializeObject<T>(string json)
	{
		return JsonConvert.DeserializeObject<T>(json, settings);
	}

	public static string SerializeObject(object value)
	{
		return JsonConvert.SerializeObject(value, settings);
	}
}
