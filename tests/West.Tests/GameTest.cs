using System;
using System.IO;
using UnityEngine;
using Xunit;
using static Scene;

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
		gm = CreateStartupScene();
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

	/// <summary>
	/// The town scene's roots that the views reach: TownManager with its TownView and a TownHUD that
	/// shows notifications. None of them runs its own Start.
	/// </summary>
	internal static TownHUD CreateTown(out TownView townView)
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

	/// <summary>
	/// The HUD's prompt for the player's name, open.
	/// </summary>
	protected static InputDialog CreateNamePrompt(TownHUD hud)
	{
		hud.inputDialog = StartedView<InputDialog>();
		hud.PromptPlayerName();
		FrameLoop.Run(15);
		return hud.inputDialog;
	}
}
