using System;
using UnityEngine;

/// <summary>
/// Does the engine's part of starting the game: builds the Startup scene's objects, runs the
/// frame loop for the number of frames given (default 60), tells the objects the application
/// quits, and exits.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 60;

		GameObject loadingObject = new GameObject("Loading");
		Loading loading = loadingObject.AddComponent<Loading>();
		GameObject doors = new GameObject("DoorsCamera");
		doors.transform.parent = loadingObject.transform;
		loading.doorsCamera = doors.AddComponent<Camera>();

		new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
		new GameObject("FrameRateLogic").AddComponent<FrameRateLogic>();
		new GameObject("AssetBundleLoader").AddComponent<AssetBundleLoader>();

		GameObject gameManagerObject = new GameObject("GameManager");
		GameManager gameManager = gameManagerObject.AddComponent<GameManager>();
		// No game server runs beside the example.
		gameManager.ForceOffline = true;

		FrameLoop.Run(frames);

		gameManagerObject.SendMessage("OnApplicationQuit", SendMessageOptions.DontRequireReceiver);
		Debug.Log("Ran " + frames + " frames; scene " + Application.loadedLevelName);
		return 0;
	}
}
