using System;
using System.IO;
using System.Linq;
using UnityEngine;
using WestModel;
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
	/// The town scene's roots as the scene holds them: the camera, TownView with its prefabs,
	/// TutorialLogic, AudioManager, a HUD tagged "HUD" that shows notifications (it doesn't run its
	/// own Start) and TownManager, whose Start builds the player's town through TownView.Create.
	/// </summary>
	internal static TownHUD CreateTown(out TownView townView)
	{
		TownHUD hud = AddDisabled<TownHUD>("HUD");
		hud.tag = "HUD";
		hud.labelNotification = new GameObject("Notification").AddComponent<UILabel>();
		hud.labelNotification.gameObject.SetActive(false);
		Fill(hud);
		Prefab<HealthBar>(hud.healthBar);
		Prefab<CollectIndicator>(hud.collectCoinsIndicator);
		Prefab<CollectIndicator>(hud.collectGoodsIndicator);
		Prefab<CollectIndicator>(hud.CollectSteelIndicator);
		Prefab<NewsIndicator>(hud.newsIndicator);
		Prefab<UpgradeIndicator>(hud.upgradeIndicator);
		Prefab<GuardTrainedIndicator>(hud.guardTrainedIndicator);
		Prefab<RecruitIndicator>(hud.recruitIndicator);
		Prefab<AbilityIndicator>(hud.abilityIndicator);
		Prefab<TrainingComplete>(hud.trainingCompleteIndicator);
		Prefab<BuildingProgress>(hud.buildingProgress);
		Prefab<GuardPlacement>(hud.guardPlacementIndicator);
		Prefab<PlaceBuildingButtons>(hud.placeBuildingButtons);
		foreach (GameObject prefab in new[] { hud.collectCoinsAnim, hud.collectGoodsAnim, hud.CollectSteelAnim, hud.collectDiamondsAnim, hud.collectTimeAnim, hud.collectStarAnim })
			Prefab<CollectAnim>(prefab);
		townView = Fill(new GameObject("TownView").AddComponent<TownView>(), depth: 1);
		townView.cameraController.gameObject.AddComponent<Camera>();
		Prefab<MoveArrows>(townView.selectPrefab);
		townView.placeBuildingPrefab.AddComponent<MeshRenderer>();
		townView.buildingPrefab = View<BuildingView>().gameObject;
		Prefab<BuildingUpgradeableIndicator>(townView.buildingPrefab.GetComponent<BuildingView>().upgradeFlag);
		townView.characterPrefab = View<CharacterView>().gameObject;
		townView.vegetationPrefab = View<VegetationView>().gameObject;
		// Blank art: every level of each building and character type is one empty object.
		PrefabResource art = ScriptableObject.CreateInstance<PrefabResource>();
		art.prefab = art.prefabPVP = art.prefabDestroyed = art.prefabDestroyedPVP = new GameObject("Art");
		Resources.Register("Art", art.prefab);
		foreach (string type in Enum.GetNames(typeof(BuildingType)).Concat(Enum.GetNames(typeof(CharacterType))))
			for (int level = 0; level <= 3; level++)
				Resources.Register(type + "/Level" + level, art);
		townView.buildingVisualizationData = Array.ConvertAll((BuildingType[])Enum.GetValues(typeof(BuildingType)), type =>
		{
			BuildingVisualizationData data = ScriptableObject.CreateInstance<BuildingVisualizationData>();
			data.buildingType = type;
			data.completedPrefab = art.prefab;
			return data;
		});
		townView.characterVisualizationData = Array.ConvertAll((CharacterType[])Enum.GetValues(typeof(CharacterType)), type =>
		{
			CharacterVisualizationData data = ScriptableObject.CreateInstance<CharacterVisualizationData>();
			data.characterType = type;
			return data;
		});
		townView.vegetationVisualizationData = new VegetationVisualizationData[0];
		new GameObject("TutorialLogic").AddComponent<TutorialLogic>();
		new GameObject("AudioManager").AddComponent<AudioManager>();
		TownManager townManager = new GameObject("TownManager").AddComponent<TownManager>();
		townManager.townView = townView;
		townManager.cameraController = townView.cameraController;
		// The town is built and settles: its booty and raid check runs 2 s after.
		FrameLoop.Run(75);
		Assert.True(townManager.Loaded);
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
