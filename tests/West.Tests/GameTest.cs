using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static, and the model reaches GameManager.instance: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game the way the Startup example does (offline, with its own data folder) and gives
/// the tests the parts of the town scene that no scene file builds here.
/// </summary>
[Collection("Engine")]
public abstract class GameTest : IDisposable
{
	private readonly string dataPath;
	protected readonly GameManager gm;

	protected GameTest()
	{
		FrameLoop.Reset();
		dataPath = Path.Combine(Path.GetTempPath(), "WestTests", Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("WEST_DATA_PATH", dataPath);
		GameObject loadingObject = new GameObject("Loading");
		loadingObject.AddComponent<Loading>().doorsCamera = new GameObject("DoorsCamera").AddComponent<Camera>();
		new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
		gm = new GameObject("GameManager").AddComponent<GameManager>();
		gm.ForceOffline = true;
		FrameLoop.Run(5);
	}

	public void Dispose()
	{
		FrameLoop.Reset();
		Environment.SetEnvironmentVariable("WEST_DATA_PATH", null);
		if (Directory.Exists(dataPath))
			Directory.Delete(dataPath, true);
	}

	protected static void SetProperty(object target, Type type, string name, object value)
	{
		type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).SetValue(target, value);
	}

	protected static T AddDisabled<T>(string name) where T : MonoBehaviour
	{
		T component = new GameObject(name).AddComponent<T>();
		component.enabled = false;
		return component;
	}

	protected static Clickable AddButton(string name, GameObject parent)
	{
		Clickable button = new GameObject(name).AddComponent<Clickable>();
		button.transform.parent = parent.transform;
		return button;
	}

	/// <summary>
	/// Presses and releases a button the way NGUI does: the press takes the GUI target, the click fires.
	/// </summary>
	protected static void Click(Clickable button)
	{
		button.gameObject.SendMessage("OnPress", true);
		button.gameObject.SendMessage("OnClick");
		button.gameObject.SendMessage("OnPress", false);
	}

	/// <summary>
	/// The town scene's roots that the views reach: TownManager with its TownView and a TownHUD that
	/// shows notifications. None of them runs its own Start.
	/// </summary>
	protected TownHUD CreateTown(out TownView townView)
	{
		TownManager townManager = AddDisabled<TownManager>("TownManager");
		townView = AddDisabled<TownView>("TownView");
		TownHUD hud = AddDisabled<TownHUD>("HUD");
		hud.labelNotification = new GameObject("Notification").AddComponent<UILabel>();
		hud.labelNotification.gameObject.SetActive(false);
		townManager.townView = townView;
		SetProperty(null, typeof(TownManager), "instance", townManager);
		SetProperty(townView, typeof(TownView), "hud", hud);
		return hud;
	}
}
