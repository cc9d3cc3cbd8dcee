using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using WestModel;

/// <summary>
/// The game's root, made in the Startup scene and kept across scene loads. It reads the build
/// configuration and the economy data, runs the model (DrillModelManager) with the player, ticks it
/// every frame and loads the town scene. The views reach the model, the platform services, input
/// arbitration, rewards and scene flows through it.
/// </summary>
public partial class GameManager : MonoBehaviour
{
	public static GameManager instance { get; protected set; }

	private static readonly MessageSerializer messageSerializer = new MessageSerializer();

	public static MessageSerializer MessageSerializer
	{
		get { return messageSerializer; }
	}

	/// <summary>
	/// The scene with the town (own or visited); it loads the HUD, audio and map scenes itself.
	/// </summary>
	public string townScene = "Town";

	/// <summary>
	/// Runs without the server even when one is configured.
	/// </summary>
	public bool ForceOffline;

	/// <summary>
	/// Uses the HD assets whatever the device.
	/// </summary>
	public bool ForceHD;

	public BuildConfiguration ActiveBuildConfiguration { get; protected set; }
	public GameEconomyData gameEconomyData { get; protected set; }
	public DrillModelManager modelManager { get; protected set; }
	public PlayerModel playerModel { get; protected set; }

	/// <summary>
	/// The town shown: the visited one during a visit, raid or replay, otherwise the player's own.
	/// </summary>
	public TownModel townModel
	{
		get
		{
			if (modelManager != null && modelManager.VisitMode != BaseModel.VisitMode.None && modelManager.VisitManager != null)
				return modelManager.VisitManager.Player.Town;
			return playerModel != null ? playerModel.Town : null;
		}
	}

	public ClientSettings Settings { get; protected set; }
	public FacebookManager facebookManager { get; protected set; }
	public GameCenterManager gameCenterManager { get; protected set; }
	public IAPManager IAPManager { get; protected set; }
	public VideoAdManager videoAdManager { get; protected set; }
	public HelpshiftManager Helpshift { get; protected set; }
	public GroupManager GroupManager { get; protected set; }

	/// <summary>
	/// Model time not yet passed to the model, in milliseconds.
	/// </summary>
	private float pendingTickMillis;
	private const long ModelTickMillis = 33;

	private bool townLoadedHandled;

	/// <summary>
	/// SHA-1 of the economy data text; replays need the same data on both sides.
	/// </summary>
	private string gedHash;

	/// <summary>
	/// Milliseconds since 1970 UTC.
	/// </summary>
	public long UtcTimeStamp
	{
		get { return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds; }
	}

	private string PlayerSavePath
	{
		get { return Path.Combine(Application.persistentDataPath, "player.json"); }
	}

