/*
 * Builds the 3D town scene from a TownModel and turns taps, holds and drags on it into selection,
 * building placement, troop deployment and rally orders. Create runs as a coroutine after SetModel
 * and spreads its work over several frames. It instantiates views for buildings, characters,
 * vegetation, deployment areas and level-editor props, subscribes to model, purchase, camera and
 * orientation events, and then sets up the camera for the current visit mode. Each frame
 * LateUpdate classifies input as a click, a press or a hold. Raid input goes to deployment and
 * Rally; otherwise input goes to UpdateSelection or UpdateScoutSelection, which share the
 * selectedBuilding, menu and indicator state with CameraUpdated and the placement methods. Grid
 * and ground coordinates convert through gridScale, with the grid centred on this transform's
 * origin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using WestModel;

public class TownView : MonoBehaviour
{
    /// <summary>
    /// World units per grid cell, used by every grid/ground conversion. With gridWidth 40 and
    /// gridScale 10, cell column 0 maps to local x = (0 - 20) * 10 = -200 and column 40 maps to
    /// +200.
    /// </summary>
    public float gridScale;

    public GameObject buildingPrefab;
    public GameObject characterPrefab;
    public GameObject vegetationPrefab;
    public GameObject cattlePrefab;
    public GameObject mineCartPrefab;
    public GameObject deploymentAreaPrefab;
    public GameObject roadHighlightPrefab;
    public GameObject videoWagonPrefab;
    public GameObject wagonPrefab;
    /// <summary>
    /// Each currency wagon makes two legs: from its spawn point to its wait point, then from the
    /// wait point to its end point (see SpawnWagons and SpawnVideoWagon).
    /// </summary>
    public GameObject wagonSpawnPointGold;
    public GameObject wagonSpawnPointGoods;
    public GameObject wagonSpawnPointVideo;
    public GameObject wagonWaitPointGold;
    public GameObject wagonWaitPointGoods;
    public GameObject wagonWaitPointVideo;
    public GameObject wagonEndPointGold;
    public GameObject wagonEndPointGoods;
    public GameObject wagonEndPointVideo;
    public GameObject attackArrowPrefab;
    /// <summary>
    /// CreateAttackArrow instantiates new arrows at this object's position and uses its local
    /// position as the arrow's start point.
    /// </summary>
    public GameObject attackArrowSpawnPoint;
    public GameObject selectPrefab;
    public TownRailroad townRailroad;
    public GameObject guardRangeIndicatorPrefab;
    public GameObject placeBuildingButtonsPrefab;
    public GameObject placeBuildingPrefab;
    public Material placeBuildingGreenMaterial;
    public Material placeBuildingRedMaterial;
    public GameObject attackTargetPrefab;
    public GameObject missionTargetPrefab;
    public Collider groundCollider;
    public CameraController cameraController;
    public RoadDecals roadDecals;
    public GameObject XpPointAnimPrefab;


    /// <summary>
    /// Fraction of the way from the mission target towards the deployment-area centre at which
    /// PanMissionCamera ends its pan: 0 stays on the target, 1 ends on the area.
    /// </summary>
    public float missionCameraTargetRatio;
    /// <summary>
    /// Scales the target-to-deployment-area distance into the camera distance used by
    /// PanMissionCamera.
    /// </summary>
    public float missionCameraDistanceMultiplier;
    public float missionCameraPanDuration;

    /// <summary>
    /// Lookup tables searched linearly by type by the Get...VisualizationData methods; the first
    /// entry with a matching type wins, and a missing type yields null.
    /// </summary>
    public BuildingVisualizationData[] buildingVisualizationData;
    public CharacterVisualizationData[] characterVisualizationData;
    public VegetationVisualizationData[] vegetationVisualizationData;

    /// <summary>
    /// Marker shown under the selected building when it can be moved; created and destroyed by
    /// SelectBuilding.
    /// </summary>
    protected GameObject selectIndicator;
    /// <summary>
    /// Ring objects showing a selected building's attack range and, for guards with a minimum
    /// range, the inner range; SelectBuilding and SelectScoutBuilding destroy them before creating
    /// new ones.
    /// </summary>
    protected GameObject guardRangeIndicator;
    protected GameObject guardMinRangeIndicator;
    protected GridPosition attackTarget;
    protected GameObject attackTargetIndicator;
    /// <summary>
    /// Grid position of the last deploy tap; UpdateClickIndicator re-projects it to the screen
    /// every frame while clickIndicator exists.
    /// </summary>
    protected GridPosition clickTarget;
    protected ClickIndicator clickIndicator;

    public BuildingView selectedBuilding { get; protected set; }
    public BuildingMenu selectedBuildingMenu { get; protected set; }
    public BuildingScoutMenu selectedBuildingScoutMenu { get; protected set; }
    public VegetationView selectedVegetation { get; protected set; }
    public VegetationMenu selectedVegetationMenu { get; protected set; }

    /// <summary>
    /// Drag state for UpdateSelection: moving is true while the pointer drags the selected
    /// building, moved records whether the drag changed its cell, and moveGridPos is the last cell
    /// seen so each frame applies only the delta.
    /// </summary>
    protected bool moved;
    protected bool moving;
    protected Vector2 moveGridPos;

    /// <summary>
    /// Toggled for road placement through SetEditMode and read by SelectBuilding and OnModelChange.
    /// </summary>
    protected bool editMode;
    /// <summary>
    /// Green/red footprint under the building being dragged or placed; UpdatePlaceBuilding creates
    /// it on first use and recolours it.
    /// </summary>
    protected GameObject placeBuildingIndicator;

    /// <summary>
    /// Converts a range measured in cells (plus half the building width) into the localScale of a
    /// range-indicator ring.
    /// </summary>
    public float guardRangeIndicatorRatio = 3.7f;
    public bool selectEnabled { get; set; }

    /// <summary>
    /// Grid dimensions used by every coordinate conversion; Create copies them from the model, and
    /// SetEditorGridSize sets them when no model is in use.
    /// </summary>
    protected int gridWidth;
    protected int gridHeight;

    public float menuToCameraDistanceNormalization = 790f;
   

    /// <summary>
    /// Bounds and speed for the bobbing offset of guard placement arrows; guardArrowGoingUp holds
    /// the current direction for UpdateArrowOffset.
    /// </summary>
    protected float guardArrowMin;
    protected float guardArrowMax = 30;
    protected float guardArrowSpeed = 5;
    private bool guardArrowGoingUp = true;

    public TownHUD hud { get; protected set; }

    public float BuildingMovementPerSecond = 60f;

    /// <summary>
    /// Created empty in Create and counted by GetWaitingForDeployAmount.
    /// </summary>
    protected List<CharacterType> waitingForDeploy;
	/// <summary>
	/// Troops per second deployed while a press is held during a raid; DeployMultipleTroops carries
	/// fractional troops between frames in troopDeployRemainder.
	/// </summary>
	public float deployTroopsPerSecond = 20f;

    public TownModel model { get; protected set; } 
    protected int lastScreenWidth;
    protected int lastScreenHeight;

    /// <summary>
    /// Seconds a press must last, without scrolling or zooming, before LateUpdate treats it as a
    /// hold.
    /// </summary>
    public float pressToHoldThresholdTime;

    public List<BuildingView> buildings { get; protected set; }
    public List<CharacterView> characters { get; protected set; }
    public List<VegetationView> vegetations { get; protected set; }
    public List<GameObject> deploymentAreas { get; protected set; }
    public List<CharacterView> guards { get; protected set; }

    /// <summary>
    /// Scene areas and fence segments gathered in Create; UpdateTownAreas enables their obstacles
    /// and fences from the courthouse level.
    /// </summary>
    protected TownArea[] townAreas { get; set; }
    protected TownFenceSegment[] townFenceSegments { get; set; }

    /// <summary>
    /// True while a not-yet-bought building view follows the pointer; StartPlaceBuilding sets it
    /// and EndPlaceBuilding clears it.
    /// </summary>
    public bool placingNew { get; protected set; }
    public PlaceBuildingButtons placeBuildingButtons { get; protected set; }

    /// <summary>
    /// Vertical bob applied to guard placement arrows, animated by UpdateArrowOffset while a guard
    /// is being placed or moved.
    /// </summary>
    public float guardArrowOffset { get; protected set; }
    /// <summary>
    /// Building whose guard is being moved; a non-null value is what IsMovingGuard reports.
    /// </summary>
    public BuildingModel guardMoveSource { get; protected set; }

    public CharacterType guardNewType { get; protected set; }

    public bool isPlacingGuard { get; set; }

    /// <summary>
    /// Range of random pauses, in milliseconds, between destroyed-visualisation effects in
    /// RemoveViewObjectsPendingDestroy.
    /// </summary>
    public int DestroyDelayMinMillis = 30;
    public int DestroyDelayMaxMillis = 60;

    // Padding cell numbers to allow for camera panning a little outside the actual bounds.
    public int GridWidthMarginPVE = 4;
    /// <summary>
    /// Only CalculateWorldBounds reads these two margins, which widen the PVE camera bounds.
    /// </summary>
    public int GridHeighthMarginPVE = 10;

    /// <summary>
    /// Set when a drag ends on a spot MoveBuilding rejected without reverting, so the building
    /// stays where it was dropped; SelectBuilding snaps it back when the selection changes.
    /// </summary>
    private bool isBuildingMisplaced;
    /// <summary>
    /// Number of shop badge entries held back for buildings unlocked by a pending courthouse
    /// upgrade; UpdateShopIconNotification subtracts it, and DecreasePendingShopNotificationCount
    /// counts it down.
    /// </summary>
    private int pendingShopNotificationCount;
    /// <summary>
    /// Created on the first FreeCattle call, reused and reset afterwards, and released in
    /// OnDestroy.
    /// </summary>
    private TownPathFinder cattlePathFinder;

    /// <summary>
    /// Caches whether another player's town is being shown; CountPendingShopIcons, CheckVideoAd and
    /// CheckBuildingUpgradePending skip their work when it is.
    /// </summary>
    void Start()
    {
        GameManager gm = GameManager.instance;
        isVisiting = (gm.modelManager.VisitMode != BaseModel.VisitMode.None);
    }

    /// <summary>
    /// Create overwrites these values from the model, so this only matters when coordinate
    /// conversions are used without Create.
    /// </summary>
    public void SetEditorGridSize(int width, int height)
    {
        gridWidth = width;
        gridHeight = height;
    }

    /// <summary>
    /// Must be called before Create, which reads the model on its first line of work.
    /// </summary>
    public void SetModel(TownModel model)
    {
        this.model = model;
    }

    /// <summary>
    /// Enters guard placement: clears the building selection, zooms out if needed, records the
    /// guard type and has every building refresh its visualization. startedGuardAction makes
    /// UpdateSelection ignore the next completed click, so the tap that began placement does not
    /// cancel it.
    /// </summary>
    public void StartPlacingGuard(CharacterType guardType)
    {
        isPlacingGuard = true;
        startedGuardAction = true;
        SelectBuilding(null);

        // Camera distance to reach; the pan is started only when the camera is closer than this,
        // so placement zooms out but never in, panning to the world origin.
        int orthoDesired = 750;
        if (cameraController.distance < orthoDesired)
        {
            cameraController.StartPan(Vector3.zero, orthoDesired, .5f);
        }

        SetNewGuardType(guardType);
        CreateVisualizations();
    }

    /// <summary>
    /// Coroutine that sets selectEnabled after a delay; UpdateSelection uses it to keep the click
    /// that cancels guard placement from also selecting a building.
    /// </summary>
    public IEnumerator DelayedSelectEnabled(bool enabled, float wait)
    {
        yield return new WaitForSeconds(wait);
        selectEnabled = enabled;
    }

    /// <summary>
    /// Wrapper so code without access to StartCoroutine can schedule the delayed change on this
    /// component.
    /// </summary>
    public void DelayedSelectEnabledCoroutine(bool enabled, float wait)
    {
        StartCoroutine(DelayedSelectEnabled(enabled, wait));
    }

    protected bool startedGuardAction;

    /// <summary>
    /// Each frame moves the offset part of the way toward the current end with Lerp, so it slows
    /// near the end and never quite reaches it; the direction flips once it is within 1 unit. With
    /// max 30, speed 5 and a 0.02 s frame, t = 0.1, so the offset goes 0, 3, 5.7, ... and turns
    /// down once it reaches 29.
    /// </summary>
    void UpdateArrowOffset()
    {
        if (guardArrowGoingUp)
        {
            guardArrowOffset = Mathf.Lerp(guardArrowOffset, guardArrowMax, guardArrowSpeed * Time.deltaTime);

            if (guardArrowOffset >= guardArrowMax - 1f)
            {
                guardArrowGoingUp = false;
            }
        }
        else
        {
            guardArrowOffset = Mathf.Lerp(guardArrowOffset, guardArrowMin, guardArrowSpeed * Time.deltaTime);

            if (guardArrowOffset <= (guardArrowMin + 1f))
            {
                guardArrowGoingUp = true;
            }
        }
    }

    /// <summary>
    /// Coroutine that builds the scene in stages, yielding a frame between them to spread the cost.
    /// Views are created before the model, purchase and camera events are subscribed, and
    /// ClientLoaded is set near the end, after which CheckBuildingUpgradePending may act.
    /// </summary>
    public IEnumerator Create()
    {
        waitingForDeploy = new List<CharacterType>();
    
        DrillLog.Log(string.Concat("Creating town view ", model.Player.Name));
        GameManager.instance.ClearOpenMenus();

        //arrow
        guardArrowOffset = 0;

        // Grid dimensions must be set before any view is created, because CreateBuilding positions
        // instances through MoveInGrid, which uses them.
        gridWidth = model.GridWidth;
        gridHeight = model.GridHeight;

        // The HUD is looked up by tag, so an object tagged "HUD" with a TownHUD must already be in
        // the scene.
        hud = GameObject.FindGameObjectWithTag("HUD").GetComponent<TownHUD>();
        guards = new List<CharacterView>();

        buildings = new List<BuildingView>();
        for (int i = 0; i < model.Buildings.Count; i++)
        {
            BuildingModel buildingModel = model.Buildings[i];
            BuildingView buildingView = CreateBuilding(buildingModel);
            if (buildingModel.Recovering)
            {
                buildingView.ShowRecovering();
            }
            buildings.Add(buildingView);

        }
        yield return 0;

        // The raided-tutorial request is held until CheckBootyAndRaid runs, and the model flag is
        // cleared immediately so a raid triggers it once per login.
        if (!model.Player.Tutorial.TownRaidIntroduced && model.HasBeenRaidedSinceLastLogin)
        {
            tryStartTownRaidedTutorial = true;    
        }
        model.HasBeenRaidedSinceLastLogin = false;

        // On low-end devices in the player's own town or while visiting, characters are sorted so
        // healing ones come first, then by descending card value, and only the first
        // LowEndCharacterCountCap non-healing entries are kept.
        int characterLimit = int.MaxValue;
        List<CharacterModel> characterModels = new List<CharacterModel>(model.Characters);
        if(!GameManager.IsHighEndDevice())
        {
            if(GameManager.instance.modelManager.VisitMode == BaseModel.VisitMode.None ||
               GameManager.instance.modelManager.VisitMode == BaseModel.VisitMode.Visit)
            {
                characterModels.Sort(delegate(CharacterModel a, CharacterModel b)
                {
                    // To sort by value of card and healing status.
                    int aValue = (a.Card != null)? a.Card.CardValue : 0;
                    int bValue = (b.Card != null)? b.Card.CardValue : 0;
                    // When both have the same healing state, the higher card value comes first (a
                    // value 9 before a value 5, since 5 - 9 is negative for b). Otherwise the
                    // healing character wins: -1 puts a first when a heals, 1 puts b first.
                    return (a.IsHealing == b.IsHealing)? bValue - aValue : a.IsHealing ? -1 : 1;
                });
                characterLimit = GameManager.instance.gameEconomyData.LowEndCharacterCountCap;
            }
        }

        characters = new List<CharacterView>();
        for (int i = 0; i < characterModels.Count; i++)
        {
            CharacterModel characterModel = characterModels[i];
            
            // Do not display the healing troops if beyond the limit.
            if(i >= characterLimit && !characterModel.IsHealing)
            {
                break;
            }

            CharacterView characterView = CreateCharacter(characterModel);
            characters.Add(characterView);
        }
        yield return 0;
        vegetations = new List<VegetationView>();
        for (int i = 0; i < model.Vegetations.Count; i++)
        {
            VegetationModel vegetationModel = model.Vegetations[i];
            VegetationView vegetationView = CreateVegetation(vegetationModel);
            vegetations.Add(vegetationView);
        }
        yield return 0;

        // Collected once here; UpdateTownAreas indexes into these arrays on every building change.
        townAreas = TownArea.GetAreas();
        townFenceSegments = FindObjectsOfType(typeof(TownFenceSegment)) as TownFenceSegment[];

        // && binds tighter than ||, so the deployment area is set for PVP or ScoutPVP only while
        // Defending, and for Replay in any state.
        if ((model.Manager.VisitMode == BaseModel.VisitMode.PVP ||
            model.Manager.VisitMode == BaseModel.VisitMode.ScoutPVP) && model.Manager.State == DrillModelManagerState.Defending ||
            model.Manager.VisitMode == BaseModel.VisitMode.Replay)
        {
            model.SetDeploymentArea();
        }

        // Deployment areas are drawn for attack, scout and replay modes whenever the model
        // supplies them; EnableDeployment can later rebuild or remove them.
        if (model.Manager.VisitMode == BaseModel.VisitMode.PVP ||
            model.Manager.VisitMode == BaseModel.VisitMode.PVE ||
            model.Manager.VisitMode == BaseModel.VisitMode.ScoutPVE ||
            model.Manager.VisitMode == BaseModel.VisitMode.ScoutPVP ||
            model.Manager.VisitMode == BaseModel.VisitMode.Replay)
        {
            if (model.DeploymentAreas != null)
            {
                deploymentAreas = new List<GameObject>();
                for (int i = 0; i < model.DeploymentAreas.Count; i++)
                {
                    GameObject deploymentArea = CreateDeploymentArea(model.DeploymentAreas[i]);
                    deploymentAreas.Add(deploymentArea);
                }
            }
        }
       
        // Collects the custom props so they can be merged into combined meshes after all of them
        // are placed.
        MeshCombiner combiner = new MeshCombiner();

        // Custom objects has everything in the town except for buildings.
        // Setup the custom objects
        if (model.CustomObjects != null)
        {
            for (int index = 0; index < model.CustomObjects.Count; index++)
            {
                // Each custom object gets its own root carrying the stored position, scale and
                // rotation (RX..RW used directly as quaternion components). The level-editor
                // prefab is instantiated under that root and registered with the combiner under
                // "DynamicProp".
                GameObject visualRoots = new GameObject("VisualRoot");
                visualRoots.transform.parent = this.transform;
                Vector3 vrPos = visualRoots.transform.position;
                vrPos.x = model.CustomObjects[index].PX;
                vrPos.y = model.CustomObjects[index].PY;
                vrPos.z = model.CustomObjects[index].PZ;
                visualRoots.transform.position = vrPos;
                Vector3 vrScale = visualRoots.transform.localScale;
                vrScale.x = model.CustomObjects[index].SX;
                vrScale.y = model.CustomObjects[index].SY;
                vrScale.z = model.CustomObjects[index].SZ;
                visualRoots.transform.localScale = vrScale;
                visualRoots.transform.rotation = new Quaternion(model.CustomObjects[index].RX,
                                                      model.CustomObjects[index].RY,
                                                      model.CustomObjects[index].RZ,
                                                      model.CustomObjects[index].RW);
                Helpers.InstantiateToParent(GetLevelEditorPrefab(model.CustomObjects[index].GameObjectName), visualRoots);
                combiner.GatherObjects(visualRoots, null, "DynamicProp");
            }
        }

        yield return 0;

        // Subscribed only after the initial views exist, so change events add views on top of a
        // complete scene; OnDestroy removes this handler.
        model.Changed += OnModelChange;

        if (GameManager.instance.IAPManager != null)
            GameManager.instance.IAPManager.purchaseChanged += HandlePurchaseChange;

        roadDecals.Create(this);

        // Moves the scene's MissionBase to the model's offset and then lowers it slightly in local
        // space so it sits under the road surface.
        if (model.TownBaseOffset != null)
        {
            MissionBase townBase = FindObjectOfType(typeof(MissionBase)) as MissionBase;
            if (townBase != null)
            {
                townBase.transform.position = model.TownBaseOffset.GetVector();

                Vector3 v3 = townBase.transform.localPosition;
                v3.y -= 0.03f; // Below road
                townBase.transform.localPosition = v3;
            }
        }

        // Combines the gathered props using the town camera's position; CombineAll then runs one
        // frame later for the other registered combiners.
        combiner.Combine(cameraController.GetComponent<Camera>().transform.position, null);

        yield return 0;

        MeshCombinerWrapper.CombineAll();

        yield return 0;

        // Camera setup by mode: PVP and Replay pan from the target to the deployment area;
        // ScoutPVP only marks the target; PVE and ScoutPVE first set the camera bounds. The
        // player's own town enables selection, centres on the courthouse unless the train is
        // departing, and calls CheckBootyAndRaid by name two seconds later.
        if (model.Manager.VisitMode == BaseModel.VisitMode.PVP ||
            model.Manager.VisitMode == BaseModel.VisitMode.Replay)
        {
            StartCoroutine(PanMissionCamera());
        }
        else if(model.Manager.VisitMode == BaseModel.VisitMode.ScoutPVP)
        {
            Vector3 target = GetMissionTarget();
            CreateMissionTargetIndicator(target);
        }
        else if (model.Manager.VisitMode == BaseModel.VisitMode.PVE ||
            model.Manager.VisitMode == BaseModel.VisitMode.ScoutPVE)
        {
            SetupPVECamera();
            StartCoroutine(PanMissionCamera());
        }
        else
        {
            selectEnabled = true;

            if (townRailroad == null || !townRailroad.IsTrainDeparting())
            {
                CenterToBuilding(BuildingType.Courthouse);
            }

            Invoke("CheckBootyAndRaid", 2f);
        }

        if (model.Manager.VisitMode == BaseModel.VisitMode.None)
        {
            // Add all the construction notifications that accumulated while we weren't playing

            string notification = string.Empty;

            // Each queued item becomes one localized line, and the matching building view plays
            // its completion effect. The queue is then cleared so these notices are shown once.
            for (int i = 0; i < model.NotificationQueue.Count; i++)
            {
                NotificationQueueItem item = model.NotificationQueue[i];
                notification += (LocalizationManager.GetText(item.LocalizationKey, item.Name, item.Level) + "\n");
                
                for (int j = 0; j < buildings.Count; j++)
                {
                    BuildingView building = buildings[j];
                    if (building.model.ModelId == item.ModelId)
                    {
                        building.ShowCompleteEffect();
                        break;
                    }
                }
            }

            model.NotificationQueue.Clear();
            if (notification != string.Empty)
            {
                hud.SetNotificationText(notification, 4f, true);
            }
            
        }

        // Badge counts and town-area obstacles are brought up to date once here; OnModelChange
        // keeps them current afterwards, with fences shown or hidden immediately on this first
        // pass.
        UpdateShopIconNotification();
        UpdateMapIconNotification();
        UpdateCardIconNotification();

        UpdateTownAreas(true);

        // From now on, camera movement repositions open menus and placement buttons through
        // CameraUpdated.
        cameraController.OnCameraUpdated += CameraUpdated;

        // CheckBuildingUpgradePending returns early until this flag is set.
        model.ClientLoaded = true;

        if (TownManager.instance.townView.hud != null)
        {
            hud.SetHelpNotification(0);
            hud.UpdateAchievementNotificationAmount();
        }
        
        if(GameManager.instance.Helpshift != null)
        {
            GameManager.instance.Helpshift.GetNotifications();
        }
        
        GameManager.instance.OnOrientationChange += OnOrientationChange;
        
        // Check if this is the first time to enter town.
        // Some event popup should only show at town.
        GameManager.instance.GroupManager.TryShowEventPops();
         
        // Check whether the player should be shown the ios6.1 warning message.
        if (!TutorialLogic.instance.Running && GameManager.IsOlderThanIOS6())
        {
            // The stored value is the earliest time the warning may show again, and it defaults to
            // now so the first check shows it. After showing, the next time is set one day ahead,
            // limiting the warning to once a day.
            string timeMessage = DrillPlayerPrefs.GetString("IOS6WARNING", GameManager.MessageSerializer.SerializeObject(DateTime.Now));
            DateTime lastTimeMessageShown = GameManager.MessageSerializer.Deserialize<DateTime>(timeMessage);
            
            if (lastTimeMessageShown <= DateTime.Now) // time to show the message?
            {
                DrillPlayerPrefs.SetString("IOS6WARNING", GameManager.MessageSerializer.SerializeObject(DateTime.Now.AddDays(1)));
                TownHUD hud = TownManager.instance.townView.hud;
                hud.serverMessage.SetContent(LocalizationManager.GetText("LOC_IOS6_WARNING_TITLE"), 
                                             LocalizationManager.GetText("LOC_IOS6_WARNING_MESSAGE"), 
                                             string.Empty, string.Empty);
                hud.serverMessage.SetListeners(null,null);
                hud.serverMessage.Open();
            }
        }

        // The invitation reward opens only in the player's own town, outside tutorials, when
        // unclaimed invitations exist and no raid result is waiting to be shown.
        GameManager gm = GameManager.instance;
        if (model.Manager.VisitMode == BaseModel.VisitMode.None &&
            !TutorialLogic.instance.Running &&
            model.Player.GetUnclaimedInvitations().Count > 0 &&
            gm.playerModel.RaidResultData == null)
        {
            hud.FBInvitationReward.Open();
        }
        //Open facebook invite dialog for invitee
        if (model.Manager.VisitMode == BaseModel.VisitMode.None &&
            !TutorialLogic.instance.Running &&          
            model.Player.Inviter != null && 
            !model.Player.Inviter.Rewarded && !gm.HasSeenInviteFBConnect &&
            gm.playerModel.RaidResultData == null && gm.playerModel.GetTutorialStep() == -1)
        {
            hud.FBInviteDialog.Open();
        }

        // Replacing instances of prefab objects to work around garbage when streaming double-resolution textures.
        yield return 0;
        RaidSiteTextureReplacement.ExecuteAllReplacements();
    }

    /// <summary>
    /// Screen orientation changes the visible area, so the camera's maximum distance is recomputed.
    /// </summary>
    void OnOrientationChange(ScreenOrientation newOrientation, System.Object args)
    {
        cameraController.SetMaxDistance();     
    }

    // this is used to set the orthographic camera maximum distance.
    private Bounds CalculateWorldBounds()
    {
        int width = model.GridWidth + GridWidthMarginPVE;
        int height = model.GridHeight + GridHeighthMarginPVE;
        Bounds bounds = new Bounds();
        bounds.Encapsulate(GetWorldPosition(new GridPosition(0, 0)));
        bounds.Encapsulate(GetWorldPosition(new GridPosition(width, 0)));
        bounds.Encapsulate(GetWorldPosition(new GridPosition(0, height)));
        bounds.Encapsulate(GetWorldPosition(new GridPosition(width, height)));
        return bounds;
    }

    /// <summary>
    /// The camera limits are placed symmetrically around zero using the extents only, so in the
    /// example above x is limited to ±220, not -200..240.
    /// </summary>
    public void SetupPVECamera()
    {
        Bounds worldBounds = CalculateWorldBounds();

        cameraController.boundsLeft = -worldBounds.extents.x;
        cameraController.boundsRight = worldBounds.extents.x;
        cameraController.boundsTop = worldBounds.extents.z;
        cameraController.boundsBottom = -worldBounds.extents.z;

        cameraController.SetMaxDistance();
    }

    /// <summary>
    /// Enabling starts a raid with both current and reserved deployment points at the player's
    /// maximum and draws the model's deployment areas. Disabling ends the raid, destroys the area
    /// objects and sets the list to null, so later callers must check for null.
    /// </summary>
    public void EnableDeployment(bool enable)
    {
        if (enable)
        {
            model.InRaid = true;
            model.Player.Troops.DeploymentPoints = model.Player.GetMaxDeploymentPoints();
            model.Player.Troops.ReservedDeploymentPoints = model.Player.GetMaxDeploymentPoints();
            if (model.DeploymentAreas != null)
            {
                deploymentAreas = new List<GameObject>();
                for (int i = 0; i < model.DeploymentAreas.Count; i++)
                {
                    GameObject deploymentArea = CreateDeploymentArea(model.DeploymentAreas[i]);
                    deploymentAreas.Add(deploymentArea);
                }
            }
        }
        else
        {
            model.InRaid = false;
            if(deploymentAreas != null)
            {
                // Destroy the mesh and empty the list.
                for(int index = 0;index < deploymentAreas.Count; index++)
                {
                    Destroy(deploymentAreas[index]);
                }
                // Referencing null to guarantee complete clearing.
                deploymentAreas = null;
            }
        }
    }

    /// <summary>
    /// Loads the resource at "MissionDecoration/" plus the name and returns its prefab; the loaded
    /// resource has to be a MissionPrefabResource.
    /// </summary>
    public GameObject GetLevelEditorPrefab(string name)
    {
        MissionPrefabResource resource = AssetBundleLoader.LoadResource("MissionDecoration/" + name) as MissionPrefabResource;

		return resource.prefab;	
    }

    /// <summary>
    /// Linear search by model reference; returns null when no view wraps the given model.
    /// </summary>
    public BuildingView GetBuilding(BuildingModel buildingModel)
    {
        for (int i = 0; i < buildings.Count; i++)
        {
            if (buildings[i].model == buildingModel)
            {
                return buildings[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the existing guard view for this model if there is one; otherwise creates it. Guard
    /// views go into guards, not characters, so GetCharacter searches both lists.
    /// </summary>
    public CharacterView CreateGuard(CharacterModel guardModel)
    {
        for (int i = 0; i < guards.Count; i++)
        {
            if (guards[i] != null && guards[i].model == guardModel)
            {
                return guards[i];
            }
        }

        CharacterView guard = CreateCharacter(guardModel);
        guards.Add(guard);

        return guard;
    }

    /// <summary>
    /// Vector3.zero doubles as GetBuildingLocation's not-found result, so a zero location leaves
    /// the camera where it is and only logs.
    /// </summary>
    public void CenterToBuilding(BuildingType buildingType)
    {
        Vector3 buildingLocation = GetBuildingLocation(buildingType);
        if (buildingLocation != Vector3.zero)
        {
            cameraController.MoveTo(buildingLocation);
        }
        else
        {
            DrillLog.Log("Building: " + buildingType + " found!");
        }
    }

    /// <summary>
    /// Uses the first target building's footprint centre; the model must list at least one target
    /// building.
    /// </summary>
    protected Vector3 GetMissionTarget()
    {
        BuildingModel building = model.TargetBuildings[0];
        return GetObjectLocation(building);
    }

    protected GameObject CreateMissionTargetIndicator(Vector3 target)
    {
        GameObject indicator = Helpers.InstantiateToParent(missionTargetPrefab, gameObject);
        indicator.transform.position = target;

        return indicator;
    }

    /// <summary>
    /// Disables selection, marks the target and jumps the camera to it at maximum distance, then
    /// after a second pans toward the first deployment area, skipping the pan while a tutorial step
    /// is active. The distance is measured before the target is moved: with a target-to-area
    /// distance of 300, a multiplier of 1.5 and a ratio of 0.5, the camera pans to the midpoint at
    /// distance 450.
    /// </summary>
    protected IEnumerator PanMissionCamera()
    {
        selectEnabled = false;
        Vector3 target = GetMissionTarget();
        CreateMissionTargetIndicator(target);
        cameraController.Reset(target, cameraController.maxDistance);

        yield return new WaitForSeconds(1f);

        DeploymentArea area = model.DeploymentAreas[0];
        Vector3 areaCenter = GetWorldPosition(new GridPosition(area.Position.x + area.Size.x * 0.5f, area.Position.y + area.Size.y * 0.5f));
        float distance = Vector3.Distance(target, areaCenter);
        target = Vector3.Lerp(target, areaCenter, missionCameraTargetRatio);

        if (GameManager.instance.playerModel.GetTutorialStep() < 0)
        {
            cameraController.StartPan(target, distance * missionCameraDistanceMultiplier, missionCameraPanDuration);
            yield return new WaitForSeconds(missionCameraPanDuration);
        }

        selectEnabled = true;
    }

    /// <summary>
    /// Pans to the centre of the first deployment area and keeps the current zoom distance.
    /// </summary>
    public void PanToDeploymentArea(float duration)
    {
        DeploymentArea area = model.DeploymentAreas[0];
        Vector3 areaCenter = GetWorldPosition(new GridPosition(area.Position.x + area.Size.x * 0.5f, area.Position.y + area.Size.y * 0.5f));

        cameraController.StartPan(areaCenter, cameraController.distance, duration);
    }

    public void ZoomOutGuard()
    {
        cameraController.ZoomBack();
    }
    

    /// <summary>
    /// Searches normal characters first, then guards; returns null when neither list holds a view
    /// for the model.
    /// </summary>
    public CharacterView GetCharacter(CharacterModel character)
    {
        for (int i = 0; i < characters.Count; i++)
        {
            if (characters[i].model == character)
            {
                return characters[i];
            }
        }

        for (int i = 0; i < guards.Count; i++)
        {
            if (guards[i].model == character)
            {
                return guards[i];
            }
        }


        return null;
    }

    /// <summary>
    /// Zooms to a point 20 units above the guard at minimum distance; the model is expected to have
    /// a view in guards.
    /// </summary>
    public CharacterView ZoomInGuard(CharacterModel character)
    {
        CharacterView guard = null;
        for (int i = 0; i < guards.Count; i++)
        {
            CharacterView g = guards[i];
            if (g.model == character)
            {
                guard = g;
                break;
            }
        }

        cameraController.ZoomTo(guard.gameObject.transform.position + new Vector3(0, 20, 0), cameraController.minDistance);

        return guard;
    }

    /// <summary>
    /// Returns the footprint centre of the first building of that type, or Vector3.zero when there
    /// is none.
    /// </summary>
    public Vector3 GetBuildingLocation(BuildingType buildingType)
    {
        for (int i = 0; i < model.Buildings.Count; i++)
        {
            BuildingModel model = this.model.Buildings[i];
            if (model.Type == buildingType)
            {
                return GetObjectLocation(model);
            }
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Offsets the grid corner by half the footprint to get the centre before converting: position
    /// (10, 4) with size 3x3 becomes (11.5, 5.5).
    /// </summary>
    public Vector3 GetObjectLocation(TownObjectModel model)
    {
        GridPosition pos = new GridPosition(model.GridPosition);
        pos.x += model.GridSize.x * 0.5f;
        pos.y += model.GridSize.y * 0.5f;

        Vector3 groundPosition = Vector3.zero;
        GetGroundPosition(pos, ref groundPosition);

        return transform.TransformPoint(groundPosition);
    }
    
    protected bool Clicked { get; set; }

    /// <summary>
    /// Removes every handler Create added, so a destroyed view is not called back by the long-lived
    /// camera, model or manager.
    /// </summary>
    void OnDestroy()
    {
        cameraController.OnCameraUpdated -= CameraUpdated;
        
        if(model != null)
        {
            model.Changed -= OnModelChange;
        }
        if (GameManager.instance != null && GameManager.instance.IAPManager != null)
            GameManager.instance.IAPManager.purchaseChanged -= HandlePurchaseChange;
        if (GameManager.instance != null)
            GameManager.instance.OnOrientationChange -= OnOrientationChange;
		
        cattlePathFinder = null;
    }
    
    /// <summary>
    /// Press/hold tracking for LateUpdate: when the press began, whether it is still down, whether
    /// it currently counts as a hold, and whether scrolling or blocked input ruled out a hold for
    /// this press.
    /// </summary>
    float buttonDownTime;
    bool buttonDown;
    bool buttonHold;
    bool inhibitButtonHold;

    /// <summary>
    /// troopDeployRemainder carries fractional troops between frames; troopDeployCharacterType is
    /// the troop selected when the press began; multipleTroopsDeployed marks that a hold already
    /// deployed, so the release click does not deploy again.
    /// </summary>
    float troopDeployRemainder = 0f;
    CharacterType troopDeployCharacterType = CharacterType.None;
    bool multipleTroopsDeployed = false;
    
    /// <summary>
    /// Arrow offset and click indicator are refreshed before anything else each frame. A video
    /// wagon is spawned when none is on the road and the town has loaded, and a pending upgrade is
    /// shown once the loading screen is hidden.
    /// </summary>
    protected void Update()
    {   
        // Step 1: Arrow offset should be updated in this order.
        if (IsMovingGuard() || isPlacingGuard)
        {
            UpdateArrowOffset();
        }
        // Step 2: Clickindicators are updated right after the arrows.
        if(clickIndicator != null)
        {
            UpdateClickIndicator();
        }

        if (!videoWagonOnTheRoad && TownManager.instance.Loaded)
        {
            CheckVideoAd();
        }

        if (!Loading.instance.gameObject.activeSelf && GameManager.instance.playerModel.BuildingUpgradePendingId != 0)
        {
            CheckBuildingUpgradePending();
        }
    }

    /// <summary>
    /// Set by SpawnVideoWagon and cleared by VideoWagonDestroyed; keeps Update from spawning a
    /// second video wagon while one is out.
    /// </summary>
    bool videoWagonOnTheRoad = false;

    private bool isVisiting;

    /// <summary>
    /// Set in Create when the town was raided since the last login and the raid tutorial has not
    /// run; CheckBootyAndRaid consumes it.
    /// </summary>
    private bool tryStartTownRaidedTutorial = false;

    /// <summary>
    /// When the pending upgrade is a courthouse, counts the building types whose allowed amount
    /// rose from the previous courthouse level to the current one. It counts types, not amounts:
    /// Bank 2→3 and Barn 1→3 give 2. Visiting, no pending upgrade, or a pending non-courthouse
    /// upgrade give 0.
    /// </summary>
    private int CountPendingShopIcons()
    {
        int count = 0;
        // shop icon is hidden when the building is pending for the upgrade.
        if (isVisiting) return count; // not show

        if(GameManager.instance.playerModel.BuildingUpgradePendingId != 0)
        {
            BuildingModel building = model.GetBuilding(GameManager.instance.playerModel.BuildingUpgradePendingId);
            if(building.Type == BuildingType.Courthouse) // is new Building add?
            {
                int cHLvl = model.GetBuilding(BuildingType.Courthouse).Level;
                // The comparison is against the level directly below the current one.
                int oldCHLvl = cHLvl - 1;

                List<BuildingAmountData> oldDependencyData = GameManager.instance.gameEconomyData.BuildingDependencyData.GetLevelData(oldCHLvl).BuildingAmountData;
                List<BuildingAmountData> newDependencyData = GameManager.instance.gameEconomyData.BuildingDependencyData.GetLevelData(cHLvl).BuildingAmountData;
                for (int index = 0; index < oldDependencyData.Count; index++)
                {
                    BuildingAmountData oldBuilding = oldDependencyData[index];
                    for (int j = 0; j < newDependencyData.Count; j++)
                    {   // same type building
                        BuildingAmountData newBuilding = newDependencyData[j];
                        if (newBuilding.Type == oldBuilding.Type && oldBuilding.Type != BuildingType.Courthouse)  
                        {
                            int diff = newBuilding.Amount - oldBuilding.Amount;

                            if (diff > 0)
                            {
                                count++;
                            }
                        }
                    }
                }
            }
        }
        return count;
    }

    // Check if there is any building or level pending and display the notification.
    private void CheckBuildingUpgradePending()
    {
        GameManager gm = GameManager.instance;
        if (model == null || !model.ClientLoaded || placingNew) return;
        if (gm.HasOpenMenus(typeof(BuildingMenu))) return;

        if (TutorialLogic.instance.Running && gm.playerModel.GetTutorialStep() == -1) return;

        if (MapManager.instance != null && !MapManager.instance.mapActive && !isVisiting)
        {
            BuildingModel building = model.GetBuilding(gm.playerModel.BuildingUpgradePendingId);
            BuildingType type = building.Type;
            if (type == BuildingType.Courthouse && building.Level >= 2)
            {
                hud.courthouseUpgradeComplete.Open();
            }
            else if (type == BuildingType.Saloon && building.Level >= 2)
            {
                hud.saloonUpgradeComplete.Open();
            }

            int xpGain = 1;
            hud.PendingXp = true;
            StartCoroutine(SpawnXpAnimations(GetWorldPosition(building.CenterPosition), xpGain));
            
            if(type != BuildingType.None)
            {
                SetBuildingUpgradeViewedCommand command = new SetBuildingUpgradeViewedCommand(gm.playerModel);
                gm.modelManager.ExecuteCommand(command);
            }
        }
    }

    /// <summary>
    /// Each icon is placed by projecting the world point to the screen with the town camera and
    /// back into HUD space with the HUD camera, with its local z set to 0 so it lies in the HUD
    /// plane. Icons are released 0.1 s apart.
    /// </summary>
    private IEnumerator SpawnXpAnimations(Vector3 pos, int amount)
    {
        Camera hudCamera = hud.hudCamera;
        Camera townCamera = cameraController.GetComponent<Camera>();
            
        for(int index = 0; index < amount; index ++)
        {
            GameObject icon = Helpers.InstantiateToParent(XpPointAnimPrefab, hud.playerLevel.transform.parent.gameObject);
            CollectTweenAnim anim = icon.GetComponent<CollectTweenAnim>();
                
            icon.transform.position = hudCamera.ScreenToWorldPoint(townCamera.WorldToScreenPoint(pos));
            Vector3 iconPos = icon.transform.localPosition;
            iconPos.z = 0;
            icon.transform.localPosition = iconPos;

            anim.Target = hud.playerLevel.gameObject;
            anim.TweenTarget = hud.playerLevel.gameObject;
            anim.CompletedDelegate = XpPointAnimCompleted;
                
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// The first completed XP animation clears PendingXp.
    /// </summary>
    public void XpPointAnimCompleted(CollectTweenAnim anim)
    {
        hud.PendingXp = false;
    }

    /// <summary>
    /// Re-projects the click target every frame and scales the indicator with the camera zoom, so
    /// it stays pinned to the same ground spot while the camera moves.
    /// </summary>
    protected void UpdateClickIndicator()
    {
        Vector3 screenPosition = cameraController.GetScreenPosition(GetWorldPosition(clickTarget));

        clickIndicator.gameObject.transform.localPosition = screenPosition;
        float zoom = cameraController.GetWorldZoom();
        clickIndicator.gameObject.transform.localScale = new Vector3(zoom, zoom, 1);
    }

    /// <summary>
    /// Turns world input into three signals: Clicked, a press that starts buttonDownTime, and
    /// buttonHold. A hold is ruled out for the rest of the press once GUI input blocks movement or
    /// the camera scrolls or zooms. buttonHold is computed before this frame's press is read, so a
    /// press counts from the next frame.
    /// </summary>
    protected void LateUpdate()
    {

        Clicked = GameManager.instance.CheckWorldClick();

        if (Clicked)
        {
            buttonDown = false;
            inhibitButtonHold = false;
        }

        // Update whether touch possibly becomes "scrolling" or "zooming" gesture based on touches and/or mouse.
        if (!CanMove() || (buttonDown && !buttonHold && (cameraController.scrolled || cameraController.zoomed)))
        {
            inhibitButtonHold = true;
        }

        buttonHold = !Clicked && buttonDown && (Time.time - buttonDownTime > pressToHoldThresholdTime) && !inhibitButtonHold;

        if (GameManager.instance.CheckWorldPress())
        {
            buttonDownTime = Time.time;
            buttonDown = true;
        }

        if (TownManager.instance != null && TownManager.instance.IsEnabled && model != null)
        {
            GameManager gm = GameManager.instance;

            // During a raid the troop selected at press time is recorded. A click deploys one
            // troop or issues a Rally, a hold keeps deploying, and any other frame clears
            // multipleTroopsDeployed. The release click after a hold is ignored because the flag
            // is still set then. The return keeps raid input away from building selection.
            if (model.InRaid)
            {
                if (GameManager.instance.CheckWorldPress())
                {
                   troopDeployCharacterType = hud.raidUnitButtonsInstance.GetSelected();
                }

                if (Clicked && CanAct() && !multipleTroopsDeployed)
                {
                    Vector2 gridPosition = ScreenPositionToGridPosition(Input.mousePosition, false);
                    
                    GridPosition gridCenterPos = new GridPosition(gridPosition.x, gridPosition.y);
                   
                    // Snaps the tap to 1/8-cell steps: 12.37 * 8 = 98.96, truncated to 98, then /
                    // 8 = 12.25. The unsnapped position is still passed along for building hit
                    // tests.
                    gridCenterPos.x = ((int)((gridCenterPos.x)*8f))/8f;
                    gridCenterPos.y = ((int)((gridCenterPos.y)*8f))/8f;
                    
                    PlayerBattleAction(gridCenterPos, gridPosition);
                }
                else if(buttonHold)
                {
                    Vector2 gridPosition = ScreenPositionToGridPosition(Input.mousePosition, false);

                    GridPosition gridCenterPos = new GridPosition(gridPosition.x, gridPosition.y);

                    if (TutorialLogic.instance.Allow("troop-deployment"))
                    {
                        DeployMultipleTroops(gridCenterPos);
                    }
                } 
                else
                {
                    multipleTroopsDeployed = false;
                }

                return;
            }
            
            // In the player's own town, menus whose selection has gone are force-closed before
            // UpdateSelection handles this frame's input.
            if (gm.modelManager.VisitMode == BaseModel.VisitMode.None)
            {
                if (hud.GetBuildingMenuHUD() != null && hud.GetBuildingMenuHUD().gameObject.activeSelf 
                    && !hud.GetBuildingMenuHUD().fading && selectedBuilding == null)            
                {
                    hud.GetBuildingMenuHUD().ForceClose(); // this will close the menu, and hide the attack/sell buttons                                               
                    selectedBuildingMenu = null;                                     
                }

                if (hud.GetVegetationMenuHUD() != null && hud.GetVegetationMenuHUD().gameObject.activeSelf
                    && !hud.GetVegetationMenuHUD().fading && selectedVegetation == null)
                {
                    hud.GetVegetationMenuHUD().ForceClose(); 
                    selectedVegetationMenu = null;
                }


                UpdateSelection();
            }

            if (gm.modelManager.VisitMode == BaseModel.VisitMode.ScoutPVE || gm.modelManager.VisitMode == BaseModel.VisitMode.ScoutPVP)
            {
                if (hud.GetBuildingScoutMenuHUD().gameObject.activeSelf
                    && !hud.GetBuildingScoutMenuHUD().fading && selectedBuilding == null)
                {
                    hud.GetBuildingScoutMenuHUD().ForceClose(); // this will close the menu, and hide the attack/sell buttons                                               
                    selectedBuildingScoutMenu = null;
                }

                UpdateScoutSelection();
            }
            
            CheckCharacterClick();
        }
    }

    protected void UpdateBuildingMenuTransform(Vector3 center, MonoBehaviour menu)
    {
        menu.transform.localPosition = cameraController.GetScreenPosition(center);
    }

    /// <summary>
    /// Runs whenever the camera moves and keeps the open building, scout and vegetation menus and
    /// the placement buttons over their targets. If a menu still shows a different building than
    /// selectedBuilding, it is switched first.
    /// </summary>
    protected void CameraUpdated()
    {
        if (TownManager.instance != null && TownManager.instance.IsEnabled && model != null)
        {
            if (selectedBuildingMenu != null && selectedBuildingMenu.building != null && selectedBuildingMenu.building.buildingCollider != null)
            {
                if(selectedBuildingMenu.building != selectedBuilding)
                {
                    selectedBuildingMenu.SetBuilding(selectedBuilding);
                }

                Vector3 centerWorldPosition = selectedBuildingMenu.building.buildingCollider.bounds.center;
                UpdateBuildingMenuTransform(centerWorldPosition, selectedBuildingMenu);
            }

            if (selectedBuildingScoutMenu != null && selectedBuildingScoutMenu.building != null && selectedBuildingScoutMenu.building.buildingCollider != null)
            {
                if (selectedBuildingScoutMenu.building != selectedBuilding)
                {
                    selectedBuildingScoutMenu.SetBuilding(selectedBuilding);
                }

                Vector3 centerWorldPosition = selectedBuildingScoutMenu.building.buildingCollider.bounds.center;
                UpdateBuildingMenuTransform(centerWorldPosition, selectedBuildingScoutMenu);
            }
            
            if (selectedVegetationMenu != null && selectedVegetationMenu.vegetation != null && selectedVegetationMenu.vegetation.model != null)
            {
                if(selectedVegetationMenu.vegetation != selectedVegetation)
                {
                    selectedVegetationMenu.SetVegetation(selectedVegetation);
                }

                Vector3 centerWorldPosition = GetObjectLocation(selectedVegetationMenu.vegetation.model);
                selectedVegetationMenu.transform.localPosition = cameraController.GetScreenPosition(centerWorldPosition);

            }

            if (placeBuildingIndicator != null && placeBuildingButtons != null)
            {
                // The buttons are anchored 20 units above the placement footprint and scaled with
                // the camera zoom.
                Vector3 placeBuildingWorldPosition = placeBuildingIndicator.transform.position + new Vector3(0, 20, 0);
                Vector3 placeBuildingScreenPosition = cameraController.GetScreenPosition(placeBuildingWorldPosition);
                placeBuildingButtons.transform.localPosition = placeBuildingScreenPosition;
                float zoom = cameraController.GetWorldZoom();
                placeBuildingButtons.transform.localScale = new Vector3(zoom, zoom, 1);
            }
        }
    }

    /// <summary>
    /// On a completed click, a raycast that hits a collider tagged "Character" with a CharacterView
    /// plays that character's tap sound.
    /// </summary>
    public void CheckCharacterClick()
    {
        if (!Clicked)
        {
            return;
        }

        Camera mainCamera = Camera.main;
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit))
        {
            if (hit.collider.gameObject.tag.CompareTo("Character") == 0)
            {
                DrillLog.Log("Character click");

                CharacterView characterView = hit.collider.gameObject.GetComponent<CharacterView>();
                if (characterView != null)
                {
                    characterView.PlayTapSound();
                }
            }
        }
    }

    /// <summary>
    /// The most recent attack arrow; only one exists at a time.
    /// </summary>
    AttackArrow currentArrow;

    /// <summary>
    /// Spawns an arrow that flies from the spawn point to the target's ground position, marking it
    /// with a range indicator only for ground targets and always with a duration indicator. Any
    /// previous arrow is destroyed after its burnout listener is cleared, so its burnout cannot
    /// reset the new arrow.
    /// </summary>
    public void CreateAttackArrow(GridPosition gridCenterPos, Vector2 vectorPos, bool isBuildingTarget, float burnTime)
    {
		GameObject arrow = (GameObject) Instantiate(attackArrowPrefab, attackArrowSpawnPoint.transform.position, Quaternion.identity);
        arrow.transform.parent = this.gameObject.transform;

        AttackArrow arrowMeter = arrow.GetComponent<AttackArrow>();

        Vector3 position = Vector3.zero;
        GetGroundPosition(gridCenterPos, ref position);
        arrowMeter.SetTarget(attackArrowSpawnPoint.transform.localPosition, position, GetWorldPosition(gridCenterPos), vectorPos, gridCenterPos, burnTime, model.GetDeploymentDelay() > 0 ? true : false, model.RaidSiteType == RaidSiteType.GoldRush); 
        arrowMeter.Go();        

        if(!isBuildingTarget)
            arrowMeter.SpawnRangeIndicator();

        arrowMeter.SpawnDurationIndicator(); 
            
        if (currentArrow != null)
        {
            currentArrow.BurnoutListener = null;
            Destroy(currentArrow.gameObject);//remove previous arrow and its stuff
        }

        currentArrow = arrowMeter;
        currentArrow.BurnoutListener =  ArrowBurnout;
    }

    /// <summary>
    /// Only the current arrow's burnout clears it and removes the target marker; burnouts from
    /// replaced arrows are ignored.
    /// </summary>
    protected void ArrowBurnout(AttackArrow arrow)
    {
        if(arrow == currentArrow)
        {
            currentArrow = null;
            // auto remove the indicator when the guard is away.
            if(attackTargetIndicator != null)
            {
                Destroy(attackTargetIndicator);
            }
        }
    }

    protected void CreateAttackTargetIndicator(GridPosition attackTarget)
    {
        if (attackTargetIndicator != null)
        {
            Destroy(attackTargetIndicator); // remove the previous one
        }

        attackTargetIndicator = Helpers.InstantiateToParent(attackTargetPrefab, gameObject);
        Vector3 position = new Vector3();
        GetGroundPosition(attackTarget, ref position);
        attackTargetIndicator.transform.localPosition = position;
    }

    /// <summary>
    /// Deploys continuously while held, provided the selected troop is still the one chosen at
    /// press time. Fractions carry over: at 20/s with 0.033 s frames, the first frame gives 0.66
    /// (none deployed) and the next gives 1.32, deploying one and keeping 0.32.
    /// </summary>
    public void DeployMultipleTroops(GridPosition gridCenterPos)
    {
        CharacterType selectedTroop = hud.raidUnitButtonsInstance.GetSelected();
        
        if (selectedTroop != CharacterType.None && selectedTroop == troopDeployCharacterType)
        {
            clickTarget = gridCenterPos;

            if (clickIndicator != null)
            {
                Destroy(clickIndicator.gameObject);
            }
            clickIndicator = hud.CreateClickIndicator();

            float deployedTroops = Time.deltaTime * deployTroopsPerSecond + troopDeployRemainder;
            int whole = Mathf.FloorToInt(deployedTroops);
            
            troopDeployRemainder = (deployedTroops - whole);
            
            for (int i = 0; i < whole; i++)
            {
                DeployTroops(gridCenterPos, selectedTroop);
            }
            multipleTroopsDeployed = true;
            
            GameManager.instance.NotifyClick(null, "deploy");
        }
    }

	/// <summary>
	/// With no troop selected, a tap uses Rally if its button is selected. The target must be an
	/// unblocked cell inside the grid, a Rally must be left, and the command must succeed. On
	/// success an arrow marks an attackable, living building under the unsnapped tap position or
	/// else the ground cell, lasting until the ability ends: activation 100 + duration 10 - time
	/// 104 = 6 s. With a troop selected, the tap deploys it at the snapped cell if the tutorial
	/// allows.
	/// </summary>
	public void PlayerBattleAction(GridPosition gridCenterPos, Vector2 vectorPos)
    {
        GameManager gm = GameManager.instance;
        CharacterType type = hud.raidUnitButtonsInstance.GetSelected();
        if (type == CharacterType.None)
        {
            RaidActionButton button = hud.raidUnitButtonsInstance.GetActionForAbility(BattleAbilityType.Rally);
 
            if (button != null && button.IsSelected)
            {
                // Rally cannot be targeted to blocked types or outside of grid bounds
                if (model.IsBlocked(gridCenterPos) ||
                    gridCenterPos.x < 0f || gridCenterPos.x >= model.GridWidth ||
                    gridCenterPos.y < 0f || gridCenterPos.y >= model.GridHeight ) 
                {
                    hud.SetNotification("LOC_UNABLE_TO_MOVE_TROOP", 4f);
                }
                else if (gm.modelManager.RaidLogic.GetBattleAbilityAmountLeft(BattleAbilityType.Rally) > 0)
                {
                    UseBattleActionCommand command = new UseBattleActionCommand();
                    command.GridPosition = gridCenterPos;
                    command.AbilityType = BattleAbilityType.Rally;
                    command.AbilityLevel = gm.playerModel.GetBattleAbility(BattleAbilityType.Rally).LevelData.Level;

                    DrillModelCommandRespond result = GameManager.instance.modelManager.ExecuteCommand(command) as DrillModelCommandRespond;
                    DrillModelResult commandResult = result.GetModelResult();

                    if (commandResult != DrillModelResult.OK)
                    {
                        hud.SetNotification("LOC_UNABLE_TO_MOVE_TROOP", 4f);
                        return;
                    }

                    ActiveBattleAbility ability = model.GetActiveBattleAbility(BattleAbilityType.Rally);

                    if (ability != null)
                    {
                        BuildingView building = GetBuilding(vectorPos);
                        if (building != null && building.model.CanBeAttacked && building.model.HitPoints > 0)
                        {
                            GridPosition pos = building.GetArrowPosition();
                            CreateAttackTargetIndicator(pos);
                            CreateAttackArrow(pos, vectorPos, true, ability.ActivationTime + ability.Duration - model.Manager.Time);
                        }
                        else
                        {
                            CreateAttackTargetIndicator(gridCenterPos);
                            CreateAttackArrow(gridCenterPos, vectorPos, false, ability.ActivationTime + ability.Duration - model.Manager.Time);
                        }
                    }
                } 
                else
                {
                    hud.SetNotification("LOC_NO_MOVE_COMMANDS", 4f);
                }
            }

            // Refreshes the remaining ability counts after every Rally attempt, whether it
            // succeeded or not.
            hud.raidUnitButtonsInstance.UpdateActionAmounts();
        }
        else if(TutorialLogic.instance.Allow("troop-deployment"))
        {
            clickTarget = gridCenterPos;

            if (clickIndicator != null)
                Destroy(clickIndicator.gameObject);
            clickIndicator = hud.CreateClickIndicator();

            DeployTroops(gridCenterPos, type);
            GameManager.instance.NotifyClick(null, "deploy");
        }
    }

    /// <summary>
    /// Scheduled two seconds after Create in the player's own town. It shows a waiting raid result
    /// once, handles platform login, ad setup and a retried mission's battle log, spawns reward
    /// wagons, and tries the tutorials and event popups that apply.
    /// </summary>
    protected void CheckBootyAndRaid()
    {
        GameManager gm = GameManager.instance;
        DrillModelManager mm = gm.modelManager;

        if (mm.VisitMode == BaseModel.VisitMode.None)
        {
            if (model.Player.RaidResultData != null && !GameManager.instance.AlreadyRewarding && !GameManager.instance.PlayerRewarded)
            {
                GameManager.instance.AlreadyRewarding = true;
                ShowPendingVictoryScreen();
            }

            if (model.Player.Map.AttackTarget != null)
            {
                Debug.LogError("Map AttackTarget defined without RaidResultData!");
            }
            
            gm.CheckPurchaseStatus();
            if (!gm.ForceOffline)
            {
                if (gm.HasDeclinedGameCenter == false)
                {
                    PromptGameCenterConnect();
                }
                GameManager.instance.videoAdManager.Init();
            }
            

            //NOTE: GROUP: Meaning that, the player by some reason retried a mission.
            if (gm.playerModel.Map.RevengeTile != null && gm.playerModel.Map.RevengeTile.GetX() == -1 && gm.playerModel.Map.RevengeTile.GetY() == -1 && !gm.playerModel.IsRevenging)
            {
                // The mission id is parsed as the battle-log index; if parsing fails the index
                // stays 0. The tile is cleared so the popup is requested once.
                int index = 0;
                int.TryParse(gm.playerModel.Map.RevengeTile.MissionId, out index);
                StartCoroutine(WaitMapShowBattlePopUp(index));

                gm.playerModel.Map.RevengeTile = null;
            }
                        
            SpawnWagons();

            if (tryStartTownRaidedTutorial)
            {
                gm.TryStartTownRaidedTutorial();
            }

            gm.TryStartPremiumTutorial();
            gm.TryStartTrainStationUpgrade();
            gm.TryStartTrainStationIntro();
            gm.TryShowEventEndingMessage();
            if(gm.playerModel.MigratedGuards != null && gm.playerModel.MigratedGuards.Count > 0)
            {
                TutorialLogic.instance.Run("GuardMigration");
            }

        }

    }

    /// <summary>
    /// Polls every frame until the map manager exists and either has a HUD or is active, then opens
    /// the battle-log popup for that raid result and the log slider.
    /// </summary>
    protected IEnumerator WaitMapShowBattlePopUp(int battleLogIndex)
    {
        while (MapManager.instance == null || (MapManager.instance.hud == null && !MapManager.instance.mapActive))
        {
            yield return null;
        }
        
        MapManager.instance.hud.battleLogPopup.Open(GameManager.instance.playerModel.RaidResults[battleLogIndex], Vector3.zero);
        MapManager.instance.hud.battleLogSlider.Open();
    }

    /// <summary>
    /// Runs every frame while no video wagon is out, spawning one when an ad is available or a
    /// video-ad reward is still pending.
    /// </summary>
    protected void CheckVideoAd()
    {
        GameManager gm = GameManager.instance;
        if (!isVisiting && !TutorialLogic.instance.Running)
        {
            if (gm.videoAdManager.IsAdAvailable() || gm.playerModel.PendingVideoAdReward)
            {
                SpawnVideoWagon();
            }
        }
    }

    /// <summary>
    /// Both buttons of the notice report the same "IAPRead" click.
    /// </summary>
    public void PromptIAPNotification()
    {
        GameManager gm = GameManager.instance;

        TownHUD hud = TownManager.instance.townView.hud;
        hud.serverMessage.SetContent(LocalizationManager.GetText("LOC_IAP_NOTIFICATION_TITLE"), 
                                                        LocalizationManager.GetText("LOC_IAP_NOTIFICATION_MESSAGE"),
                                                        LocalizationManager.GetText("LOC_IAP_NOTIFICATION_BUTTON"),
                                                        string.Empty);
        
        hud.serverMessage.SetListeners((GUIEventTarget t, string e) => {
                                             gm.NotifyClick(null, "IAPRead");
                                        },
                                       (GUIEventTarget t, string e) => {
                                             gm.NotifyClick(null, "IAPRead");
                                       });
        hud.serverMessage.Open();
    }

    /// <summary>
    /// Uses the map manager's HUD; the reward is granted when the player presses OK.
    /// </summary>
    public void ShowPendingVictoryScreen()
    {
        TownHUD hud = MapManager.instance.hud;
        hud.raidResult.Open(hud, true);

        hud.raidResult.SetOkListener((GUIEventTarget t, string e) => {
                                        GameManager.instance.RewardPlayer(false);
                                    });
    }

    /// <summary>
    /// Sends one wagon per currency with a positive map reward, each along its currency's two legs.
    /// </summary>
    public void SpawnWagons()
    {
        if (GameManager.instance.playerModel.Map.GetRewardAmount(CurrencyType.Coins) > 0)
        {
            GameObject goldWagon = Helpers.InstantiateToParent(wagonPrefab, gameObject);
            CurrencyWagonView goldWagonLogic = goldWagon.GetComponent<CurrencyWagonView>();
            goldWagonLogic.SetType(CurrencyType.Coins);
            goldWagonLogic.SetTarget(wagonSpawnPointGold.transform.localPosition, wagonWaitPointGold.transform.localPosition, wagonWaitPointGold.transform.position);
            goldWagonLogic.SetTarget(wagonWaitPointGold.transform.localPosition, wagonEndPointGold.transform.localPosition, wagonEndPointGold.transform.position);
            goldWagonLogic.Go();
        }

        if (GameManager.instance.playerModel.Map.GetRewardAmount(CurrencyType.Goods) > 0)
        {
            GameObject goodsWagon = Helpers.InstantiateToParent(wagonPrefab, gameObject);
            CurrencyWagonView goodsWagonLogic = goodsWagon.GetComponent<CurrencyWagonView>();
            goodsWagonLogic.SetType(CurrencyType.Goods);
            goodsWagonLogic.SetTarget(wagonSpawnPointGoods.transform.localPosition, wagonWaitPointGoods.transform.localPosition, wagonWaitPointGoods.transform.position);
            goodsWagonLogic.SetTarget(wagonWaitPointGoods.transform.localPosition, wagonEndPointGoods.transform.localPosition, wagonEndPointGoods.transform.position);
            goodsWagonLogic.Go();
        }
    }

    public void SpawnVideoWagon()
    {
        GameObject videoWagon = Helpers.InstantiateToParent(videoWagonPrefab, gameObject);
        VideoWagonView videoWagonLogic = videoWagon.GetComponent<VideoWagonView>();
        videoWagonLogic.SetTarget(wagonSpawnPointVideo.transform.localPosition, wagonWaitPointVideo.transform.localPosition, wagonWaitPointVideo.transform.position);
        videoWagonLogic.SetTarget(wagonWaitPointVideo.transform.localPosition, wagonEndPointVideo.transform.localPosition, wagonEndPointVideo.transform.position);
        videoWagonLogic.Go();

        videoWagonOnTheRoad = true;
    }

    public void VideoWagonDestroyed()
    {
        videoWagonOnTheRoad = false;
    }

    /// <summary>
    /// Runs the gold route with no currency type and returns the wagon so the tutorial can follow
    /// it.
    /// </summary>
    public CurrencyWagonView SpawnTutorialWagon()
    {
        GameObject goldWagon = Helpers.InstantiateToParent(wagonPrefab, gameObject);

        CurrencyWagonView goldWagonLogic = goldWagon.GetComponent<CurrencyWagonView>();
        goldWagonLogic.SetType(CurrencyType.None);
        goldWagonLogic.SetTarget(wagonSpawnPointGold.transform.localPosition, wagonWaitPointGold.transform.localPosition, wagonWaitPointGold.transform.position);
        goldWagonLogic.SetTarget(wagonWaitPointGold.transform.localPosition, wagonEndPointGold.transform.localPosition, wagonEndPointGold.transform.position);
        goldWagonLogic.Go();

        return goldWagonLogic;
    }

    /// <summary>
    /// When auto-login is on, no user id is stored, no login is in progress and the HUD exists, the
    /// player is asked to log in: accepting authenticates and passes the reply to handleResponse,
    /// declining logs out. With a stored id but no authentication, the id is reported as logged in
    /// without asking.
    /// </summary>
    public void PromptGameCenterConnect()
    {
        string userId = NextActivity.Instance.getUserID();
        if (NextActivity.Instance.isAutoLoginEnabled()
            && string.IsNullOrEmpty(userId)
            && hud != null && GameManager.instance.gameCenterManager.GooglePlayLoggingInProcess == false)
        {
            hud.confirmation.SetContent(LocalizationManager.GetText("LOC_LOGIN"), LocalizationManager.GetText("LOC_LOGIN_GOOGLE_PLAY_MESSAGE"), string.Empty, string.Empty);

            hud.confirmation.SetListeners((GUIEventTarget t, string e) => {
                GameManager.instance.gameCenterManager.Authenticate(
                    new SignalREventHandler((string msg) => {
                        handleResponse(msg);
                        GameManager.instance.videoAdManager.Init();
                    }),
                    
                    new System.Action(delegate()
                    {
                        // Already logged in.     
                    }), true);
            }, (GUIEventTarget t, string e) => {
                GameManager.instance.gameCenterManager.LogOut();
            });

            hud.confirmation.Open();
        }
        else if (string.IsNullOrEmpty(userId) == false && GameManager.instance.gameCenterManager.Authenticated == false)
        {
            GameManager.instance.gameCenterManager.LoggedIn(userId);
        }
    }

    /// <summary>
    /// Any reply other than "NOLOGIN" or "LOGIN" is taken as an existing account id. The player may
    /// switch to it: accepting stores it as "UserId", reports the restore to analytics and reloads
    /// once queued commands finish. Declining marks the offer as declined and restores a name
    /// dialog hidden for the question.
    /// </summary>
    public void handleResponse(string msg)
    {
        if (msg != "NOLOGIN" && msg != "LOGIN")
        {
            TownHUD hud = (GameObject.FindGameObjectWithTag("HUD").GetComponent(typeof(TownHUD)) as TownHUD);
            if (hud != null)
            {
                bool askingName = false;
                if (hud.inputDialog != null && hud.inputDialog.gameObject.activeSelf)
                {
                    askingName = true;
                    hud.inputDialog.gameObject.SetActive(false);
                }
		
				string platform = (Application.platform == RuntimePlatform.Android) ? LocalizationManager.GetText("LOC_SOCIAL_PLATFORM_GOOGLE") : LocalizationManager.GetText("LOC_SOCIAL_PLATFORM_APPLE");
				
                hud.confirmation.SetContent(LocalizationManager.GetText("LOC_GC_TITLE"), LocalizationManager.GetText("LOC_GC_MESSAGE", platform), string.Empty, string.Empty);

                hud.confirmation.SetListeners((GUIEventTarget t, string e) => {
                    DrillPlayerPrefs.SetString("UserId", msg);
                    DrillPlayerPrefs.Save();

                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    properties.Add("phase", "load_old_town");
                    properties.Add("restored_player_id", msg);
                    GameManager.instance.SendProgressToAnalytics(properties, true);

                    StartCoroutine(GameManager.instance.WaitCommandQueueAndReload());
                }, (GUIEventTarget t, string e) => {
                    //decline and login set up as new player
                    GameManager.instance.HasDeclinedGameCenter = true;
                    if(askingName) {
                        hud.inputDialog.gameObject.SetActive(true);
                    }
                });

                hud.confirmation.Open();
            }
        }
    }

    public void HandlePurchaseChange(IAPPurchase purchase, object args)
    {
        GameManager.instance.CheckPurchaseStatus();
    }

    /// <summary>
    /// Checks the selected building first so its view position, which moves during a drag, wins
    /// over overlapping footprints. Otherwise the first building whose footprint contains the point
    /// decides, and an unselectable one yields null instead of letting the search continue.
    /// </summary>
    protected BuildingView GetBuilding(Vector2 gridPosition)
    {
        if (selectedBuilding != null)
        {
            GridPosition pos = selectedBuilding.gridPosition;
            GridSize size = selectedBuilding.model.Data.GridSize;
            if (IsInside(ref gridPosition, ref pos, ref size))
            {
                return selectedBuilding;
            }
        }

        for (int i = 0; i < buildings.Count; i++)
        {
            BuildingView building = buildings[i];

            GridPosition pos = building.gridPosition;
            GridSize size = building.model.Data.GridSize;
            if (IsInside(ref gridPosition, ref pos, ref size))
            {
                if (building.model.CanBeSelected == false)
                    return null;
                else
                    return building;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first vegetation whose footprint contains the point, skipping removed ones.
    /// </summary>
    protected VegetationView GetVegetation(Vector2 gridPosition)
    {
        for (int i = 0; i < vegetations.Count; i++)
        {
            VegetationView vegetation = vegetations[i];

            GridPosition pos = vegetation.model.GridPosition;
            GridSize size = vegetation.model.GridSize;
            if (IsInside(ref gridPosition, ref pos, ref size) && !vegetation.model.Removed)
            {
                return vegetation;
            }
        }

        return null;
    }

    /// <summary>
    /// Raycasts the screen point onto the ground collider, converts the hit to grid coordinates and
    /// optionally floors to a cell index. A hit at local x = -37 with gridScale 10 and gridWidth 40
    /// gives -3.7 + 20 = 16.3, floored to 16.
    /// </summary>
    protected Vector2 ScreenPositionToGridPosition(Vector2 screenPosition, bool floor)
    {
        Vector3 groundPosition = new Vector3();
        GetGroundPosition(screenPosition, ref groundPosition);

        Vector2 gridPosition = new Vector2();
        GetGridPosition(ref groundPosition, ref gridPosition);

        if (floor)
        {
            gridPosition.x = Mathf.Floor(gridPosition.x);
            gridPosition.y = Mathf.Floor(gridPosition.y);
        }

        return gridPosition;
    }
    
    /// <summary>
    /// Building colliders sit on a child object, so the BuildingView is read from the hit
    /// collider's parent.
    /// </summary>
    public BuildingView GetClickedBuilding()
    {
        Camera mainCamera = Camera.main;
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit))
        {
            if (hit.collider.gameObject.tag.CompareTo("Building") == 0 &&
            hit.collider.gameObject.transform.parent.gameObject != null)
            {
                return hit.collider.gameObject.transform.parent.gameObject.GetComponent(typeof(BuildingView)) as BuildingView;
            }
        }

        return null;
    }

    /// <summary>
    /// Scout taps try a physics hit first and fall back to the building footprint under the tapped
    /// cell; a tap on nothing deselects.
    /// </summary>
    protected void UpdateScoutSelection()
    {
        if (Clicked && !cameraController.scrolled)
        {
            BuildingView building = GetClickedBuilding();

            if(building == null)
            {
                Vector2 gridPosition = ScreenPositionToGridPosition(Input.mousePosition, true);
                building = GetBuilding(gridPosition);
            }

            SelectScoutBuilding(building);
        }
    }

    /// <summary>
    /// On mouse down, a drag starts when the press lands on the selected movable building (after
    /// the tutorial or during placement) or on any building being repositioned; camera scrolling is
    /// disabled for the drag. The condition groups as (same selected movable building and
    /// tutorial/placement) || (repositioning building).
    /// </summary>
    protected void UpdateSelection()
    {
        if (Input.GetMouseButtonDown(0) && CanMove())
        {
            moved = false;

            Vector2 gridPosition = ScreenPositionToGridPosition(Input.mousePosition, true);

            BuildingView building = GetBuilding(gridPosition);
            // RepositionInProgress moving back to original location was implemented with "hack"
            // Because, it should be selectable on the grid, no new and bought buildings are allowed to move in this state.
            if (building != null && building == selectedBuilding && building.model.CanBeMoved 
                && (model.Player.GetTutorialStep() < 0 || placingNew)
                || (building != null && building.model != null && building.model.RepositionInProgress))
            {
                moving = true;
                moveGridPos = gridPosition;
                cameraController.scrollEnabled = false;
            }
        }

        // While dragging, each cell change applies only the cell delta to the building's view
        // position, clamped to the town area bounds. The model position is left alone until the
        // drag is released.
        if (moving)
        {
            Vector2 gridPosition = ScreenPositionToGridPosition(Input.mousePosition, true);

            if (gridPosition.x != moveGridPos.x ||
            gridPosition.y != moveGridPos.y)
            {
                if (selectedBuildingMenu != null)
                {
                    selectedBuildingMenu.HideIfOpen();
                }

                if (selectedBuilding.model != null && 
                    selectedBuilding.model.Type == BuildingType.Road &&
                    !editMode)
                {
                    SetEditMode(true);
                }

                GridPosition pos = selectedBuilding.gridPosition;
                Vector2 newPos = new Vector2(pos.x, pos.y);
                
                newPos += (gridPosition - moveGridPos);
                if(newPos.x < model.townAreaBounds.MinX)
                {
                    newPos.x = model.townAreaBounds.MinX;
                }
                if(newPos.x > model.townAreaBounds.MaxX)
                {
                    newPos.x = model.townAreaBounds.MaxX;
                }
                
                if(newPos.y < model.townAreaBounds.MinY)
                {
                    newPos.y = model.townAreaBounds.MinY;
                }                     
                if(newPos.y > model.townAreaBounds.MaxY)
                {
                    newPos.y = model.townAreaBounds.MaxY;
                }

                selectedBuilding.gridPosition = new GridPosition(newPos.x, newPos.y);

                MoveInGrid(selectedBuilding.transform, selectedBuilding.gridPosition);
                UpdatePlaceBuilding();

                moved = true;
                moveGridPos = gridPosition;
            }

            // pan camara if selected building at screen edge
            Vector2 mousePosOffScreen = new Vector2( (Input.mousePosition.x / Screen.width) - 0.5f, (Input.mousePosition.y / Screen.height) - 0.5f); 
                
            if(mousePosOffScreen.sqrMagnitude > 0.16f)
            {
                float buildingMovementSpeed = BuildingMovementPerSecond;
                  
                Vector3 mousePosOffScreen3 = (mousePosOffScreen.normalized * buildingMovementSpeed * Time.deltaTime);
                mousePosOffScreen3.z = 0;
                
                cameraController.target.x  += mousePosOffScreen3.x;    
                cameraController.target.z  += mousePosOffScreen3.y;    
                   
            }                
        }

        // Releasing ends the drag. A moved, already-bought building is committed without revert,
        // and a refused spot leaves it where it was dropped and marks it misplaced. A building
        // being placed that cannot go here only gets a notice and waits for the place button.
        if (Clicked)
        {
            if (moving)
            {
                moving = false;
                cameraController.scrollEnabled = true;

                if (moved && !placingNew)
                {
                    isBuildingMisplaced = !MoveBuilding(selectedBuilding, false);
                    if (selectedBuildingMenu != null && !isBuildingMisplaced)
                    {
                        selectedBuildingMenu.ShowIfOpen();
                    }

                    if (!isBuildingMisplaced)
                    {
                        Destroy(placeBuildingIndicator);
                    }
                }
                else if (moved && placingNew && !CanPlace(selectedBuilding))
                {
                    hud.SetNotification("LOC_UNABLE_TO_PLACE_BUILDING", 4f);
                }
            }

            // A click that is not a scroll cancels guard placement or guard moving, except for the
            // click that started it. Selection is re-enabled half a second later if it was off, so
            // this click does not also select.
            if ((isPlacingGuard || IsMovingGuard()) && !cameraController.scrolled && !TutorialLogic.instance.Running)
            {
                // works well on mobile, tapping on the screen causes a scroll, so its possible to select an empty spot and not move.
                if (startedGuardAction)
                {
                    startedGuardAction = false; 
                }
                else
                {
                    isPlacingGuard = false;
                    SetGuardMoveSource(null);
                    CreateVisualizations();

                    hud.SetNotification("LOC_GUARD_PLACEMENT_CANCELED", 4f);

                    if (!selectEnabled)
                    {
                        StartCoroutine(DelayedSelectEnabled(true, 0.5f));
                    }
                }
            }
            else
            {
                // Raycast handlers run first and consume the click when they return true. Tapping
                // an auto-collect building skips selection when Collect returns true, and tapping
                // the selected item again with its menu open deselects it. Recovering buildings
                // cannot be selected.
                if (CanSelect() && !CheckCollisions(Input.mousePosition))
                {
                    
                    Vector2 gridPosition = ScreenPositionToGridPosition(Input.mousePosition, true);

                    BuildingView building = GetBuilding(gridPosition);
                    VegetationView vegetation = GetVegetation(gridPosition);
                    bool clickUnhandled = false;
                    
                    if(building != null && !building.model.Recovering && building.autoCollect)
                    {
                        clickUnhandled = building.Collect();
                    }
                    
                    if(!clickUnhandled)
                    {
                        if(building == selectedBuilding && selectedBuildingMenu != null)
                        {
                            building = null;
                        }
                        if(vegetation == selectedVegetation && selectedVegetationMenu != null)
                        {
                            vegetation = null;
                        }
                        if(building != null && !building.model.Recovering)
                        {
                            SelectVegetation(null);
                            SelectBuilding(building);

                        }
                        else if(vegetation != null && vegetation.model.IsSelectable)
                        {
                            SelectBuilding(null);
                            SelectVegetation(vegetation);
                        }
                        else
                        {
                            SelectVegetation(null);
                            SelectBuilding(null);
                        }
                    }
                }
            }
        }

        // Road highlights are rebuilt on every call, so they follow the current selection.
        UpdateRoadHighlighting();
    }

    /// <summary>
    /// Asks the player to build a storage building when none of that type exists, otherwise reports
    /// the storage as full; other currency types show nothing.
    /// </summary>
    public void DisplayStorageFullNotification(CurrencyType type)
    {
        string notification = string.Empty;
        
        if (type == CurrencyType.Goods)
        {
            notification = (model.GetBuildingAmount(BuildingType.Barn) == 0) ? "LOC_BUILD_BARN" : "LOC_BARNS_FULL";
        }
        else if (type == CurrencyType.Coins)
        {
            notification = (model.GetBuildingAmount(BuildingType.Bank) == 0) ? "LOC_BUILD_BANK" : "LOC_BANKS_FULL";
        }
        else if (type == CurrencyType.Steel)
        {
            notification = (model.GetBuildingAmount(BuildingType.SteelStorage) == 0) ? "LOC_BUILD_STEEL_STORAGE" : "LOC_STEEL_STORAGES_FULL";
        }
        
        if(!string.IsNullOrEmpty(notification))
        {
            hud.SetNotification(notification, 4f);
        }
    }

    private void DisplayTownAreaLockedNotification(int index)
    {
        int chLevel = GetCHLevelForTownAreaIndex(index);
       
        //Need to upgrade CH to chLevel
        string message1 = LocalizationManager.GetText("LOC_UPGRADE_COURTHOUSE", chLevel);
       
        hud.SetNotificationText(message1, 4f, true);

        townAreas[index].ShowHighlight();
    }

    /// <summary>
    /// Finds the lowest courthouse level whose unlocked area count exceeds the zero-based index.
    /// Area index 2 needs the first level with TownAreasUnlocked of 3 or more; -1 means no level
    /// unlocks it.
    /// </summary>
    private int GetCHLevelForTownAreaIndex(int index) {
        int chLevel = -1;
        BuildingData chBuildingData = GameManager.instance.gameEconomyData.GetBuildingData(BuildingType.Courthouse);
        for(int i = 1; i <= chBuildingData.MaxLevel; i++)
        {
            if(chBuildingData.GetLevelData(i).TownAreasUnlocked > index)
            {
                chLevel = i;
                break;
            }
        }
        return chLevel;
    }

    /// <summary>
    /// Area positions in the economy data are relative to the grid centre. With GridWidth 40,
    /// Position.x -5 and Size.x 8, columns 15 through 22 belong to the area. It returns the area's
    /// own Index field, or -1 when no area contains the cell.
    /// </summary>
    private int FindTownAreaIndex(int x, int y)
    {

        List<TownAreaData> areaData = GameManager.instance.gameEconomyData.TownAreaData;
        
        for (int i = 0; i < areaData.Count; i++)
        {
            TownAreaData areaDataItem = areaData[i];
            int startX = (int)areaDataItem.Position.x + model.GridWidth / 2;
            int startY = (int)areaDataItem.Position.y + model.GridHeight / 2;
            int endX = startX + areaDataItem.Size.x;
            int endY = startY + areaDataItem.Size.y;
            
            if (x >= startX && y >= startY && x < endX && y < endY)
            {
                return areaDataItem.Index;
            }
        }
        
        return -1;
    }

    protected bool CanMove()
    {
        if (GameManager.instance == null)
            return false;

        return !GameManager.instance.guiAction;
    }

    /// <summary>
    /// Tap selection is refused while selection is off, a building is being placed, a drag moved
    /// something, the camera scrolled, GUI input is active, a guard building is set on the model,
    /// or another town is shown.
    /// </summary>
    protected bool CanSelect()
    {
        // Cases not handled by this method is managed on method updateselection.
        return selectEnabled && !placingNew && !moved && !cameraController.scrolled && !GameManager.instance.guiAction
                && model.GuardBuilding == null && model.Manager.VisitMode == BaseModel.VisitMode.None;
    }

    protected bool CanAct()
    {
        GameManager gm = GameManager.instance;
        return !gm.guiAction && !cameraController.scrolled;
    }

    /// <summary>
    /// Half-open footprint test: a building at (10, 4) of size 2x2 contains x from 10 up to but not
    /// including 12.
    /// </summary>
    protected bool IsInside(ref Vector2 gridPosition, ref GridPosition pos, ref GridSize size)
    {
        return gridPosition.x >= pos.x && gridPosition.x < (pos.x + size.x) && gridPosition.y >= pos.y && gridPosition.y < (pos.y + size.y);
    }
    
    /// <summary>
    /// Checks a single cell with CanPlace and reserves the cards for the troop type. Each reserved
    /// card flies from its HUD button to the target with a staggered start of index / 6 s, so the
    /// fourth card starts after 0.5 s. The deploy command is sent from OnDeployAnimComplete.
    /// </summary>
    public void DeployTroops(GridPosition gridPosition, CharacterType troopType) 
    {
        // trying to deploy on an obstacle?
        if ( !CanPlace(gridPosition, new GridSize(1, 1)))
        {
            hud.SetNotification("LOC_NOT_ENOUGH_SPACE_TO_DEPLOY", 4f); // can't deploy in outside the deployment area. 
            return;
        }
        
        List<TroopCard> cards = GameManager.instance.playerModel.Troops.ReserveTroopsByCharacterType(troopType);
        if (cards.Count == 0)
        {
            hud.SetNotification("LOC_UNABLE_TO_DEPLOY", 4f);
            return;
        }
      
        Vector3 troopPosition = hud.GetScreenPosition(hud.raidUnitButtonsInstance.GetSelectedPosition());

        for (int index = 0; index < cards.Count; index++)
        {
            TroopCard card = cards[index];
            card.FormationPosition = index;

            hud.raidUnitButtonsInstance.UpdateUnitAmounts();

            DeployAnim deployAnim = hud.CreateDeployAnim();
            deployAnim.StartAnimation(troopPosition, cameraController.GetScreenPosition(GetWorldPosition(gridPosition)), card, index / 6f, gridPosition, OnDeployAnimComplete);
        }
    }

    /// <summary>
    /// Animations can finish after the raid ends, so they are dropped when InRaid is off. Otherwise
    /// the card goes to its formation slot, the deploy countdown starts on the first deployment
    /// outside tutorials, and a failed command shows a notice.
    /// </summary>
    public void OnDeployAnimComplete(bool isComplete, TroopCard card, GridPosition gridPosition)
    {

        // as we just complete the animation after the town is left, while we are making the mission
        if (!model.InRaid)
        {
            return;
        }

        GridPosition pos = GetTroopFormation(gridPosition, card.FormationPosition);

        DeployTroopsCommand command = new DeployTroopsCommand(model);
        command.CardId = card.CardId;
        command.GridPosition = pos;
        command.Attacker = hud.attacking;

        if (!model.DeploymentStarted && model.Player.GetTutorialStep() < 0)
        {
            hud.deployCountdownTimer.StartTimer(model);
        }

        DrillModelCommandRespond result = GameManager.instance.modelManager.ExecuteCommand(command) as DrillModelCommandRespond;
        DrillModelResult commandResult = result.GetModelResult();
        
        if(commandResult != DrillModelResult.OK)
        {
            // did we try to deploy totally outside of an allowed deployment area?
                hud.SetNotification("LOC_UNABLE_TO_DEPLOY", 4f);
            
        }  
    }

    public int GetWaitingForDeployAmount(CharacterType type)
    {
        int amount = 0;
        if (waitingForDeploy != null)
        {
            for (int index = 0; index < waitingForDeploy.Count; index++)
            {
                CharacterType t = waitingForDeploy[index];
                if (t == type)
                {
                    amount++;
                }
            }
        }

        return amount;
    }
  
    /// <summary>
    /// Centres the position in its cell and offsets by slot, staying inside the cell with ±0.49.
    /// (7.8, 3.2) becomes (7.5, 3.5), and slot 1 gives (7.99, 3.99); slots outside 0–5 use the
    /// centre.
    /// </summary>
    public GridPosition GetTroopFormation(GridPosition pos, int position)
    {  
        GridPosition orgPos = new GridPosition( Mathf.Floor(pos.x) + 0.5f, Mathf.Floor(pos.y) + 0.5f);
        
        switch (position)
        {
            case 0:
                return orgPos;
            case 1:
                return new GridPosition(orgPos.x + 0.49f, orgPos.y + 0.49f);
            case 2:
                return new GridPosition(orgPos.x - 0.49f, orgPos.y - 0.49f);
            case 3:
                return new GridPosition(orgPos.x - 0.49f, orgPos.y - 0.49f);
            case 4:
                return new GridPosition(orgPos.x + 0.49f, orgPos.y - 0.49f);
            case 5:
                return new GridPosition(orgPos.x, orgPos.y - 0.49f);
        }

        return orgPos;
    }

    /// <summary>
    /// Puts a building at the free spot closest to the camera's focus (or the focus cell if none is
    /// found), centres the camera there, and writes the position straight into its model without
    /// sending a command.
    /// </summary>
    public void SetRepobuilding(BuildingView building)
    {
        Vector3 li = transform.InverseTransformPoint(cameraController.target);
        Vector2 lip;

        lip = new Vector2();
        GetGridPosition(ref li, ref lip);

        GridPosition gridPosition = new GridPosition(Mathf.Floor(lip.x), Mathf.Floor(lip.y));

        GridPosition freePosition = FindFreePosition(gridPosition, building.model.Data.GridSize);
        GridPosition pos = freePosition != null ? freePosition : gridPosition;
        building.gridPosition = new GridPosition(pos);
        cameraController.MoveTo(GetWorldPosition(building.gridPosition));

        MoveInGrid(building.transform, building.gridPosition);
        building.model.GridPosition = building.gridPosition;
    }

    /// <summary>
    /// Where the footprint is clear, roads refresh their decals, repositioning records the new spot
    /// and rebuilds the model grid without a command, and a normal move sends MoveBuildingCommand.
    /// This path returns true even when the command is refused. A refused spot with revert snaps
    /// the view back to the model position, highlighting the locked town area if that caused it;
    /// without revert only the notice is shown.
    /// </summary>
    public bool MoveBuilding(BuildingView building, bool revertOnMisplace = true)
    {
        if (CanPlace(building))
        {
            if (building.model.Type == BuildingType.Road)
            {
                GridPosition oldPosition = building.model.GridPosition;
                GridPosition newPosition = building.gridPosition;
                roadDecals.UpdateRoadGrid(oldPosition, null);
                roadDecals.UpdateRoadGrid(newPosition, selectedBuilding);
            }

            if (GameManager.instance.RepositionInProgress)
            {
                GameManager.instance.GetRepositionBuildingById(building.model.ModelId).NewPosition = building.gridPosition;

                // Still update the grid so we don't stop the server acceptance of repositioned buildings as not overlapped. 
                building.model.GridPosition = building.gridPosition;
                model.UpdateGrid(false);
                return true;
            }
            else
            {
                MoveBuildingCommand command = new MoveBuildingCommand(building.model);
                command.GridPosition = building.gridPosition;
                
                DrillModelCommandRespond result = GameManager.instance.modelManager.ExecuteCommand(command) as DrillModelCommandRespond;
                DrillModelResult commandResult = result.GetModelResult();
                if (commandResult != DrillModelResult.OK)
                {
                    // error is caught on client side.
                    hud.SetNotification("LOC_UNABLE_TO_PLACE_BUILDING", 4f);
                }
                else
                {
                    DrillLog.Log("Building placed at x" + building.model.GridPosition.x + ",y" + building.model.GridPosition.y);
                }
            }

            model.Player.ForceUpdate();
            return true;
        }

        if (revertOnMisplace)
        {
            // Names the locked town area that blocks the spot so the notice can say which
            // courthouse level unlocks it.
            int index = GetRequiredTownAreaIndex(building.gridPosition, building.model.GridSize);
                      
            if(index != -1)
            {
                DisplayTownAreaLockedNotification(index);
            }
            
            building.gridPosition = new GridPosition(building.model.GridPosition);
            MoveInGrid(building.transform, building.gridPosition);
            building.PositionGuard(); // revert movement of unit
            hud.SetNotification("LOC_UNABLE_TO_PLACE_BUILDING", 4f);

            return false;
        }
     
        hud.SetNotification("LOC_UNABLE_TO_PLACE_BUILDING", 4f);

        
        return false;
    }

    public void SelectBuildingByModel(BuildingModel buildingModel)
    {
        for (int i = 0; i < buildings.Count; i++)
        {
            BuildingView building = buildings[i];
            if (building.model == buildingModel)
            {
                SelectBuilding(building);
                break;
            }
        }
    }

    /// <summary>
    /// Scout-mode selection: unselectable buildings are ignored and the current selection is kept.
    /// Tapping the selected building opens its menu if closed and recentres. A new building swaps
    /// the menu through its close callback, which reads selectedBuilding when it runs. Range rings
    /// are then rebuilt for guard buildings, camps at the player's camp level, and buildings with a
    /// trigger-range effect.
    /// </summary>
    public void SelectScoutBuilding(BuildingView building)
    {
		if(building != null && building.model.CanBeSelected == false)
            return;
		
        // clicked the same one
        if (building != null && building == selectedBuilding)
        {
            if (selectedBuildingScoutMenu == null)
            {
                selectedBuildingScoutMenu = hud.GetBuildingScoutMenuHUD();
                selectedBuildingScoutMenu.SetBuilding(building);
                selectedBuildingScoutMenu.Open(false);
                selectedBuildingScoutMenu.transform.localPosition = cameraController.GetScreenPosition(GetObjectLocation(building.model));
            }
            
            cameraController.MoveTo(GetObjectLocation(building.model), 0.1f);
            return;
        }

        selectedBuilding = building;

        if (building != null)
        {
            if (selectedBuildingScoutMenu == null)
            {
                selectedBuildingScoutMenu = hud.GetBuildingScoutMenuHUD();
                selectedBuildingScoutMenu.SetBuilding(building);
                selectedBuildingScoutMenu.Open(false);
                selectedBuildingScoutMenu.transform.localPosition = cameraController.GetScreenPosition(GetObjectLocation(building.model));
            }
            else
            {
                selectedBuildingScoutMenu.Close(true, delegate(GUIEventTarget t, string e)
                {
                    if (selectedBuilding != null)
                    {
                        selectedBuildingScoutMenu.SetBuilding(selectedBuilding);
                        selectedBuildingScoutMenu.Open(false);
                        selectedBuildingScoutMenu.transform.localPosition = cameraController.GetScreenPosition(GetObjectLocation(selectedBuilding.model));
                    }

                });
            }
        }
        else if (selectedBuildingScoutMenu != null)
        {
            selectedBuildingScoutMenu.Close();
            selectedBuildingScoutMenu = null;
        }
        
        if (guardRangeIndicator != null)
        {
            Destroy(guardRangeIndicator);
            guardRangeIndicator = null;
        }
        
        if (guardMinRangeIndicator != null)
        {
            Destroy(guardMinRangeIndicator);
            guardMinRangeIndicator = null;
        }

        if (selectedBuilding == null)
        {
            return;
        }

        if (building.model.Data.Guard != CharacterType.None)
        {
            float range = 0f;
            if (building.model.Guard == null)
            {
                // Range in cells plus half the building width, scaled to ring size: attack range
                // 5, width 3 and ratio 3.7 give (5 + 1.5) * 3.7 = 24.05. Without a guard model,
                // the level-1 data of the building's guard type is used.
                range = (GameManager.instance.gameEconomyData.GetCharacterData(building.model.Data.Guard).LevelData[0].AttackRange + building.model.Data.GridSize.x / 2f) * guardRangeIndicatorRatio;
            }
            else
            {
                // Identified with attack range.
                range = (building.model.Guard.LevelData.AttackRange + building.model.Data.GridSize.x / 2f) * guardRangeIndicatorRatio;
            }

            guardRangeIndicator = Helpers.InstantiateToParent(guardRangeIndicatorPrefab, building.gameObject);
            
            Vector3 scale = guardRangeIndicator.transform.localScale;
            scale.x = range;
            scale.z = range;
            guardRangeIndicator.transform.localScale = scale;
            Vector3 pos = guardRangeIndicator.transform.localPosition;
            // The ring is shifted by 5 units per footprint cell on x and z from its local
            // position.
            pos.x -= building.model.Data.GridSize.x * 5;
            pos.z -= building.model.Data.GridSize.y * 5;
            guardRangeIndicator.transform.localPosition = pos;

            if (GameManager.instance.gameEconomyData.GetCharacterData(building.model.Data.Guard).LevelData[0].MinAttackRange > 0)
            {
                float minrange = 0f;
                if (building.model.Guard == null)
                {
                    minrange = (GameManager.instance.gameEconomyData.GetCharacterData(building.model.Data.Guard).LevelData[0].MinAttackRange + building.model.Data.GridSize.x / 2f) * guardRangeIndicatorRatio;
                }
                else
                {
                    minrange = (building.model.Guard.LevelData.MinAttackRange + building.model.Data.GridSize.x / 2f) * guardRangeIndicatorRatio;
                }                

                guardMinRangeIndicator = Helpers.InstantiateToParent(guardRangeIndicatorPrefab, building.gameObject);
             
                scale = guardMinRangeIndicator.transform.localScale;
                scale.x = minrange;
                scale.z = minrange;
                guardMinRangeIndicator.transform.localScale = scale;
                pos = guardMinRangeIndicator.transform.localPosition;
                pos.x -= building.model.Data.GridSize.x * 5;
                pos.z -= building.model.Data.GridSize.y * 5;
                guardMinRangeIndicator.transform.localPosition = pos;
            }
              
        }
        else if (building.model.Type == BuildingType.Camp)
        {
            float range = (GameManager.instance.gameEconomyData.GetBuildingData(BuildingType.Camp).GetLevelData(GameManager.instance.playerModel.GetBuildingLevel(BuildingType.Camp)).DefenseRange + building.model.Data.GridSize.x / 2f) * guardRangeIndicatorRatio;

            guardRangeIndicator = Helpers.InstantiateToParent(guardRangeIndicatorPrefab, building.gameObject);

            Vector3 scale = guardRangeIndicator.transform.localScale;
            scale.x = range;
            scale.z = range;
            guardRangeIndicator.transform.localScale = scale;
            Vector3 pos = guardRangeIndicator.transform.localPosition;
            pos.x -= building.model.Data.GridSize.x * 5;
            pos.z -= building.model.Data.GridSize.y * 5;
            guardRangeIndicator.transform.localPosition = pos;
        }
        else if(building.model.Effect != null && building.model.Effect.TriggerRange > 0)
        {
            float range = (building.model.Effect.TriggerRange + building.model.Data.GridSize.x / 2f) * guardRangeIndicatorRatio;

            guardRangeIndicator = Helpers.InstantiateToParent(guardRangeIndicatorPrefab, building.gameObject);

            Vector3 scale = guardRangeIndicator.transform.localScale;
            scale.x = range;
            scale.z = range;
            guardRangeIndicator.transform.localScale = scale;
            Vector3 pos = guardRangeIndicator.transform.localPosition;
            pos.x -= building.model.Data.GridSize.x * 5;
            pos.z -= building.model.Data.GridSize.y * 5;
            guardRangeIndicator.transform.localPosition = pos;
        }

        AudioClip audioClip = Helpers.GetRandom(AudioManager.instance.ButtonPress);
        if (audioClip != null)
        {
            AudioManager.PlayEffect(audioClip);
        }
    }

    /// <summary>
    /// Selection is gated by the tutorial key "select-" plus the lower-cased type, or
    /// "select-none"; the gate is skipped while placing. Tapping the selected building again
    /// recentres, opens its menu and bounces it. Otherwise the old selection is torn down: a
    /// building being placed is discarded, and a dragged or misplaced one goes through MoveBuilding
    /// with revert. The new one gets sound, animation, move arrows when movable, and range rings.
    /// </summary>
    public void SelectBuilding(BuildingView building)
    {       
        string buildingType = building != null ? building.model.Type.ToString().ToLower() : "none";
        if((building != null && !building.model.CanBeSelected) ||
            (!placingNew && !TutorialLogic.instance.Allow("select-" + buildingType)))
        {
            return;
        }

        if (building != null &&
            building == selectedBuilding &&
            !building.model.RepositionInProgress)
        {
            cameraController.MoveTo(GetObjectLocation(building.model), 0.1f);
            if (selectedBuildingMenu == null)
            {
                selectedBuildingMenu = hud.GetBuildingMenuHUD();
                selectedBuildingMenu.SetBuilding(building);
                selectedBuildingMenu.Open(false);
                selectedBuildingMenu.transform.localPosition = cameraController.GetScreenPosition(GetObjectLocation(building.model));
            }
            // We are clicking again the selected building
            if(!building.InSelectAnimation)
            {
                StartCoroutine(building.DoSelectedAnimation());
            }
            return;
        }
        else if (building != null && !placingNew && !building.model.RepositionInProgress)
        {
            if (selectedBuildingMenu == null)
            {
                selectedBuildingMenu = hud.GetBuildingMenuHUD();
                selectedBuildingMenu.SetBuilding(building);
                selectedBuildingMenu.Open(false);
                selectedBuildingMenu.transform.localPosition = cameraController.GetScreenPosition(GetObjectLocation(building.model));
            }
            else
            {
                selectedBuildingMenu.Close(true, delegate(GUIEventTarget t, string e)
                {
                    if (selectedBuilding != null)
                    {
                        selectedBuildingMenu.SetBuilding(selectedBuilding);
                        selectedBuildingMenu.Open(false);
                        selectedBuildingMenu.transform.localPosition = cameraController.GetScreenPosition(GetObjectLocation(selectedBuilding.model));

                    }
                });
            }
        }
        else if (selectedBuildingMenu != null)
        {
            selectedBuildingMenu.Close();
            selectedBuildingMenu = null;
        }

        if (selectedBuilding != null)
        {
            DrillLog.Log("De-select " + selectedBuilding.model.Type);

            // Deselecting during placement discards the unbought building view and its buttons.
            if (placingNew)
            {
                EndPlaceBuilding();
            }
            else if (moving || isBuildingMisplaced)
            {
                moving = false;
                cameraController.scrollEnabled = true;
                Destroy(placeBuildingIndicator);
                MoveBuilding(selectedBuilding);
                isBuildingMisplaced = false;
            }

            if (selectIndicator != null)
            {
                Destroy(selectIndicator);
                selectIndicator = null;
            }

            if (guardRangeIndicator != null)
            {
                Destroy(guardRangeIndicator);
                guardRangeIndicator = null;
            }

            if (guardMinRangeIndicator != null)
            {
                Destroy(guardMinRangeIndicator);
                guardMinRangeIndicator = null;
            }

            if (placeBuildingIndicator != null)
            {
                Destroy(placeBuildingIndicator);
                placeBuildingIndicator = null;
            }

            selectedBuilding = null;
        }

        if (building != null)
        {
            DrillLog.Log("Select " + building.model.Type);
            building.PlaySelectSound();

            if(!building.InSelectAnimation)
            {
                StartCoroutine(building.DoSelectedAnimation());
            }

            if (editMode && building.model.Type != BuildingType.Road)
            {
                SetEditMode(false);
            }

            selectedBuilding = building;
            if (building.model.CanBeMoved)
            {
                selectIndicator = Helpers.InstantiateToParent(selectPrefab, building.gameObject);
                // Footprint size is whole cells, so the marker moves half the footprint in 10-unit
                // steps: for a 3-cell width, -10 * 3 / 2 = -15.
                selectIndicator.transform.localPosition = new Vector3(-10 * building.model.Data.GridSize.x / 2, 0, -10 * building.model.Data.GridSize.y / 2);

                MoveArrows moveArrows = selectIndicator.GetComponent<MoveArrows>();
                moveArrows.SetArrows(building.model.Data.GridSize.x / 2f + 0.5f, building.model.Data.GridSize.y / 2f + 0.5f);
            }

            if (building.model.Data.Guard != CharacterType.None)
            {
                float range = 0f;
                if (building.model.Guard == null)
                {
                    range = (GameManager.instance.gameEconomyData.GetCharacterData(building.model.Data.Guard).LevelData[0].AttackRange + building.model.Data.GridSize.x / 2f) * guardRangeIndicatorRatio;
                }
                else
                {
                    range = (building.model.Guard.LevelData.AttackRange + building.model.Data.GridSize.x / 2f) * guardRangeIndicatorRatio;
                }

                guardRangeIndicator = Helpers.InstantiateToParent(guardRangeIndicatorPrefab, building.gameObject);

                Vector3 scale = guardRangeIndicator.transform.localScale;
                scale.x = range;
                scale.z = range;
                guardRangeIndicator.transform.localScale = scale;
                Vector3 pos = guardRangeIndicator.transform.localPosition;
                pos.x -= building.model.Data.GridSize.x * 5;
                pos.z -= building.model.Data.GridSize.y * 5;
                guardRangeIndicator.transform.localPosition = pos;
                
                if (GameManager.instance.gameEconomyData.GetCharacterData(building.model.Data.Guard).LevelData[0].MinAttackRange > 0)
                {
                    float minrange = 0f;
                    if (building.model.Guard == null)
                    {
                        minrange = (GameManager.instance.gameEconomyData.GetCharacterData(building.model.Data.Guard).LevelData[0].MinAttackRange + building.model.Data.GridSize.x / 2f) * guardRangeIndicatorRatio;
                    }
                    else
                    {
                        minrange = (building.model.Guard.LevelData.MinAttackRange + building.model.Data.GridSize.x / 2f) * guardRangeIndicatorRatio;
                    }

                    guardMinRangeIndicator = Helpers.InstantiateToParent(guardRangeIndicatorPrefab, building.gameObject);
             
                    scale = guardMinRangeIndicator.transform.localScale;
                    scale.x = minrange;
                    scale.z = minrange;
                    guardMinRangeIndicator.transform.localScale = scale;
                    pos = guardMinRangeIndicator.transform.localPosition;
                    pos.x -= building.model.Data.GridSize.x * 5;
                    pos.z -= building.model.Data.GridSize.y * 5;
                    guardMinRangeIndicator.transform.localPosition = pos;
                }                
            }

            if (building.model.Type == BuildingType.Camp)
            {
                // Camp rings here always use level-1 camp data for the defense range.
                float range = (GameManager.instance.gameEconomyData.GetBuildingData(BuildingType.Camp).GetLevelData(1).DefenseRange + building.model.Data.GridSize.x / 2f) * guardRangeIndicatorRatio;

                guardRangeIndicator = Helpers.InstantiateToParent(guardRangeIndicatorPrefab, building.gameObject);

                Vector3 scale = guardRangeIndicator.transform.localScale;
                scale.x = range;
                scale.z = range;
                guardRangeIndicator.transform.localScale = scale;
                Vector3 pos = guardRangeIndicator.transform.localPosition;
                pos.x -= building.model.Data.GridSize.x * 5;
                pos.z -= building.model.Data.GridSize.y * 5;
                guardRangeIndicator.transform.localPosition = pos;
            }

            AudioClip audioClip = Helpers.GetRandom(AudioManager.instance.ButtonPress);
            if (audioClip != null)
            {
                AudioManager.PlayEffect(audioClip);
            }
        }
        else if (editMode)
        {
            SetEditMode(false);
        }
    }

    /// <summary>
    /// Rebuilds road highlights on every call. Any child tagged "RoadHighlight" on a road is
    /// destroyed, then roads on the selected building's boosted route get a fresh highlight, so
    /// each road carries at most one.
    /// </summary>
    public void UpdateRoadHighlighting()
    {
        if (buildings == null)
        {
            return;
        }

        List<BuildingModel> highlighedBuildingModels = new List<BuildingModel>();

        if (selectedBuilding != null)
        {
            model.FindBoostedRoute(selectedBuilding.model, highlighedBuildingModels);
        }
        else
        {
            highlighedBuildingModels = new List<BuildingModel>();
        }

        List<GameObject> toDestroy = new List<GameObject>();

        for (int i = 0; i < buildings.Count; i++)
        {
            BuildingView building = buildings[i];
            
            if (building.model.Type != BuildingType.Road)
            {
                continue;
            }

            bool shouldHighlight = highlighedBuildingModels.IndexOf(building.model) >= 0;

            toDestroy.Clear();

            foreach (Transform transform in building.transform)
            {
                if (transform.gameObject.tag == "RoadHighlight")
                {
                    toDestroy.Add(transform.gameObject);
                }
            }

            for (int j = 0; j < toDestroy.Count; j++)
            {
                GameObject subObject = toDestroy[j];
                DestroyObject(subObject);
            }

            if (shouldHighlight)
            {
                GameObject highlight = Helpers.InstantiateToParent(roadHighlightPrefab, building.gameObject);
                highlight.name = "highlight";
                Transform t = highlight.transform;
                Vector3 v3 = t.localPosition;
                v3.y += 0.05f;
                v3.x -= 5f;
                v3.z -= 5f;
                t.localPosition = v3;
            }
        }
    }

    /// <summary>
    /// The tutorial key uses the type as is, not lower-cased as for buildings. Tapping the selected
    /// vegetation reopens its menu if closed; a selectable new one opens or swaps the menu and
    /// plays its animation. Every open menu gets ShowVegetationRemove as its remove action.
    /// </summary>
    public void SelectVegetation(VegetationView vegetation)
    {
        if (vegetation != null  &&
            !TutorialLogic.instance.Allow("select-" + vegetation.model.Type))
        {
            return;
        }

        if (vegetation != null && vegetation == selectedVegetation)
        {
            if (selectedVegetationMenu == null)
            {
                selectedVegetationMenu = hud.GetVegetationMenuHUD();
                selectedVegetationMenu.SetVegetation(vegetation);
                selectedVegetationMenu.Open(false);
                selectedVegetationMenu.transform.localPosition = cameraController.GetScreenPosition(GetObjectLocation(vegetation.model));
                selectedVegetationMenu.SetRemoveListener(ShowVegetationRemove);
                
            }

            return;
        }

        if (vegetation != null && vegetation.model.IsSelectable)
        {
            if (selectedVegetationMenu == null)
            {
                selectedVegetationMenu = hud.GetVegetationMenuHUD();
                selectedVegetationMenu.SetVegetation(vegetation);
                selectedVegetationMenu.Open(false);
                selectedVegetationMenu.transform.localPosition = cameraController.GetScreenPosition(GetObjectLocation(vegetation.model));
                selectedVegetationMenu.SetRemoveListener(ShowVegetationRemove);
            }
            else
            {
                selectedVegetationMenu.Close(true, delegate(GUIEventTarget t, string e)
                {
                    if (selectedVegetation != null)
                    {
                        selectedVegetationMenu.SetVegetation(selectedVegetation);
                        selectedVegetationMenu.Open(false);
                        selectedVegetationMenu.transform.localPosition = cameraController.GetScreenPosition(GetObjectLocation(selectedVegetation.model));
                        selectedVegetationMenu.SetRemoveListener(ShowVegetationRemove);
                    }
                });
            }
        }
        else if (selectedVegetationMenu != null)
        {
            selectedVegetationMenu.Close(true);
            selectedVegetationMenu = null;
        }

        if (selectedVegetation != null)
        {
            DrillLog.Log("De-select " + selectedVegetation.model.Type);
        
            selectedVegetation = null;
        }

        if (vegetation != null)
        {
            DrillLog.Log("Select " + vegetation.model.Type);

            selectedVegetation = vegetation;
            StartCoroutine(vegetation.DoSelectedAnimation());
        }

    }
    
    /// <summary>
    /// Replaces the vegetation menu with the removal popup, showing the cost and bonus and placed
    /// over the vegetation; confirming runs OnRemoveVegetation.
    /// </summary>
    public void ShowVegetationRemove(GUIEventTarget target, string type)
    {
        if(selectedVegetation != null)
        {
            selectedVegetationMenu.Close(true, null);
            selectedVegetationMenu = null;
            VegetationModel model = selectedVegetation.model;
            
            ConvertResources popup = hud.GetVegetationRemovePopup();
            
            popup.Open(false);
            string removeName = GameManager.instance.GetVegetationName(model.Type);

            popup.SetContent(LocalizationManager.GetText("LOC_ASK_REMOVE"), 
                             LocalizationManager.GetText("LOC_VEGETATION_REMOVE_INFO", removeName.ToLower()),    
                             model.Cost, 
                             model.CostType, 
                             model.Bonus,
                             model.BonusType);
            popup.SetListeners(OnRemoveVegetation, null);
            popup.transform.localPosition = cameraController.GetScreenPosition(GetObjectLocation(selectedVegetation.model));
        }
    }
    
    /// <summary>
    /// The cost is charged in coins or goods according to the vegetation's cost type, never in
    /// diamonds, and no carpenter is needed. A successful result clears the selection; refusals for
    /// an ongoing removal or no free carpenters show a notice.
    /// </summary>
    private void OnRemoveVegetation(GUIEventTarget target, string type)
    {
        if(selectedVegetation != null)
        {
            VegetationRemoveCommand command = new VegetationRemoveCommand(selectedVegetation.model);
            
            command.CostCoins = selectedVegetation.model.CostType == CurrencyType.Coins ? selectedVegetation.model.Cost : 0;
            command.CostGoods = selectedVegetation.model.CostType == CurrencyType.Goods ? selectedVegetation.model.Cost : 0;
            command.CostDiamonds = 0;
            command.NeedCarpenter = false;
            
            GameManager.instance.ExecuteConsumeCurrencyCommand(command, (DrillModelResult result) => { //Callback.
                if(result == DrillModelResult.AlreadyRemoving)
                {
                    hud.SetNotification("LOC_ALREADY_REMOVING", 4f);
                }
                else if(result == DrillModelResult.NoFreeCarpenters)
                {
                    hud.SetNotification("LOC_NO_FREE_CARPENTERS", 4f);
                }
                if(result == DrillModelResult.OK)
                {
                    // Confirming procedure ready and no more handling of select required.
                    selectedVegetation = null;
                }
            });
        }
    }

    /// <summary>
    /// Returns true when the hit object consumed the tap, and the caller then skips grid-based
    /// selection. Mine effects, the town gate and wagons react but return false. The rail station
    /// reacts and then continues into normal building handling. During repositioning only buildings
    /// and mine effects respond, and the gate and station stay passive.
    /// </summary>
    public bool CheckCollisions(Vector2 screenPosition)
    {
        Camera mainCamera = Camera.main;
        Ray ray = mainCamera.ScreenPointToRay(screenPosition);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit))
        {
            DrillLog.Log("Object hit: " + hit.collider.gameObject.name.ToString());

            if (hit.collider.gameObject.GetComponent<MineEffect>() != null)
            {
                hit.collider.gameObject.GetComponent<MineEffect>().Trigger();
            }

            else if (hit.collider.gameObject.tag.CompareTo("Collectable") == 0 && !GameManager.instance.RepositionInProgress)
            {
                CollectObject co = hit.collider.gameObject.GetComponent<CollectObject>();
                if (co != null)
                {
                    co.Collect();
                    return true;
                }
            }
            
            else if (hit.collider.gameObject.tag.CompareTo("Vegetation") == 0 && !GameManager.instance.RepositionInProgress)
            {
                if (hit.collider.gameObject.transform.parent.gameObject != null)
                {
                    VegetationView vegetation = Helpers.FindComponentInParent<VegetationView>(hit.collider.gameObject);
                    if(vegetation != null && vegetation.model.IsSelectable)
                    {
                        SelectBuilding(null);
                        SelectVegetation(vegetation);
                        return true;
                    }
                }
            } 
            else if (hit.collider.gameObject.tag.CompareTo("Building") == 0)
            {
                if (hit.collider.gameObject.transform.parent.gameObject != null)
                {
                    BuildingView building = hit.collider.gameObject.transform.parent.gameObject.GetComponent(typeof(BuildingView)) as BuildingView;
                   
                    if (building != null)
                    {
                        if (building.model.Type == BuildingType.TownGate && !GameManager.instance.RepositionInProgress)
                        {
                            if (TutorialLogic.instance.Running)
                            {
                                return false;
                            }

                            hud.News.Open();
                            return false;
                        }

                        if (building.model.Type == BuildingType.RailStation && !GameManager.instance.RepositionInProgress)  
                        {
                            GameManager gm = GameManager.instance;
                            AudioManager.PlayEffect(AudioManager.instance.SelectTrainStation);
                            
                            if(!gm.playerModel.Tutorial.TrainStationTeased && !TutorialLogic.instance.Running)
                            {
                                TutorialLogic.instance.Run("TeaseTrainStation");
                            }
                            else
                            {
                                if (building.model.Level == 1)
                                {
                                    //Train unavailable tutorial
                                    int courtHouseLevel = gm.gameEconomyData.GetBuildingData(BuildingType.RailStation).GetLevelData(2).CourthouseLevelRequired;
                                    
                                    string message = LocalizationManager.GetText("LOC_RAILROADS_NOT_AVAILABLE_YET", courtHouseLevel);
                                    hud.SetNotificationText(message, 4f, true);
                                }
                                else  // non tutorial
                                {
                                    hud.PosseEventDialog.Open();
                                }
                            }
                        }

                        bool collectHandled = false;
                        if (building.autoCollect && !GameManager.instance.RepositionInProgress)
                        {
                            collectHandled = building.Collect();
                        }
                        
                        if (!collectHandled)
                        {
                            SelectVegetation(null);
                            SelectBuilding(building);
                        }
                        return true;
                    }
                }
            }
            else if (hit.collider.gameObject.tag.CompareTo("WagonHorses") == 0 && !GameManager.instance.RepositionInProgress)
            {
                if (hit.collider.gameObject.transform.parent.gameObject != null)
                {
                    WagonView wagon = hit.collider.gameObject.transform.parent.gameObject.GetComponent(typeof(WagonView)) as WagonView;
                    if (wagon != null && wagon.CanBeCollected())
                    {
                        wagon.Collect();
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Raycasts only against the ground collider, up to 3000 units, and converts the hit into this
    /// transform's local space; a miss is logged.
    /// </summary>
    protected void GetGroundPosition(Vector2 screenPosition, ref Vector3 groundPosition)
    {
        Camera mainCamera = Camera.main;
        Ray ray = mainCamera.ScreenPointToRay(screenPosition);
        RaycastHit hit;
        if (!groundCollider.Raycast(ray, out hit, 3000f))
        {
            Debug.LogError("GetGroundPosition failed" + ray);
        }

        groundPosition = transform.InverseTransformPoint(hit.point);
    }

    /// <summary>
    /// Grid coordinates are fractional: local x = -37 with gridScale 10 and gridWidth 40 gives
    /// 16.3.
    /// </summary>
    public void GetGridPosition(ref Vector3 groundPosition, ref Vector2 gridPosition)
    {
        gridPosition.x = ((groundPosition.x / gridScale) + (gridWidth * 0.5f));
        gridPosition.y = ((groundPosition.z / gridScale) + (gridHeight * 0.5f));
    }

    /// <summary>
    /// Inverse of GetGridPosition, always at ground height: cell 16.3 gives back (16.3 - 20) * 10 =
    /// -37.
    /// </summary>
    public void GetGroundPosition(GridPosition gridPosition, ref Vector3 groundPosition)
    {
        groundPosition.x = (gridPosition.x - gridWidth * 0.5f) * gridScale;
        groundPosition.y = 0f;
        groundPosition.z = (gridPosition.y - gridHeight * 0.5f) * gridScale;
    }

    public void GetGroundPosition(Vector3 worldPosition, ref Vector3 groundPosition)
    {
        groundPosition = transform.worldToLocalMatrix.MultiplyPoint(worldPosition);
    }
    
    public Vector3 GetWorldPosition(GridPosition gridPosition)
    {
        Vector3 localPos = Vector3.zero;
        GetGroundPosition(gridPosition, ref localPos);
        
        return transform.TransformPoint(localPos);
    }
    
    /// <summary>
    /// Returns fractional grid coordinates for a world point.
    /// </summary>
    public GridPosition GetWorldToGridPosition(Vector3 worldPos)
    {
        Vector3 localPos = Vector3.zero;
        GetGroundPosition(worldPos, ref localPos);
        Vector2 gridPosition = Vector2.zero;
        GetGridPosition(ref localPos, ref gridPosition);
        return new GridPosition(gridPosition.x, gridPosition.y);
    }
       
    /// <summary>
    /// Creates an unbought building and lets the player position it. Any earlier placement is
    /// ended, and the model starts at the migrated guard's level when migrated guards of its guard
    /// type exist, otherwise level 1, with full hit points. The view is not added to buildings;
    /// GetBuilding finds it as the selection. Nothing is sent to the server until OnPlaceBuilding.
    /// </summary>
    public void StartPlaceBuilding(BuildingType type, GridPosition position)
    {
        if (placingNew)
        {
            EndPlaceBuilding();
        }
        SelectBuilding(null);

        placingNew = true;

        BuildingModel buildingModel;

        //NOTE: GROUP: If there is any migrated guards, that means it is not real player's mistake.
        int migratedGuardAmount = GameManager.instance.playerModel.GetMigratedGuardAmount(GameManager.instance.gameEconomyData.GetBuildingData(type).Guard);
        if (migratedGuardAmount > 0)
        {
            int migratedGuardLevel = GameManager.instance.playerModel.GetMigratedGuardLevel(GameManager.instance.gameEconomyData.GetBuildingData(type).Guard);
            buildingModel = new BuildingModel(type, migratedGuardLevel);
        }
        else
        {
            buildingModel = new BuildingModel(type, 1);
        }
        
        buildingModel.SetManager(model.Manager);
        buildingModel.Initialize();
        buildingModel.SetHitPoints(buildingModel.MaxHitPoints);
        
        BuildingView building = CreateBuilding(buildingModel);

        // Moved to the closest free position based on the current camera center.
        if (position == null)
        {
            Vector3 li = transform.InverseTransformPoint(cameraController.target);
            Vector2 lip;

            lip = new Vector2();
            GetGridPosition(ref li, ref lip);

            GridPosition gridPosition = new GridPosition(Mathf.Floor(lip.x), Mathf.Floor(lip.y));

            GridPosition freePosition = FindFreePosition(gridPosition, buildingModel.Data.GridSize);
            GridPosition pos = freePosition != null ? freePosition : gridPosition;
            building.gridPosition = new GridPosition(pos);
        }
        else
        {
            building.gridPosition = new GridPosition(position);
        }

        // Selecting through SelectBuilding while placingNew is set bypasses the tutorial gate and
        // skips opening the building menu.
        SelectBuilding(building);

        cameraController.MoveTo(GetWorldPosition(building.gridPosition));
        MoveInGrid(building.transform, building.gridPosition);
        UpdatePlaceBuilding();
        placeBuildingButtons = hud.CreatePlaceBuildingButtons();
        placeBuildingButtons.SetListeners(OnPlaceBuilding, OnCancelPlaceBuilding);

        if (type == BuildingType.Road)
        {
            SetEditMode(true);
        }
    }

    /// <summary>
    /// Any grid object in the footprint makes the area occupied.
    /// </summary>
    protected bool IsGridAreaFree(int gridX, int gridY, GridSize size)
    {
        for (int iy = gridY; iy < (gridY + size.y); iy++)
        {
            for (int ix = gridX; ix < (gridX + size.x); ix++)
            {
                if (model.GetGridObject(ix, iy) != null)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Tries the start cell, then up to 1024 cells in a square spiral around it, testing the whole
    /// footprint from each; returns null when all are occupied.
    /// </summary>
    protected GridPosition FindFreePosition(GridPosition initialPosition, GridSize size)
    {
        int gridX = (int)initialPosition.x;
        int gridY = (int)initialPosition.y;

        if (IsGridAreaFree(gridX, gridY, size))
        {
            return initialPosition;
        }

        SquareSpiralIterator iterator = new SquareSpiralIterator(gridX, gridY);
        int max = 1024;

        for (int i = 0; i < max; i++)
        {
            iterator.MoveNext();
            if (IsGridAreaFree(iterator.GetX(), iterator.GetY(), size))
            {
                return new GridPosition(iterator.GetX(), iterator.GetY());
            }
        }

        return null;
    }

    /// <summary>
    /// Discards the temporary view and its buttons; it does nothing when no placement is running.
    /// </summary>
    public void EndPlaceBuilding()
    {
        if (placingNew)
        {
            Destroy(selectedBuilding.gameObject);
            Destroy(placeBuildingButtons.gameObject);
            placingNew = false;
        }
    }

    /// <summary>
    /// Buys the placed building at its current view position. Normal purchases pay coins, goods and
    /// steel and need a carpenter; a building whose guard type has migrated guards is free. The
    /// temporary view is removed before the command runs, and OnModelChange creates the view for a
    /// bought building reported as a "buildings" change.
    /// </summary>
    protected void OnPlaceBuilding(GUIEventTarget target, string eventType) 
    {
        if (CanPlace(selectedBuilding))
        {
            BuyBuildingCommand command = new BuyBuildingCommand(model.Player);
            command.BuildingType = selectedBuilding.model.Type;
            command.GridPosition = new GridPosition(selectedBuilding.gridPosition);
            command.MessageTranslations = LocalizationManager.GetTextForNotification("LOC_BUILDING_BUILD", GameManager.instance.GetBuildingName(selectedBuilding.model.Type));

            int migratedGuardAmount = GameManager.instance.playerModel.GetMigratedGuardAmount(GameManager.instance.gameEconomyData.GetBuildingData(selectedBuilding.model.Type).Guard);
            if (migratedGuardAmount == 0)
            {
                command.CostCoins = model.Player.GetBuildCostCoins(command.BuildingType);
                command.CostGoods = model.Player.GetBuildCostGoods(command.BuildingType);
                command.CostSteel = model.Player.GetBuildCostSteel(command.BuildingType);
                command.NeedCarpenter = true;
            }
            
            command.CostDiamonds = 0;

            EndPlaceBuilding();

            GameManager.instance.ExecuteConsumeCurrencyCommand(command);

            GameManager.instance.NotifyClick(target, "place-building");
        }
        else
        {   // place building buttons are not shown as long as place is not acceptable.
            hud.SetNotification("LOC_UNABLE_TO_PLACE_BUILDING", 4f);
        }
    }

    /// <summary>
    /// Cancelling is ignored while a tutorial runs.
    /// </summary>
    protected void OnCancelPlaceBuilding(GUIEventTarget target, string eventType)
    {
        if (TutorialLogic.instance.Running)
        {
            return;
        }

        hud.SetNotification("LOC_BUILDING_PLACEMENT_CANCELED", 4f);

        EndPlaceBuilding();

        if (editMode)
        {
            SetEditMode(false);
        }
    }
    
    public void UpdateMapIconNotification()
    {
        if (GameManager.instance.playerModel.HasNewRaidResults)
        {
            hud.SetMapNotification(GameManager.instance.playerModel.GetUnseenRaidResultCount());
        }
        else
        {
            hud.SetMapNotification(0);
        }
    }

    public void UpdateCardIconNotification()
    {
        TroopsModel troops = GameManager.instance.playerModel.Troops;
        if (GameManager.instance.playerModel.MergeAllowed)
        {
            hud.SetCardBattleNotification(troops.GetCombineCardBattleAmount());
            hud.SetCardTownNotification(troops.GetCombineCardTownAmount());
        }
    }

    /// <summary>
    /// The badge is the number of buildings still allowed at the current dependency level, skipping
    /// None, Courthouse, Road and locked vanity items, and skipping saloons during tutorial steps
    /// 0–5. For example, allowed Bank 3 with 1 built adds 2 and allowed Barn 2 with 2 built adds 0.
    /// The held-back count is then subtracted, not going below 0.
    /// </summary>
    public void UpdateShopIconNotification()
    {
        GameManager gm = GameManager.instance;

        int buildingDependencyLevel = gm.playerModel.Town.GetBuildingDependencyLevel();
        BuildingDependencyLevelData levelData = gm.gameEconomyData.BuildingDependencyData.GetLevelData(buildingDependencyLevel);
        
        int total = 0;
        int tutorialStep = gm.playerModel.GetTutorialStep();
        for (int index = 0; index < levelData.BuildingAmountData.Count; index++)
        {
            BuildingAmountData building = levelData.BuildingAmountData[index];
            
            if (building.Amount > 0 && building.Type != BuildingType.None && building.Type != BuildingType.Courthouse && building.Type != BuildingType.Road)
            {
                if(gm.gameEconomyData.GetBuildingData(building.Type).IsVanity && 
                   !gm.playerModel.IsVanityItemUnlocked(building.Type))   
                    continue;
                
                int current = gm.playerModel.Town.GetBuildingAmount(building.Type);
                
                if (building.Amount - current > 0)
                {
                    if (building.Type == BuildingType.Road)
                    {
                        total++;
                    }
                    else if (tutorialStep == -1 || tutorialStep > 5 || building.Type != BuildingType.Saloon)
                    {
                        total += (building.Amount - current);
                    }
                }
            }
        }

        // The held-back count is recomputed only when it has run down to zero.
        if(pendingShopNotificationCount == 0)
        {
            pendingShopNotificationCount = CountPendingShopIcons();
        }
        total = Math.Max(0, total - pendingShopNotificationCount);

        hud.SetShopNotification(total);
    }

    /// <summary>
    /// Its signature matches the collect-animation callback; each finished animation releases one
    /// held-back badge entry, not going below 0.
    /// </summary>
    public void DecreasePendingShopNotificationCount(CollectTweenAnim anim)
    {
        pendingShopNotificationCount = Math.Max(0, pendingShopNotificationCount - 1);
        UpdateShopIconNotification();
    }

    /// <summary>
    /// index is the last unlocked area, zero-based. Areas above it keep their obstacles active and
    /// the others have them removed. A fence whose first side is that area is shown, one whose
    /// second side is it is hidden, and fences with both sides beyond or both before it are hidden
    /// at once. With TownAreasUnlocked 3, index 2: areas 0–2 open and the fence from area 2 to 3
    /// shows.
    /// </summary>
    void UpdateTownAreas(bool updateImmediately)
    {
        BuildingModel courthouse = model.GetBuilding(BuildingType.Courthouse);
        if (courthouse == null)
        {
            return;
        }
        int level = courthouse.Level;
        BuildingLevelData levelData = GameManager.instance.gameEconomyData.GetBuildingData(BuildingType.Courthouse).GetLevelData(level);
        int index = levelData.TownAreasUnlocked - 1;
        for (int areaIndex = 0; areaIndex < townAreas.Length; areaIndex++)
        {
            if (townAreas[areaIndex].obstacles == null)
            {
                continue;
            }

            bool shouldBeEnabled = areaIndex > index;
            if (!shouldBeEnabled && townAreas[areaIndex].obstacles.activeSelf)
            {
                townAreas[areaIndex].obstacles.SetActive(false);
            }
            else if (shouldBeEnabled && !townAreas[areaIndex].obstacles.activeSelf)
            {
                townAreas[areaIndex].obstacles.SetActive(true);
            }
        }

        for (int index2 = 0; index2 < townFenceSegments.Length; index2++)
        {
            int firstIndex = Array.IndexOf(townAreas, townFenceSegments[index2].first);
            int secondIndex = Array.IndexOf(townAreas, townFenceSegments[index2].second);
            if (firstIndex == index)
            {
                if (!townFenceSegments[index2].gameObject.activeSelf)
                {
                    townFenceSegments[index2].Show(updateImmediately);
                }
            }
            else if (secondIndex == index)
            {
                if (townFenceSegments[index2].gameObject.activeSelf)
                {
                    townFenceSegments[index2].Hide(updateImmediately);
                }
            }
            else if (firstIndex > index && secondIndex > index || firstIndex < index && secondIndex < index)
            {
                // Not visible.
                townFenceSegments[index2].Hide(true);
            }
        }
    }

    /// <summary>
    /// Dispatches on the change key. New buildings get views, and a new road, mine or mud pit
    /// starts placing another of its type while more can be bought, with roads starting at the next
    /// road position. New characters with hit points get views, and a "destroyed" change during a
    /// raid on another town is checked with VerifyDestroyCommand. Other keys refresh badges,
    /// reminders or the paused arrow.
    /// </summary>
    protected void OnModelChange(BaseModel.ModelObject m, string changed, System.Object args)
    {
        if (changed == "guard")
        {
            UpdateShopIconNotification();
        }
        
        if (changed == "buildings" || changed=="building")
        {
            UpdateShopIconNotification();
            UpdateTownAreas(false);
        }

        if (changed == "buildings")
        {
            BuildingModel buildingModel = args as BuildingModel;

            BuildingView building = CreateBuilding(buildingModel);
            buildings.Add(building);

            if (buildingModel.Type == BuildingType.Road || 
                buildingModel.Type == BuildingType.Mine ||
                buildingModel.Type == BuildingType.MudPit)
            {
                if (buildingModel.Type == BuildingType.Road)
                {
                    roadDecals.UpdateRoadGrid(building.gridPosition, building);
                }

                if (model.Player.CanBuyBuilding(buildingModel.Type) == DrillModelResult.OK)
                {
                    StartPlaceBuilding(buildingModel.Type, buildingModel.Type == BuildingType.Road ? roadDecals.GetNextPosition(buildingModel.GridPosition) : null);
                }
                else if (editMode)
                {
                    SetEditMode(false);
                }
            }
        }
        
        if (changed == "characters")
        {
            CharacterModel characterModel = args as CharacterModel;

            // Hitpoints of 0 would mean that the character is dead for
            // good so we won't create a viewmodel for that character.
            if(characterModel.HitPoints != 0)
            {
                CharacterView character = CreateCharacter(characterModel);
                characters.Add(character);
                RaidSiteTextureReplacement replacement = character.gameObject.AddComponent<RaidSiteTextureReplacement>();
                replacement.ExecuteReplacement();        
            }
        }

        if (changed == "vegetations")
        {
            VegetationModel vegetationModel = args as VegetationModel;
            
            if(!vegetationModel.Removed)
            {
                VegetationView vegetation = CreateVegetation(vegetationModel);
                vegetations.Add(vegetation);
            }
        }

        if (model.InRaid && changed == "destroyed" && model.Manager.VisitMode != BaseModel.VisitMode.None)
        {
            TownObjectModel destroyedModel = args as TownObjectModel;
            VerifyDestroyCommand command = new VerifyDestroyCommand(destroyedModel);

            GameManager.instance.modelManager.ExecuteCommand(command);
        }

        if (changed == "saloon")
        {
            UpdateCardIconNotification();
        }

        if (changed == "courthouselevel")
        {
            // Hotfix for showing notification when moving building during tutorial.
            if(!placingNew)
            TutorialLogic.instance.RunBuildingReminders(model.Player, (int)args);
        }

        if (changed == "deploytimeout" && currentArrow != null)
        {
            currentArrow.Resume();
        }
    }

    /// <summary>
    /// Sets the local position, so the object must be a child of this transform; every Create...
    /// method parents its instance to this object.
    /// </summary>
    public void MoveInGrid(Transform objectTransform, GridPosition gridPosition)
    {
        Vector3 localPosition = new Vector3();
        GetGroundPosition(gridPosition, ref localPosition);
        
        objectTransform.localPosition = localPosition;
    }

    /// <summary>
    /// Recolours the footprint green or red for the current spot, hiding any notice when it fits,
    /// and moves the building's guard with it.
    /// </summary>
    protected void UpdatePlaceBuilding()
    {
        if (placeBuildingIndicator == null)
        {
            placeBuildingIndicator = CreatePlaceBuildingIndicator(selectedBuilding);
        }

        Material material;
        if (CanPlace(selectedBuilding))
        {
            material = placeBuildingGreenMaterial;
            hud.HideNotification();
        }
        else
        {
            material = placeBuildingRedMaterial;
        }

        selectedBuilding.PositionGuard(); // building has moved, so the guard must follow

        Renderer renderer = placeBuildingIndicator.GetComponentInChildren<Renderer>();
        renderer.material = material;
    }

    /// <summary>
    /// Each footprint cell must be empty or hold this building's own model, so a building can move
    /// onto part of its old spot. Positions are truncated to whole cells first.
    /// </summary>
    protected bool CanPlace(BuildingView building)
    {
        GridPosition position = building.gridPosition;
        GridSize size = building.model.Data.GridSize;

        int maxY = (int)position.y + size.y;
        int maxX = (int)position.x + size.x;

        for (int y = (int)position.y; y < maxY; y++)
        {
            for (int x = (int)position.x; x < maxX; x++)
            {
                TownObjectModel gridModel = model.GetGridObject(x, y, 2);
                if (gridModel != null && gridModel != building.model)
                {
                    return false;
                }
            }
        }
        
        return true;
    }

    /// <summary>
    /// Troop deployment check: the result is true exactly when the position lies inside one of the
    /// model's deployment areas. Only the single position is tested against the areas, not the
    /// whole footprint.
    /// </summary>
    protected bool CanPlace(GridPosition position, GridSize size)
    {
        int startX = Mathf.FloorToInt(position.x);
        int startY = Mathf.FloorToInt(position.y);
        int maxY = startY + size.y;
        int maxX = startX + size.x;
        
        if(model.DeploymentAreas != null)
        {
            for(int index = 0; index < model.DeploymentAreas.Count; index++)
            {
                DeploymentArea deploymentArea = model.DeploymentAreas[index];
                GridPosition pos = deploymentArea.Position;
                GridSize deploySize = deploymentArea.Size; 

                if (position.x >= pos.x && position.x < pos.x + deploySize.x && 
                    position.y >= pos.y && position.y < pos.y + deploySize.y) 
                {
                    return true;
                }
            }
            
        }
        
        for (int y = startY; y < maxY; y++)
        {
            for (int x = startX; x < maxX; x++)
            {
                TownObjectModel gridModel = model.GetGridObject(x, y);
                if (gridModel != null)
                {
                    return false;
                }
            }
        }

        // trying to move outside a deployment area or out of the grid?
        return false;
    }

    // Find out if an object would be placed inside a town area border, if true return that index, if false return -1
    protected int GetRequiredTownAreaIndex(GridPosition position, GridSize size)
    {
        // Returns the highest blocker index found in the footprint, or -1 as soon as a non-blocker
        // object is found. Blockers 1 and 2 with free cells give 2; any building in the footprint
        // gives -1.
        int startX = Mathf.FloorToInt(position.x);
        int startY = Mathf.FloorToInt(position.y);
        int maxIndex = -1;
        for (int y = startY; y < startY + size.y; y++)
        {
            for (int x = startX; x < startX + size.x; x++)
            {
                TownObjectModel gridModel = model.GetGridObject(x, y);
                BlockerModel blocker = gridModel as BlockerModel;
                if (blocker != null)
                {
                    maxIndex = Mathf.Max(maxIndex, blocker.index);
                }
                else if (gridModel != null)
                {
                    return -1;
                }
            }
        }
        
        return maxIndex;
    }
        
    /// <summary>
    /// Sums the Rate of every producer of that currency.
    /// </summary>
    public int GetProductionPerHour(CurrencyType currencyType)
    {
        int production = 0;

        for (int i = 0; i < buildings.Count; i++)
        {
            if(buildings[i].model.Producer != null && buildings[i].model.Producer.Type == currencyType)
            {
                production += buildings[i].model.Producer.Rate;
            }
        }

        return production;
    }

    /// <summary>
    /// Sums the capacity of every storage of that currency across all buildings.
    /// </summary>
    public int GetCurrencyCapacity(CurrencyType currencyType)
    {
        int total = 0;

        for (int i = 0; i < buildings.Count; i++)
        {
            if (buildings[i].model.Storages != null)
            {
                for (int j = 0; j < buildings[i].model.Storages.Count; j++)
                {
                    if (buildings[i].model.Storages[j].Type == currencyType)
                    {
                        total += buildings[i].model.Storages[j].Capacity;
                    }
                }
            }
        }
        
        return total;
    }
    
    /// <summary>
    /// The footprint is scaled to cover the building's cells in world units on x and z and follows
    /// the building's visual object.
    /// </summary>
    protected GameObject CreatePlaceBuildingIndicator(BuildingView building)
    {
        GameObject instance = Helpers.InstantiateToParent(placeBuildingPrefab, building.visualObject);

        Vector3 scale = instance.transform.localScale;
        scale.x = building.model.Data.GridSize.x * gridScale;
        scale.z = building.model.Data.GridSize.y * gridScale;
        instance.transform.localScale = scale;

        return instance;
    }

    /// <summary>
    /// Creates, positions and initialises a building view but does not add it to buildings; callers
    /// decide whether to.
    /// </summary>
    protected BuildingView CreateBuilding(BuildingModel model)
    {
        GameObject instance = Helpers.InstantiateToParent(buildingPrefab, gameObject);

        MoveInGrid(instance.transform, model.GridPosition);

        BuildingView view = instance.GetComponent<BuildingView>();
        view.SetModel(model);
        view.SetVisualizationData(GetBuildingVisualizationData(model.Type));

        view.Create(this);

        CreateSpecialVisualization(model, instance);

        return view;
    }

    public BuildingVisualizationData GetBuildingVisualizationData(BuildingType buildingType)
    {
		// In PVP and ScoutPVP the courthouse uses the OilRefinery visualization entry.
		if(buildingType == BuildingType.Courthouse)
		{
			if(model.Manager.VisitMode == BaseModel.VisitMode.PVP || model.Manager.VisitMode == BaseModel.VisitMode.ScoutPVP)
            {
                buildingType = BuildingType.OilRefinery;
            }
		}
    	
        for (int i = 0; i < buildingVisualizationData.Length; i++)
        {
            BuildingVisualizationData data = buildingVisualizationData[i];

            if (data.buildingType == buildingType)
            {
                return data;
            }
        }

        return null;
    }

    /// <summary>
    /// Like CreateBuilding, the new view is not added to any list here.
    /// </summary>
    protected CharacterView CreateCharacter(CharacterModel model)
    {
        GameObject instance = Helpers.InstantiateToParent(characterPrefab, gameObject);

        MoveInGrid(instance.transform, model.GridPosition);

        CharacterView view = instance.GetComponent<CharacterView>();
        view.SetModel(model);
        view.SetVisualizationData(GetCharacterVisualizationData(model.Type));

        view.Create(this);

        return view;
    }
    
    public CharacterVisualizationData GetCharacterVisualizationData(CharacterType characterType)
    {
        
        for (int i = 0; i < characterVisualizationData.Length; i++)
        {
            CharacterVisualizationData data = characterVisualizationData[i];

            if(data.characterType == characterType)
            {
                return data;
            }
        }

        return null;
    }

    protected VegetationView CreateVegetation(VegetationModel model)
    {
        GameObject instance = Helpers.InstantiateToParent(vegetationPrefab, gameObject);

        MoveInGrid(instance.transform, model.GridPosition);
        
        VegetationView view = instance.GetComponent<VegetationView>();
        view.SetModel(model);
        view.SetVisualizationData(GetVegetationVisualizationData(model.Type));
        
        view.Create(this);

        return view;
    }

    protected VegetationVisualizationData GetVegetationVisualizationData(VegetationType vegetationType)
    {
        for (int i = 0; i < vegetationVisualizationData.Length; i++)
        {
            VegetationVisualizationData data = vegetationVisualizationData[i];

            if (data.vegetationType == vegetationType)
            {
                return data;
            }
        }

        return null;
    }

    /// <summary>
    /// Draws a deployment area: the mesh spans the area's size in world units, and a border height
    /// or width of 0 means 3. The instance is raised 0.2 along its local up. The move to the centre
    /// and the shift back by half the size cancel on x and z, leaving the instance at the area's
    /// Position corner.
    /// </summary>
    public GameObject CreateDeploymentArea(DeploymentArea deploymentArea)
    {
        GameObject instance = Helpers.InstantiateToParent(deploymentAreaPrefab, gameObject);

        DeploymentAreaMesh area = instance.GetComponent<DeploymentAreaMesh>();

        GridPosition position = new GridPosition(deploymentArea.Position);
        GridSize areaSize = deploymentArea.Size;
        position.x += areaSize.x * 0.5f;
        position.y += areaSize.y * 0.5f;

        MoveInGrid(instance.transform, position);

        float areaHeight = (deploymentArea.BorderHeight == 0f) ? 3.0f : deploymentArea.BorderHeight;

        float areaWidth = (deploymentArea.BorderWidth == 0f) ? 3.0f : deploymentArea.BorderWidth;

        area.GenerateDeploymentArea(areaSize.x * gridScale, areaSize.y * gridScale, areaHeight, areaWidth);
        
        instance.transform.Translate(new Vector3(0f, 0.2f, 0f), Space.Self);
        
        // Move to cover every whole grid. Deployment area starts from between grids.
        Vector3 v3 = instance.transform.localPosition;
        v3.z -= gridScale * areaSize.y / 2.0f;
        v3.x -= gridScale * areaSize.x / 2.0f;
        instance.transform.localPosition = v3;

        return instance;
    }

    public bool IsMovingGuard()
    {
        if (guardMoveSource != null)
        {
            return true;
        }
        return false;
    }

    public void SetNewGuardType(CharacterType type)
    {
        guardNewType = type;
    }

    public void SetGuardMoveSource(BuildingModel source)
    {
        guardMoveSource = source;
    }

    /// <summary>
    /// Enters guard-move mode for the building and refreshes building visualizations; the next
    /// completed click is ignored by UpdateSelection.
    /// </summary>
    public void StartGuardMove(BuildingModel building)
    {
        startedGuardAction = true;
        SetGuardMoveSource(building);
        CreateVisualizations();
    }

    // after move or transfering a guard, show range indicators for the target buildings...
    public void CreateVisualizations()
    {
        for (int i = 0; i < buildings.Count; i++)
        {
            BuildingView b = buildings[i];
            b.CreateVisualization(false);
        }
    }

    /// <summary>
    /// Walks the given views and plays the destroyed visualisation for each one marked
    /// DestroyPending, pausing a random 30–59 ms after each; System.Random.Next excludes the upper
    /// bound. Views that are not pending cause no pause.
    /// </summary>
    IEnumerator RemoveViewObjectsPendingDestroy(IEnumerator enumerator)
    {
        float waitTime = 0;
        System.Random rand = new System.Random();
        while (enumerator.MoveNext())
        {
            BaseViewObject viewObject = (BaseViewObject)enumerator.Current;

            if (viewObject.baseModel.DestroyPending)
            {
                waitTime = rand.Next(DestroyDelayMinMillis, DestroyDelayMaxMillis) * .001f;
                viewObject.ShowDestroyedVisualisation();
                yield return new WaitForSeconds(waitTime);
            }
        }
    }

    /// <summary>
    /// Enumerates the live list, so the list must not change while the coroutine runs; List
    /// enumerators throw on modification.
    /// </summary>
    public IEnumerator RemoveCharactersPendingDestroy()
    {
        return RemoveViewObjectsPendingDestroy(characters.GetEnumerator());
    }

    public IEnumerator RemoveBuildingsPendingDestroy()
    {
        return RemoveViewObjectsPendingDestroy(buildings.GetEnumerator());
    }

    protected void SetEditMode(bool editMode)
    {
    }

    

    /// <summary>
    /// In PVP and Replay the medicine wagon's figure is hidden.
    /// </summary>
    void CreateSpecialVisualization(BuildingModel model, GameObject instance)
    {
        if( model.Type == BuildingType.MedicineWagon)
        {
            MedicineManVisibility medicine = instance.GetComponentInChildren<MedicineManVisibility>();
            if( medicine != null)
            {
                if(model.Manager.VisitMode == BaseModel.VisitMode.PVP ||
                   model.Manager.VisitMode == BaseModel.VisitMode.Replay)
                   medicine.SetMedicineManVisibile(false);
            }
        }
    }

    /// <summary>
    /// Reparents each cattle view under the town and queues waypoints along a path from its current
    /// cell to a random point inside the first deployment area. The shared path finder is reset
    /// once per call.
    /// </summary>
    public void FreeCattle(CattleView[] cattleArray)
    {
        if(cattlePathFinder == null)
        {
            cattlePathFinder = new TownPathFinder(model);
        }
        cattlePathFinder.Reset();
        GridPosition pos = model.DeploymentAreas[0].Position;
        GridSize size = model.DeploymentAreas[0].Size;
        for(int index = 0; cattleArray != null && index < cattleArray.Length; index ++)
        {
            CattleView cattle = cattleArray[index];

            cattle.gameObject.transform.parent = this.transform;

            GridPosition catGridPosition = GetWorldToGridPosition(cattle.gameObject.transform.position);
            GridPosition randomPos = pos + new GridPosition(size.x * UnityEngine.Random.value,
                                                            size.y * UnityEngine.Random.value);
            
            List<GridPosition> path = cattlePathFinder.FindPath(catGridPosition, randomPos);
            for(int j = 0; j < path.Count; j ++)
            {
                cattle.PushWaypoint(GetWorldPosition(path[j]));
            }
        }
    }
    
    /// <summary>
    /// Reparents each cart under the town before releasing it; a null array does nothing.
    /// </summary>
    public void FreeMineCarts(MineCartView[] cartArray)
    {
        for(int index = 0; cartArray != null && index < cartArray.Length; index ++)
        {
            MineCartView car = cartArray[index];

            car.gameObject.transform.parent = this.transform;
            car.FreeCart();
        }
    }
    
    /// <summary>
    /// After the optional delay, pans to the rail station's centre at the PosseEvent camera
    /// distance and time and dispatches the train; the town must have a rail station.
    /// </summary>
    public IEnumerator ShowDailyEventEnd(float delay = 0f) {

        if(delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        BuildingModel trainStation = model.GetBuilding(BuildingType.RailStation);
        Vector3 worldPosition = GetWorldPosition(trainStation.CenterPosition);

        cameraController.StartPan(worldPosition, PosseEvent.SendTrainCameraZoomDistance, PosseEvent.SendTrainCameraPanTimeSeconds);
        townRailroad.DispatchTrain();
        yield return null;
    }
}
