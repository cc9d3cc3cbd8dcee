using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Loads the BuildConfiguration resource once: the version, the build id and the active configuration.
/// </summary>
public class BuildConfigurationManager
{
	private static BuildConfigurationManager instance;

	public static BuildConfigurationManager Instance
	{
		get
		{
			if (instance == null)
			{
				TextAsset asset = Resources.Load<TextAsset>("BuildConfiguration");
				instance = asset != null ? JsonConvert.DeserializeObject<BuildConfigurationManager>(asset.text) : new BuildConfigurationManager();
				if (instance.Configuration == null)
					instance.Configuration = new BuildConfiguration();
			}
			return instance;
		}
	}

	public string VersionNumber;
	public string BuildId;
	public BuildConfiguration Configuration;
}