	void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);

		ActiveBuildConfiguration = BuildConfiguration.Active;
		Settings = new ClientSettings();
		facebookManager = new FacebookManager();
		gameCenterManager = new GameCenterManager();
		IAPManager = new IAPManager();
		videoAdManager = new VideoAdManager();
		Helpshift = new HelpshiftManager();
		GroupManager = new GroupManager();
		gameObject.AddComponent<WebSocketSignalRClient>();
		CreatePendingRewards();
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	void Start()
	{
		DrillLog.Log("Build " + BuildConfigurationManager.Instance.VersionNumber + " (" + BuildConfigurationManager.Instance.BuildId + "), branch " + ActiveBuildConfiguration.Branch + ", server " + ActiveBuildConfiguration.ServerHostPort);

		LoadEconomyData();
		StartModel();
		if (ActiveBuildConfiguration.UseBundles && AssetBundleLoader.Instance != null)
			StartCoroutine(DownloadAssetBundles(AssetBundleLoader.Instance));
		else
			LoadTownScene();
	}

	/// <summary>
	/// Fetches the manifest, downloads the mandatory bundles, loads them and the town scene; the
	/// optional bundles follow in the background and are loaded once all are in. A manifest or
	/// mandatory bundle that fails stops here, with the loader's error logged.
	/// </summary>
	private IEnumerator DownloadAssetBundles(AssetBundleLoader loader)
	{
		yield return StartCoroutine(loader.LoadManifest());
		if (loader.GetError() == null)
			yield return StartCoroutine(loader.DownloadBundles(true));
		string error = loader.GetError();
		if (error != null)
		{
			Debug.LogError("Asset bundles failed: " + error);
			yield break;
		}
		loader.LoadBundles();
		LoadTownScene();
		yield return StartCoroutine(loader.DownloadBundles(false));
		loader.LoadBundles();
	}

	/// <summary>
	/// A new model manager with the stored player (or a new one).
	/// </summary>
	private void StartModel()
	{
		modelManager = new DrillModelManager(gameEconomyData, CreateServerService());
		modelManager.GEDHash = gedHash;
		modelManager.Analytics = AnalyticsManager.instance;
		LoadPlayer();
		LogPlayer();
		ConnectToServer();
	}

	private void LoadEconomyData()
	{
		TextAsset asset = Resources.Load<TextAsset>("GameEconomyData");
		gameEconomyData = MessageSerializer.DeserializeObject<GameEconomyData>(asset.text);
		using (SHA1 sha1 = SHA1.Create())
		{
			gedHash = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(asset.text))).Replace("-", "");
		}
		DrillLog.Log("Economy data loaded: " + gameEconomyData.BuildingData.Count + " buildings, " + gameEconomyData.CharacterData.Count + " characters, " + gameEconomyData.CardData.Count + " cards, asset version " + gameEconomyData.AssetVersion);
	}

	/// <summary>
	/// Loads the saved player, or makes a new one from the economy data's InitialPlayerData.
	/// </summary>
	private void LoadPlayer()
	{
		if (File.Exists(PlayerSavePath))
		{
			playerModel = modelManager.LoadPlayer(File.ReadAllText(PlayerSavePath));
			DrillLog.Log("Player loaded from " + PlayerSavePath);
		}
		else
		{
			playerModel = new PlayerModel();
			modelManager.SetPlayer(playerModel);
			DrillLog.Log("New player made from InitialPlayerData");
		}
	}

	private void LogPlayer()
	{
		StringBuilder buildings = new StringBuilder();
		for (int i = 0; i < playerModel.Town.Buildings.Count; i++)
		{
			BuildingModel building = playerModel.Town.Buildings[i];
			if (i > 0)
				buildings.Append(", ");
			buildings.Append(building.Type).Append(' ').Append(building.Level);
		}
		DrillLog.Log("Player " + playerModel.Name + ": level " + playerModel.Level + ", coins " + playerModel.Coins.Value + ", goods " + playerModel.Goods.Value + ", steel " + playerModel.Steel.Value + ", diamonds " + playerModel.Diamonds.Value);
		DrillLog.Log("Town: " + playerModel.Town.Buildings.Count + " buildings (" + buildings + ")");
	}

	/// <summary>
	/// Saves the player where LoadPlayer finds it.
	/// </summary>
	public void SavePlayer()
	{
		if (playerModel == null)
			return;
		File.WriteAllText(PlayerSavePath, MessageSerializer.SerializeObject(playerModel));
	}

	/// <summary>
	/// Leaving the game saves the player here and, through the model, on the server.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if (!paused)
			return;
		SavePlayer();
		Execute(new TickModelCommand(true, false));
	}

	void OnApplicationQuit()
	{
		OnApplicationPause(true);
	}

	/// <summary>
	/// Shows the loading screen and (re)loads the town scene.
	/// </summary>
	private void LoadTownScene()
	{
		townLoadedHandled = false;
		ClearOpenMenus();
		SetGUITarget(null, false);
		if (Loading.instance != null)
			Loading.instance.Show();
		DrillLog.Log("Loading scene " + townScene);
		Application.LoadLevel(townScene);
	}

	void Update()
	{
		if (modelManager == null)
			return;

		// The model runs in steps of one length, so a raid and its replay, which starts from the
		// raid's first step, see the same ticks.
		pendingTickMillis += Time.deltaTime * 1000f;
		while (pendingTickMillis >= ModelTickMillis)
		{
			pendingTickMillis -= ModelTickMillis;
			modelManager.Tick(ModelTickMillis);
		}

		UpdateInput();
		UpdateOrientation();

		if (!townLoadedHandled && TownManager.instance != null && TownManager.instance.Loaded)
		{
			townLoadedHandled = true;
			OnTownLoaded();
		}
	}

	/// <summary>
	/// The town has been built: the loading screen goes, and a town whose buildings no longer fit
	/// its layout is put into repositioning.
	/// </summary>
	private void OnTownLoaded()
	{
		if (Loading.instance != null)
			Loading.instance.Hide();
		if (modelManager.VisitMode == BaseModel.VisitMode.None && !playerModel.Town.HasBuildingsPlacedCorrectly())
			StartRepositionTown();
		if (modelManager.VisitMode == BaseModel.VisitMode.None)
			UpdatePosseEvents();
	}

	/// <summary>
	/// When a new posse event has begun, the player's earlier events are ended (their leftover
	/// rewards paid) and the new one is started.
	/// </summary>
	private void UpdatePosseEvents()
	{
		PosseEventInfo latest = gameEconomyData.PosseEventData.GetLatestEvent(playerModel.GetEventTime());
		if (latest == null || playerModel.GetPosseEvent(latest.Name) != null)
			return;
		foreach (PosseEventModel ended in new List<PosseEventModel>(playerModel.PosseEvents))
			modelManager.ExecuteCommand(new EndPosseEventCommand(ended));
		modelManager.ExecuteCommand(new StartPosseEventCommand());
	}

	private TownHUD GetHUD()
	{
		if (TownManager.instance == null || TownManager.instance.townView == null)
			return null;
		return TownManager.instance.townView.hud;
	}

	public static bool CanOpenURLScheme(string scheme)
	{
		return false;
	}

	/// <summary>
	/// Devices with at least 2 GB of memory count as high end.
	/// </summary>
	public static bool IsHighEndDevice()
	{
		return SystemInfo.systemMemorySize >= 2048;
	}

	public static bool IsOlderThanIOS6()
	{
		return false;
	}
}
