/*
 * Drives the game's asset jobs and its connection views inside the test process, with FrameLoop
 * stepping frames by hand. The bundle tests start a loopback HttpListener that serves files from a
 * temporary folder unique to the instance. Bundle writes gzipped JSON bundles into that folder and
 * returns their manifest entries, and Publish writes the manifest for an asset version and clears
 * the request log. StartBundleLoader and StartGame then rerun the loader and GameManager.Start, so
 * the assertions can check the order of requests, the loader's error and the loaded scene. The
 * view tests build their objects from bare GameObjects and feed the SignalR client queued events
 * instead of a server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using static Scene;

/// <summary>
/// The asset jobs (bundles from the CDN or the resources, HD atlases and fonts, localization
/// replacement) from the game's start, with the CDN as a loopback server holding what the test writes;
/// and the connection's views: the reconnect indicator, the server's notices, the inactivity popup.
/// </summary>
public class AssetJobsTests : GameTest, IDisposable
{
	/// <summary>
	/// A GUID folder per instance means no two test instances share CDN files; Dispose deletes it
	/// with everything in it.
	/// </summary>
	private readonly string cdnFolder = Path.Combine(Path.GetTempPath(), "WestTests", Guid.NewGuid().ToString("N"));
	/// <summary>
	/// The files asked for, each once (the HTTP client may resend a request on a reused connection).
	/// </summary>
	private readonly List<string> requests = new List<string>();
	/// <summary>
	/// Null until StartCdn runs, which is why Dispose checks it; closing it is what lets the
	/// serving loop's catch end its task.
	/// </summary>
	private HttpListener cdn;

	/// <summary>
	/// xUnit builds a new instance for each test, so this reset runs before every test.
	/// </summary>
	public AssetJobsTests()
	{
		// The cache folder is kept from the first use; each test has its own data folder.
		typeof(BundleCache).GetField("_documentsPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		// Clears any manifest remembered by an earlier test;
		// AManifestThatCantBeReadOrFetchedIsNotKept reads this key back to see that a bad manifest
		// was not stored.
		DrillPlayerPrefs.DeleteKey("LatestAssetBundleManifest");
	}

	/// <summary>
	/// Because the class lists IDisposable again, the interface maps to this public method, which
	/// hides the base one with new and so must call base.Dispose itself, after the listener and
	/// folder are gone.
	/// </summary>
	public new void Dispose()
	{
		if (cdn != null)
			cdn.Close();
		if (Directory.Exists(cdnFolder))
			Directory.Delete(cdnFolder, true);
		base.Dispose();
	}

	/// <summary>
	/// The first test plants a stale file here and then checks which files the loader left.
	/// </summary>
	private string BundleCacheFolder
	{
		get { return Path.Combine(Application.persistentDataPath, "bundlecache"); }
	}

	/// <summary>
	/// Serves the files of cdnFolder under /assets/ on a free loopback port and sets CDNBaseUrl to it.
	/// </summary>
	private void StartCdn()
	{
		// Binding port 0 lets the OS pick a free loopback port, and stopping the probe at once
		// frees it for the HttpListener below.
		Directory.CreateDirectory(cdnFolder);
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		cdn = new HttpListener();
		cdn.Prefixes.Add(url + "/");
		cdn.Start();
		// Points the economy data at this server, so the manifest and bundle requests that follow
		// come here.
		gm.gameEconomyData.CDNBaseUrl = url;
		// Runs on the thread pool and serves one request at a time until Close makes
		// GetContextAsync throw.
		Task.Run(async () =>
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = await cdn.GetContextAsync(); }
				catch (Exception) { return; }
				// Only the last path segment is used, so a request for /x/hires.bundle serves
				// cdnFolder/hires.bundle whatever folders come before it.
				string name = Path.GetFileName(context.Request.Url.AbsolutePath);
				// Recorded before the file is looked up, so a request for a missing file, such as
				// the deleted gold bundle, still appears in the list.
				lock (requests) if (!requests.Contains(name)) requests.Add(name);
				string file = Path.Combine(cdnFolder, name);
				if (File.Exists(file))
				{
					byte[] data = File.ReadAllBytes(file);
					context.Response.ContentLength64 = data.Length;
					context.Response.OutputStream.Write(data, 0, data.Length);
				}
				else
					context.Response.StatusCode = 404;
				context.Response.Close();
			}
		});
	}

	/// <summary>
	/// Writes a gzipped bundle (asset name to content) to the CDN and returns its manifest entry.
	/// </summary>
	private AssetBundleManifestEntry Bundle(string filename, AssetBundleContentType type, bool mandatory, string prefix, string assets)
	{
		// The content is a JSON map from asset name to text; the hash and the uncompressed size
		// are taken over these raw bytes, not over the gzipped file.
		byte[] raw = Encoding.UTF8.GetBytes(assets);
		string path = Path.Combine(cdnFolder, filename);
		// The using block closes the gzip stream before FileInfo reads the length, so
		// CompressedSizeInBytes is the size of the finished file.
		using (GZipStream gzip = new GZipStream(File.Create(path), CompressionLevel.Optimal))
			gzip.Write(raw, 0, raw.Length);
		// The hash is SHA-1 as lowercase hex; a test that changes Hash afterwards makes the
		// downloaded bundle fail validation.
		return new AssetBundleManifestEntry { Type = type, Filename = filename, Mandatory = mandatory, ResourcePrefix = prefix,
			CompressedSizeInBytes = new FileInfo(path).Length, UncompressedSizeInBytes = raw.Length, Hash = Convert.ToHexString(SHA1.HashData(raw)).ToLowerInvariant() };
	}

	/// <summary>
	/// Publishes the manifest of an asset version, named as the loader asks for it on this platform.
	/// </summary>
	private void Publish(string assetVersion, params AssetBundleManifestEntry[] entries)
	{
		// Sets the version that StartGame serializes, so Publish must come before StartGame.
		gm.gameEconomyData.AssetVersion = assetVersion;
		// The file name is west plus the version without dots: 1.0 gives west10 and 1.1 gives
		// west11, the first requests the tests expect.
		string name = "west" + assetVersion.Replace(".", "");
		AssetBundleManifest manifest = new AssetBundleManifest { Version = name, Bundles = new List<AssetBundleManifestEntry>(entries) };
		File.WriteAllText(Path.Combine(cdnFolder, name), JsonConvert.SerializeObject(manifest));
		// Clearing the log here means each run's assertions see only the requests made after this
		// publish.
		lock (requests) requests.Clear();
	}

	private AssetBundleLoader StartBundleLoader(bool useBundles)
	{
		// Set before the new loader is created, so that loader starts with the UseBundles this
		// test chose.
		SetProperty(gm, typeof(GameManager), "ActiveBuildConfiguration", new BuildConfiguration { UseBundles = useBundles });
		// In place of the Startup scene's loader, which started with the build's own configuration.
		UnityEngine.Object.DestroyImmediate(AssetBundleLoader.Instance.gameObject);
		// The static Instance is reset after the old object is destroyed, so nothing still refers
		// to the destroyed loader when the new one is added.
		SetProperty(null, typeof(AssetBundleLoader), "Instance", null);
		AssetBundleLoader loader = new GameObject("AssetBundleLoader").AddComponent<AssetBundleLoader>();
		// One frame lets the new loader start before the caller goes on.
		FrameLoop.Step();
		return loader;
	}

	/// <summary>
	/// GameManager's start again with bundles on and the economy data as the test has set it, the
	/// town scene not yet requested.
	/// </summary>
	private void StartGame()
	{
		// Start reads the economy data from this resource, so it is rebuilt from the values the
		// test has just set, such as AssetVersion and CDNBaseUrl.
		Resources.Register("GameEconomyData", Text("GameEconomyData", GameManager.MessageSerializer.SerializeObject(gm.gameEconomyData)));
		// An empty name is the state before any scene load; the tests expect it to stay empty
		// after a failed run and to become Town after a good one.
		SetProperty(null, typeof(Application), "loadedLevelName", string.Empty);
		// A test that calls StartGame a second time reruns Start against the same loader instance.
		Call(gm, "Start");
	}

	private static TextAsset Text(string name, string text)
	{
		TextAsset asset = new TextAsset(text);
		asset.name = name;
		return asset;
	}

	/// <summary>
	/// The bundles built into the resources: HD assets, hi-res resources, and a gold rush bundle whose data is missing.
	/// </summary>
	private static void RegisterResourceBundles(string hdAssets)
	{
		// One entry per type, with the type's name as its resource path, such as HiresResources;
		// only HDAssets and HiresResources get data registered below.
		AssetBundleConfigurationData config = new AssetBundleConfigurationData();
		foreach (AssetBundleContentType type in new[] { AssetBundleContentType.HDAsset, AssetBundleContentType.HiresResources, AssetBundleContentType.GoldRushResources })
			config.AssetBundles.Add(new AssetBundleConfigurationData.Entry { Type = type, ResourcePath = type.ToString() });
		Resources.Register("AssetBundleConfigurationData", config);
		Resources.Register("HDAssets", Text("HDAssets", hdAssets));
		// LoadResource("Saloon/Level1") is expected to find this key in the test that runs without
		// bundles.
		Resources.Register("HiresResources", Text("HiresResources", "{\"hiresresources/saloon/level1.txt\":\"Saloon HD\"}"));
	}

	private static T RegisterPrefab<T>(string path) where T : Component
	{
		// The object takes the last segment of the path as its name, so HD/Main HD gives Main HD;
		// the component is returned so the test can wire it up and compare it.
		GameObject prefab = new GameObject(Path.GetFileName(path));
		T component = prefab.AddComponent<T>();
		Resources.Register(path, prefab);
		return component;
	}

	/// <summary>
	/// A mandatory bundle with a bad hash must stop the run before any optional download and before
	/// the town scene loads; with the right hash, the second run fetches the mandatory bundle first
	/// and the optional one after it.
	/// </summary>
	[Fact]
	public void BundlesDownloadMandatoryFirstAndAFailedMandatoryBundleStopsTheRun()
	{
		StartCdn();
		Directory.CreateDirectory(BundleCacheFolder);
		// A cached file that no manifest lists; the test expects it to be gone even though the run
		// fails.
		File.WriteAllText(Path.Combine(BundleCacheFolder, "old.bundle"), "{}");
		AssetBundleLoader loader = StartBundleLoader(true);
		AssetBundleManifestEntry gold = Bundle("gold.bundle", AssetBundleContentType.GoldRushResources, false, "goldrush/", "{\"goldrush/mine.txt\":\"Mine\"}");
		AssetBundleManifestEntry hires = Bundle("hires.bundle", AssetBundleContentType.HiresResources, true, "hires/", "{\"hires/saloon/level1.txt\":\"Saloon HD\"}");
		string goodHash = hires.Hash;
		// A hash that can't match makes the only mandatory bundle fail validation, and the good
		// hash is kept for the second run.
		hires.Hash = "0000";
		Publish("1.0", gold, hires);

		StartGame();
		Assert.True(RunUntil(() => loader.GetError() != null), "timed out");
		// The extra frames give any late download or scene load time to happen before the request
		// list and the level name are checked.
		FrameLoop.Run(5);

		Assert.Contains("failed validation", loader.GetError());
		// Only the manifest and the mandatory bundle were asked for: gold.bundle, though it is
		// listed first, waits for the mandatory ones.
		Assert.Equal(new[] { "west10", "hires.bundle" }, requests);
		Assert.False(loader.BundlesLoaded);
		Assert.Equal(string.Empty, Application.loadedLevelName);
		Assert.False(File.Exists(Path.Combine(BundleCacheFolder, "old.bundle")));
		// The bundle that failed validation is not left in the cache.
		Assert.False(File.Exists(Path.Combine(BundleCacheFolder, "hires.bundle")));

		hires.Hash = goodHash;
		// A new version, so the manifest asked for this time is west11.
		Publish("1.1", gold, hires);
		StartGame();
		Assert.True(RunUntil(() => Application.loadedLevelName == "Town" && loader.IsAllCached(false)), "timed out");

		Assert.Null(loader.GetError());
		Assert.Equal(new[] { "west11", "hires.bundle", "gold.bundle" }, requests);
		Assert.True(loader.BundlesLoaded && loader.IsAllCached(false));
		// The text "Saloon HD" exists only in hires.bundle here, so Saloon/Level1 must be served
		// from the downloaded bundle.
		Assert.Equal("Saloon HD", ((TextAsset)AssetBundleLoader.LoadResource("Saloon/Level1")).text);
		// Raid site bundles load only when their site asks for them.
		Assert.Empty(AssetBundleLoader.GetAssetNames(AssetBundleContentType.GoldRushResources));
		// Loading on demand brings in the bundle's asset names, which come from its JSON keys.
		loader.LoadBundles(AssetBundleContentType.GoldRushResources);
		Assert.Equal(new[] { "goldrush/mine.txt" }, AssetBundleLoader.GetAssetNames(AssetBundleContentType.GoldRushResources));
	}

	/// <summary>
	/// A manifest that is not valid JSON must give a specific error and must not be remembered;
	/// when the CDN can't be reached, the run must fail with another error and fetch nothing.
	/// </summary>
	[Fact]
	public void AManifestThatCantBeReadOrFetchedIsNotKept()
	{
		StartCdn();
		AssetBundleLoader loader = StartBundleLoader(true);
		Publish("2.0");
		// Overwrites the manifest that Publish wrote with text that is not valid JSON.
		File.WriteAllText(Path.Combine(cdnFolder, "west20"), "{ not a manifest");

		StartGame();
		Assert.True(RunUntil(() => loader.GetError() != null), "timed out");

		Assert.Equal("Asset bundle manifest is corrupted.", loader.GetError());
		// Empty means the bad manifest was not stored under the key that the constructor cleared.
		Assert.Equal(string.Empty, DrillPlayerPrefs.GetString("LatestAssetBundleManifest", string.Empty));
		Assert.Equal(new[] { "west20" }, requests);

		// Nothing is expected to answer on loopback port 1, so the fetch fails without reaching
		// the test's server, and the list still holds only the first run's request.
		gm.gameEconomyData.CDNBaseUrl = "http://127.0.0.1:1";
		StartGame();
		Assert.True(RunUntil(() => loader.GetError() != null), "timed out");

		Assert.NotNull(loader.GetError());
		// This tells a fetch failure apart from a parse failure.
		Assert.NotEqual("Asset bundle manifest is corrupted.", loader.GetError());
		Assert.Equal(new[] { "west20" }, requests);
		Assert.False(loader.BundlesLoaded);
	}

	/// <summary>
	/// gold.bundle is listed in the manifest, but its file is deleted and the CDN answers 404; the
	/// town must still load once hires.bundle is in.
	/// </summary>
	[Fact]
	public void TheTownSceneLoadsOnceTheMandatoryBundlesAreInWhileAMissingOptionalOneIsRetried()
	{
		StartCdn();
		AssetBundleLoader loader = StartBundleLoader(true);
		AssetBundleManifestEntry gold = Bundle("gold.bundle", AssetBundleContentType.GoldRushResources, false, "goldrush/", "{}");
		// The entry is built first so it carries real sizes and a real hash, and only then is the
		// file removed.
		File.Delete(Path.Combine(cdnFolder, "gold.bundle"));
		Publish("3.0", gold, Bundle("hires.bundle", AssetBundleContentType.HiresResources, true, "hires/", "{\"hires/saloon/level1.txt\":\"Saloon HD\"}"));

		StartGame();
		Assert.True(RunUntil(() => Application.loadedLevelName == "Town"), "timed out");

		Assert.Equal("Saloon HD", ((TextAsset)AssetBundleLoader.LoadResource("Saloon/Level1")).text);
	}

	/// <summary>
	/// No CDN is started here; the bundles come only from the resources that
	/// RegisterResourceBundles adds.
	/// </summary>
	[Fact]
	public void WithoutBundlesTheResourceBundlesStandInForTheDownloads()
	{
		RegisterResourceBundles("{}");
		AssetBundleLoader loader = StartBundleLoader(false);

		Assert.Equal("Saloon HD", ((TextAsset)AssetBundleLoader.LoadResource("Saloon/Level1")).text);
		Assert.Empty(AssetBundleLoader.GetAssetNames(AssetBundleContentType.GoldRushResources));
		// With bundles off and no ForceHD, the loader is expected to leave the HD bundle unset.
		Assert.Null(loader.HDAssetBundle);
	}

	[Fact]
	public void HDAssetsReplaceTheUIAtlasesAndFonts()
	{
		// Only Main and Western have keys in the HDAssets map, so Icons is expected to keep no
		// replacement.
		gm.ForceHD = true;
		RegisterResourceBundles("{\"assets/art/ui/textures/main hd.prefab\":\"HD/Main HD\",\"assets/art/ui/fonts/western hd.prefab\":\"HD/Western HD\"}");
		UIAtlas mainHD = RegisterPrefab<UIAtlas>("HD/Main HD");
		UIFont westernHD = RegisterPrefab<UIFont>("HD/Western HD");
		// The HD font uses the HD atlas.
		westernHD.atlas = mainHD;
		StartBundleLoader(false);
		AssetReplacementLoader replacer = new GameObject("AssetReplacementLoader").AddComponent<AssetReplacementLoader>();
		UIAtlas main = new GameObject("Main").AddComponent<UIAtlas>();
		UIAtlas icons = new GameObject("Icons").AddComponent<UIAtlas>();
		UIFont western = new GameObject("Western").AddComponent<UIFont>();
		replacer.Atlases = new List<UIAtlas> { main, icons };
		replacer.Fonts = new List<UIFont> { western };

		// Two frames let the loader and the replacer start and apply the replacements.
		FrameLoop.Run(2);

		Assert.Same(mainHD, main.replacement);
		Assert.Same(westernHD, western.replacement);
		// The HD atlas is expected to have its pixelSize set to 0.5 when it is used.
		Assert.Equal(0.5f, mainHD.pixelSize);
		Assert.Null(icons.replacement);
		Assert.NotNull(AssetReplacementLoader.LoadedBundle);
	}

	/// <summary>
	/// A changed Localization file replaces one text, and the Texts file is not applied; a second
	/// replacement in the same asset version changes nothing, and only a new AssetVersion lets it
	/// apply.
	/// </summary>
	[Fact]
	public void ChangedLocalizationSourcesAreReplacedOncePerAssetVersion()
	{
		// The base source is edited by string replacement, so the replacement file differs from it
		// in one entry only.
		string source = LocalizationManager.Instance.SourceFiles[0].text;
		string damage = LocalizationManager.GetText("LOC_ABILITY_DESC_DAMAGE");
		Assert.Equal("The Heal ability helps in battle.", LocalizationManager.GetText("LOC_ABILITY_DESC_HEAL"));

		AddReplacements(Text("Localization", source.Replace("The Heal ability helps in battle.", "Heal mends the wounded.")),
			Text("Texts", "KEY\ten\nLOC_ABILITY_DESC_DAMAGE\tWrong file"));

		Assert.Equal("Heal mends the wounded.", LocalizationManager.GetText("LOC_ABILITY_DESC_HEAL"));
		Assert.Equal(damage, LocalizationManager.GetText("LOC_ABILITY_DESC_DAMAGE"));
		// The manager records the asset version it replaced under, and the next replacement in
		// that version is blocked.
		Assert.Equal(gm.gameEconomyData.AssetVersion, LocalizationManager.Instance.ReplacedAssetVersion);

		AddReplacements(Text("Localization", source.Replace("The Heal ability helps in battle.", "Again")));
		Assert.Equal("Heal mends the wounded.", LocalizationManager.GetText("LOC_ABILITY_DESC_HEAL"));

		// A different version from the one recorded, so the same kind of replacement now takes
		// effect.
		gm.gameEconomyData.AssetVersion = "2";
		AddReplacements(Text("Localization", source.Replace("The Heal ability helps in battle.", "Again")));
		Assert.Equal("Again", LocalizationManager.GetText("LOC_ABILITY_DESC_HEAL"));
	}

	/// <summary>
	/// A scene's replacement holder: a LocalizationManager carrying the files and the loader, awake together.
	/// </summary>
	private static void AddReplacements(params TextAsset[] files)
	{
		// The holder stays inactive while both components are added, so their Awake runs only at
		// SetActive(true), when SourceFiles and Replacements are already set.
		GameObject holder = new GameObject("LocalizationReplacements");
		holder.SetActive(false);
		holder.AddComponent<LocalizationManager>().SourceFiles = files;
		holder.AddComponent<LocalizationReplacementLoader>().Replacements = holder.GetComponent<LocalizationManager>();
		holder.SetActive(true);
	}

	/// <summary>
	/// Each call makes a new client; the tests drive it through QueueEvent and FrameLoop.Step
	/// instead of a server.
	/// </summary>
	private static WebSocketSignalRClient CreateClient()
	{
		return new GameObject("SignalRClient").AddComponent<WebSocketSignalRClient>();
	}

	[Fact]
	public void TheReconnectIndicatorShowsWhileTheConnectionIsMadeAgain()
	{
		TownView townView;
		TownHUD hud = CreateTown(out townView);
		hud.SpecialOfferHolder = new GameObject("SpecialOfferHolder");
		hud.healingMeterContainer = new GameObject("HealingMeterContainer");
		hud.healingMeter = new GameObject("HealingMeter");
		WebSocketSignalRClient client = CreateClient();
		ReconnectIndicator indicator = new GameObject("ReconnectIndicator").AddComponent<ReconnectIndicator>();
		indicator.hud = hud;
		indicator.BaseObjects = new[] { new GameObject("Button") };
		indicator.transform.localPosition = new Vector3(20f, -300f, 0f);

		// Port 1 on loopback, so the connect fails; the loop gives it 30 frames with 20 ms between
		// them before Disconnect.
		client.Connect("127.0.0.1:1", false);
		for (int i = 0; i < 30; i++)
		{
			FrameLoop.Step();
			Thread.Sleep(20);
		}
		client.Disconnect();
		Assert.False(client.Connected);
		// The indicator stays hidden when a first connect just fails.
		Assert.False(indicator.BaseObjects[0].activeSelf);

		// What the connection reports from its socket thread when the server goes and comes back.
		client.QueueEvent(client.OnStatus, "connected");
		// Both events are handled in order in the next frame, leaving the state at reconnecting,
		// so the indicator shows.
		client.QueueEvent(client.OnStatus, "reconnecting");
		FrameLoop.Step();
		Assert.True(indicator.BaseObjects[0].activeSelf);
		// While the special offer holder is active, y moves from -300 to -280; hiding the holder
		// puts the indicator back where it started.
		Assert.Equal(-280f, indicator.transform.localPosition.y);
		hud.SpecialOfferHolder.SetActive(false);
		FrameLoop.Step();
		Assert.Equal(new Vector3(20f, -300f, 0f), indicator.transform.localPosition);

		client.QueueEvent(client.OnStatus, "connected");
		FrameLoop.Step();
		Assert.False(indicator.BaseObjects[0].activeSelf);
	}

	/// <summary>
	/// A news notice opens nothing, and a warning opens the server popup whose OK closes it without
	/// going offline; the OK of a disconnect notice forces offline, as does the OK of the
	/// inactivity popup.
	/// </summary>
	[Fact]
	public void ServerNoticesAndInactivityOpenTheirPopupsAndConfirmingGoesOffline()
	{
		TownView townView;
		TownHUD hud = CreateTown(out townView);
		Clickable serverOk, inactivityOk;
		hud.serverMessage = CreatePopup("ServerMessage", out serverOk);
		hud.inactivityMessage = CreatePopup("InactivityMessage", out inactivityOk);
		WebSocketSignalRClient client = CreateClient();
		gm.ForceOffline = false;
		// What TownHUD.Start subscribes.
		client.OnServerMessage += (Action<string, string>)Delegate.CreateDelegate(typeof(Action<string, string>), hud, "HandleOnServerMessage");
		FrameLoop.Run(15);

		client.QueueEvent(client.OnReturnModelMessage, "{\"Kind\":\"server\",\"Type\":\"news\",\"Data\":\"LOC_SERVER_NOTIFICATION\"}");
		FrameLoop.Step();
		// A news notice is expected to leave the popup shut.
		Assert.False(hud.serverMessage.isOpen);

		client.QueueEvent(client.OnReturnModelMessage, "{\"Kind\":\"server\",\"Type\":\"warning\",\"Data\":\"LOC_USER_INACTIVE_TEXT\"}");
		FrameLoop.Run(15);
		Assert.True(hud.serverMessage.isOpen);
		// The LOC keys come back as English texts: LOC_USER_INACTIVE_TEXT gives "User inactive
		// text".
		Assert.Equal("Server notification", hud.serverMessage.topicTitle.text);
		Assert.Equal("User inactive text", hud.serverMessage.labelInfo.text);
		Click(serverOk);
		Assert.False(hud.serverMessage.isOpen);
		Assert.False(gm.ForceOffline);

		FrameLoop.Run(15);
		client.QueueEvent(client.OnReturnModelMessage, "{\"Kind\":\"server\",\"Type\":\"disconnect\",\"Data\":\"LOC_USER_INACTIVE_TEXT\"}");
		FrameLoop.Run(15);
		// The same text key, but the disconnect type gives a different title, and its OK is what
		// forces offline.
		Assert.Equal("Server disconnected", hud.serverMessage.topicTitle.text);
		Click(serverOk);
		Assert.True(gm.ForceOffline);

		gm.ForceOffline = false;
		// Opened directly rather than through a server message.
		hud.ShowInactivityDisconnect();
		FrameLoop.Run(15);
		Assert.Equal("User inactive title", hud.inactivityMessage.topicTitle.text);
		Click(inactivityOk);
		Assert.True(gm.ForceOffline);
	}

	/// <summary>
	/// A bare Confirmation: the panel is on the popup, the title and info labels are on separate
	/// objects, and AddButton makes the OK button whose Clickable the caller clicks.
	/// </summary>
	private static Confirmation CreatePopup(string name, out Clickable ok)
	{
		GameObject popup = new GameObject(name);
		Confirmation confirmation = popup.AddComponent<Confirmation>();
		confirmation.panel = popup.AddComponent<UIPanel>();
		confirmation.topicTitle = new GameObject("Title").AddComponent<UILabel>();
		confirmation.labelInfo = new GameObject("Info").AddComponent<UILabel>();
		ok = AddButton("OK", popup);
		confirmation.clickableOK = ok;
		return confirmation;
	}
}
