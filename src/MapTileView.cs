/*
 * Draws one tile of the isometric map and runs the player's interaction with it. SetModel binds a
 * MapTile and registers HandleChange, so each change of tile type rebuilds the ground sprite, the
 * position and the HUD menus that belong to the tile. DoLateUpdate keeps those menus pinned to the
 * tile's screen point and camera zoom, and starts the PVE or PVP reward coroutine once a pending
 * victory may be shown. ClickHandler opens explore, connect or attack menus. Their buttons send
 * reveal, scout, attack, connect or reset commands through GameManager. The victory flags, the
 * menu references and mapView.RewardFXTile are shared between these paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WestModel;

/**
 * Represents a View for a Tile in a isometric map. Contains logic related
 * to the interaction with the MapTile by the Gamer User.
 */
public class MapTileView : MonoBehaviour {

	/// <summary>
	/// Cloned on first access of ground by InstantiateGround, which copies the prefab's own local
	/// position onto the clone.
	/// </summary>
	public GameObject groundPrefab;
	/// <summary>
	/// Backing field for ground. It stays null until ground is first read, so the None branch of
	/// HandleChangeInternal tests this field to avoid creating a ground only to hide it.
	/// </summary>
	private GameObject ground_;
	
	/// <summary>
	/// Spawned at mapView.oilDerrickLocalPosition when an own farm or prospector is shown with a
	/// pending PVE victory. DoLateUpdate starts its animation, and LootEffectsPVE or CancelFX
	/// destroys it.
	/// </summary>
	public GameObject OilDerrickCollapsePrefab;
	public GameObject LiberatePrefab;
	/// <summary>
	/// Spawned at the PVPExplosion local offset by LootEffectsPVP and destroyed two seconds after
	/// the liberate effect is removed.
	/// </summary>
	public GameObject PVPExplosionPrefab;
	
	// A MapBag Prefab for DiamondType tiles.
	public GameObject diamondBagPrefab;
	
	/// <summary>
	/// Indexed by spawnIndex from CreateLivestockVisual, which is the raid site event's enum value
	/// minus one, or 0 for None. Each array, and the matching offset and rotation arrays, needs an
	/// entry for every index reached.
	/// </summary>
	public GameObject[] CowPrefabs;
	public GameObject[] HorsePrefabs;
	
	/// <summary>
	/// Local offset of the PVP explosion from the tile's origin.
	/// </summary>
	public Vector3 PVPExplosion = new Vector3(15, 0, -9);
	/// <summary>
	/// Passed to OilDerrickCollapse.StartAnimation when the PVE victory sequence begins.
	/// </summary>
	public float WinPveFXCollapseWait = 1;
	/// <summary>
	/// Seconds LootEffectsPVE waits before each reward stage. A stage whose pending Raid amount is
	/// zero skips its wait entirely. Steel reuses the goods wait, and cows and horses reuse the
	/// star wait.
	/// </summary>
	public float WinPveFXCoinsWait = 1.5f;
	public float WinPveFXGoodsWait = 0.5f;
	public float WinPveFXTimeWait = 0.5f;
	public float WinPveFXStarWait = 0.5f;
	public float WinPveFXCardWait = 0.5f;
	public float WinPveFXLiberateWait = 0.5f;
	public float WinPveFXSpriteChangeWait = .3f;
	public float WinPveFXEndWait = .3f;
	
	/// <summary>
	/// Waits used by LootEffectsPVP. The steel stage and the liberate step there read the PVE goods
	/// and liberate waits instead.
	/// </summary>
	public float WinPvpFXCoinsWait = 0.5f;
	public float WinPvpFXGoodsWait = 0.5f;
	public float WinPvpFXTimeWait = 0.5f;
	public float WinPvpFXStarWait = 0.5f;
	public float WinPvpFXCardWait = 0.5f;
	public float WinPvpFXLiberateWait = 0.5f;
	public float WinPvpFXSpriteChangeWait = .3f;
	public float WinPvpFXEndWait = .3f;
	
	/// <summary>
	/// Reading this property creates the hidden ground object on first use, so a read never returns
	/// null while groundPrefab is set. Callers that want it shown call SetActive(true) themselves.
	/// </summary>
	public GameObject ground{
		get{
			if(ground_== null){
				InstantiateGround();
			}
			return ground_;
		}
	}
	
	public GameObject oilDerrick;
	/// <summary>
	/// Reassigned to the clone's tk2dSprite when the ground is created, so it points at this tile's
	/// own ground afterwards.
	/// </summary>
	public tk2dSprite groundSprite;
	/// <summary>
	/// Fraction of a tile's spacing that GetOffset uses to shift a tile within its grid cell.
	/// </summary>
	public float TileOffSetScale = 0.6f;
	/// <summary>
	/// Tint for livestock while a raid site cools down. LootEffectsPVE fades from white to this
	/// color, and RestoreLivestockColor fades back.
	/// </summary>
	public static Color Sepia = new Color(245/255f, 209/255f, 161/255f);
	/// <summary>
	/// Indexed by the same spawnIndex as the livestock prefab arrays.
	/// </summary>
	public Vector3[] CowPositionOffsets;
	public Vector3[] HorsePositionOffsets;
	public Vector3[] LivestockEndRotations;

	#region csv data
	public static string GetRandomCloudSpriteName()
	{
		// Random.Range with int arguments excludes the upper bound, so n is 0 to 3 and each of the
		// four names is picked with equal chance.
		int n = UnityEngine.Random.Range(0, 4);
		switch(n)
		{
		case 0:
			return("ui_map_clouds1_small");
		case 1:
			return("ui_map_clouds2_small");
		case 2:
			return("ui_map_clouds3_small");
		case 3:
			return("ui_map_clouds4_small");
		default:
			return("ui_map_clouds1_small");
		}
	}
	#endregion

	#region Model
	/// <summary>
	/// Set by SetModel. Nearly every method dereferences it unchecked, so SetModel has to run
	/// before the tile is drawn, clicked or updated. OnDestroy alone tolerates null.
	/// </summary>
	public MapTile tileModel;
	/// <summary>
	/// Set in SetModel when this tile was the last attack target and is now owned or cooling down.
	/// DoLateUpdate clears it when the effects start. While set, it changes the sprite chosen in
	/// HandleChangeInternal, the menu's SetType and the initial livestock tint.
	/// </summary>
	private bool pendingVictoryAnimation = false;
	/// <summary>
	/// Chooses LootEffectsPVP over LootEffectsPVE, and the enemy town sprite over the enemy farm or
	/// prospector sprite while the victory is pending.
	/// </summary>
	private bool pendingVictoryAnimationIsPVP = false;
	#endregion

	#region
	/// <summary>
	/// Exists only between a pending PVE victory on an own farm or prospector and the liberate
	/// step. Its presence also gates the collapse sound.
	/// </summary>
	private GameObject oilDerrickCollapse;
	/// <summary>
	/// Kept in a field so CancelFX can remove it when the reward coroutine is stopped midway.
	/// </summary>
	private GameObject liberateEffect;
	/// <summary>
	/// HUD objects created on demand by HandleChangeInternal or ClickHandler. The first four,
	/// including the railroad menu, are destroyed and nulled by HandleChangeInternal whenever the
	/// tile type changes; the scout menu and production popup are not.
	/// </summary>
	private MapTileMenu mapTileMenu;
	private MapTileMenuUnrevealed mapTileMenuUnrevealed;
	private MapTileMenuTeaser mapTileMenuTeaser;
	private MapScoutMenu mapScoutMenu;
	private MapTileMenuRailroad mapTileMenuRailroad;
	private MapFriendlyProductionPopup friendlyProductionPopup;
	#endregion

	#region
	/// <summary>
	/// Supplies tile spacing, map offsets, prefabs, currency colors and the scout-menu and
	/// highlight services used throughout.
	/// </summary>
	private MapView mapView;
	/// <summary>
	/// Only set for Diamond tiles. The Empty branch removes it.
	/// </summary>
	private MapBag mapBag;
	#endregion
	
	private Coroutine RewardFX;
	
	void Start () {
	}

	/// <summary>
	/// Shows or hides whichever tile menus exist. The scout menu and production popup are left
	/// alone. The unrevealed-price menu is only toggled after the PVE tutorial is completed, so
	/// before that it keeps its current state.
	/// </summary>
	public void ToggleMapTileMenu(bool enabled)
	{
		if (mapTileMenu != null)
			mapTileMenu.gameObject.SetActive(enabled);
		if (mapTileMenuUnrevealed != null && tileModel.MapModel.Player.Tutorial.PVECompleted)
			mapTileMenuUnrevealed.gameObject.SetActive(enabled);
		if (mapTileMenuTeaser != null)
			mapTileMenuTeaser.gameObject.SetActive(enabled);
        if (mapTileMenuRailroad != null)
            mapTileMenuRailroad.gameObject.SetActive(enabled);
	}

	/// <summary>
	/// DoLateUpdate starts this by name, which lets CancelFX stop it by name. It plays each
	/// positive pending Raid reward in turn: coins, goods, steel, recruit time, stars, cows,
	/// horses. Then come the liberate effect, the swap to the owned ground sprite, a white-to-sepia
	/// livestock fade and cleanup. Finally it may open the posse event dialog.
	/// </summary>
	public IEnumerator LootEffectsPVE()
	{
		Vector3 animWorldPos = transform.position;
		// Reward animations start 20 units above the tile.
		animWorldPos.y += 20;
		
		CameraController camera = MapManager.instance.cameraController;
		PlayerModel player = GameManager.instance.playerModel;
		
		// The collapse object exists only for a PVE victory on an own farm or prospector, so other
		// tiles play no collapse sound.
		if (oilDerrickCollapse != null)
			AudioManager.PlayEffect(AudioManager.instance.OilDerrickCollapse);
		
		if (GameManager.instance.PendingCoins.GetAmount(RewardSource.Raid) > 0)
		{
			yield return new WaitForSeconds(WinPveFXCoinsWait);
			Helpers.AnimatePendingBonus(camera, animWorldPos, GameManager.instance.PendingCoins.GetAmount(RewardSource.Raid), RewardType.Coins);
			TownManager.instance.townView.hud.UpdateHUD();
		}
		// Each pool is cleared for the Raid source even when its stage was skipped, so no leftover
		// Raid amount is replayed after a later victory.
		GameManager.instance.PendingCoins.Clear(RewardSource.Raid);
				
		if (GameManager.instance.PendingGoods.GetAmount(RewardSource.Raid) > 0)
		{
			yield return new WaitForSeconds(WinPveFXGoodsWait);
			Helpers.AnimatePendingBonus(camera, animWorldPos, GameManager.instance.PendingGoods.GetAmount(RewardSource.Raid), RewardType.Goods);
			TownManager.instance.townView.hud.UpdateHUD();
		}
		GameManager.instance.PendingGoods.Clear(RewardSource.Raid);
		
		// Steel is only animated once the steel currency is unlocked. Otherwise the pending steel
		// is still cleared below without any animation.
		if (GameManager.instance.PendingSteel.GetAmount(RewardSource.Raid) > 0 
			&& player.IsCurrencyUnlocked(CurrencyType.Steel))
		{
			yield return new WaitForSeconds(WinPveFXGoodsWait);
			Helpers.AnimatePendingBonus(camera, animWorldPos, GameManager.instance.PendingSteel.GetAmount(RewardSource.Raid), RewardType.Steel);
			TownManager.instance.townView.hud.UpdateHUD();
		}
		GameManager.instance.PendingSteel.Clear(RewardSource.Raid);
		
		if (GameManager.instance.PendingRecruitTime.GetAmount(RewardSource.Raid) > 0)
		{
			yield return new WaitForSeconds(WinPveFXTimeWait);
			Helpers.AnimatePendingBonus(camera, animWorldPos, GameManager.instance.PendingRecruitTime.GetAmount(RewardSource.Raid), RewardType.RecruitTime);
			TownManager.instance.townView.hud.UpdateHUD();
		}
		GameManager.instance.PendingRecruitTime.Clear(RewardSource.Raid);
		
		if (GameManager.instance.PendingStars.GetAmount(RewardSource.Raid) > 0)
		{
			yield return new WaitForSeconds(WinPveFXStarWait);
			// The star animation passes RewardAnimationReady instead of refreshing the HUD here,
			// so the refresh waits for that callback to report ready.
			Helpers.AnimatePendingBonus(camera, animWorldPos, GameManager.instance.PendingStars.GetAmount(RewardSource.Raid), RewardType.Star, RewardAnimationReady);
		}
		GameManager.instance.PendingStars.Clear(RewardSource.Raid);

		if (GameManager.instance.PendingCows.GetAmount(RewardSource.Raid) > 0)
		{
			yield return new WaitForSeconds(WinPveFXStarWait);
			Helpers.AnimatePendingBonus(camera, animWorldPos, GameManager.instance.PendingCows.GetAmount(RewardSource.Raid), RewardType.Cow);
			TownManager.instance.townView.hud.UpdateHUD();
		}
		GameManager.instance.PendingCows.Clear(RewardSource.Raid);

		if (GameManager.instance.PendingHorses.GetAmount(RewardSource.Raid) > 0)
		{
			yield return new WaitForSeconds(WinPveFXStarWait);
			Helpers.AnimatePendingBonus(camera, animWorldPos, GameManager.instance.PendingHorses.GetAmount(RewardSource.Raid), RewardType.Horse);
			TownManager.instance.townView.hud.UpdateHUD();
		}
		GameManager.instance.PendingHorses.Clear(RewardSource.Raid);
		
		yield return new WaitForSeconds(WinPveFXLiberateWait);
		
		liberateEffect = Helpers.InstantiateToParent(LiberatePrefab, gameObject);
		// The derrick is removed in the same step that the liberate effect appears.
		if (oilDerrickCollapse != null)
			Destroy(oilDerrickCollapse.gameObject);

		yield return new WaitForSeconds(WinPveFXSpriteChangeWait);
		
		// The model already holds the owned type, so this replaces the enemy sprite that
		// HandleChangeInternal showed while the victory was pending.
		groundSprite.SetSprite(GetGroundSpriteName());
		if (cattleIconMaterial != null)
		{
			// t grows by half of each frame's deltaTime, so the fade lasts about two seconds. At
			// 60 frames per second each frame adds about 0.0083, giving roughly 120 frames.
			float t = 0;
			while (t < 1) {
				Color newColor = Color.Lerp(Color.white, Sepia, t);
				cattleIconMaterial.color = newColor;
				// The menu's icon is tinted with the same color so it stays in step with the
				// livestock.
				if (mapTileMenu != null && mapTileMenu.gameObject.activeSelf)
				{
					mapTileMenu.SetColor(tileModel, newColor);
				}
				// Yielding 0 resumes the loop on the next frame.
				yield return 0;
				t += Time.deltaTime * 0.5f;
			}
		}
		
		yield return new WaitForSeconds(WinPveFXEndWait);
		
		Destroy(liberateEffect.gameObject);
		// Clears the marker that DoLateUpdate set when this sequence started.
		mapView.RewardFXTile = null;
		
		DailyEventModel eventModel = GameManager.instance.playerModel.DailyEventModel;
		// After the rewards, the posse event dialog opens only when the player has enough daily
		// event resource, no tutorial is running and the dialog is not already open.
		if (eventModel != null && 
			eventModel.HasPlayerEnoughDailyEventResource() &&
			!TutorialLogic.instance.Running &&
			!TownManager.instance.townView.hud.PosseEventDialog.isOpen)
		{
			TownManager.instance.townView.hud.PosseEventDialog.Open();
		}
	}
	
	/// <summary>
	/// Callback for the star animation. The HUD is refreshed only when it reports ready; false
	/// leaves the HUD as it is.
	/// </summary>
	private void RewardAnimationReady(bool ready)
	{
		if (ready)
		{
			TownManager.instance.townView.hud.UpdateHUD();
		}
	}
	
	/// <summary>
	/// PVP counterpart of LootEffectsPVE. Here each pool is cleared inside its own stage, so a pool
	/// whose amount is not positive is left untouched. There are no cow or horse stages and no
	/// livestock fade. An explosion plays beside the liberate effect and outlives it by two
	/// seconds.
	/// </summary>
	public IEnumerator LootEffectsPVP()
	{
		Vector3 animWorldPos = transform.position;
		animWorldPos.y += 20;
		
		CameraController camera = MapManager.instance.cameraController;
		PlayerModel player = GameManager.instance.playerModel;
		
		if (GameManager.instance.PendingCoins.GetAmount(RewardSource.Raid) > 0)
		{
			yield return new WaitForSeconds(WinPvpFXCoinsWait);
			Helpers.AnimatePendingBonus(camera, animWorldPos, GameManager.instance.PendingCoins.GetAmount(RewardSource.Raid), RewardType.Coins);
			GameManager.instance.PendingCoins.Clear(RewardSource.Raid);
			TownManager.instance.townView.hud.UpdateHUD();
		}
				
		if (GameManager.instance.PendingGoods.GetAmount(RewardSource.Raid) > 0)
		{
			yield return new WaitForSeconds(WinPvpFXGoodsWait);
			Helpers.AnimatePendingBonus(camera, animWorldPos, GameManager.instance.PendingGoods.GetAmount(RewardSource.Raid), RewardType.Goods);
			GameManager.instance.PendingGoods.Clear(RewardSource.Raid);
			TownManager.instance.townView.hud.UpdateHUD();
		}
		
		// With steel locked, a positive steel amount is cleared at once, with no wait and no
		// animation.
		if (GameManager.instance.PendingSteel.GetAmount(RewardSource.Raid) > 0)
		{
			if (player.IsCurrencyUnlocked(CurrencyType.Steel))
			{
				yield return new WaitForSeconds(WinPveFXGoodsWait);
				Helpers.AnimatePendingBonus(camera, animWorldPos, GameManager.instance.PendingSteel.GetAmount(RewardSource.Raid), RewardType.Steel);
				GameManager.instance.PendingSteel.Clear(RewardSource.Raid);
				TownManager.instance.townView.hud.UpdateHUD();
			}
			else
			{
				GameManager.instance.PendingSteel.Clear(RewardSource.Raid);
			}
		}
		
		if (GameManager.instance.PendingRecruitTime.GetAmount(RewardSource.Raid) > 0)
		{
			yield return new WaitForSeconds(WinPvpFXTimeWait);
			Helpers.AnimatePendingBonus(camera, animWorldPos, GameManager.instance.PendingRecruitTime.GetAmount(RewardSource.Raid), RewardType.RecruitTime);
			GameManager.instance.PendingRecruitTime.Clear(RewardSource.Raid);
			TownManager.instance.townView.hud.UpdateHUD();
		}
		
		if (GameManager.instance.PendingStars.GetAmount(RewardSource.Raid) > 0)
		{
			yield return new WaitForSeconds(WinPvpFXStarWait);
			Helpers.AnimatePendingBonus(camera, animWorldPos, GameManager.instance.PendingStars.GetAmount(RewardSource.Raid), RewardType.Star, RewardAnimationReady);
			GameManager.instance.PendingStars.Clear(RewardSource.Raid);
		}
		
		yield return new WaitForSeconds(WinPveFXLiberateWait);
		
		GameObject explosion = Helpers.InstantiateToParent(PVPExplosionPrefab, gameObject);
		// Placed at the configurable PVPExplosion offset rather than the prefab's own position.
		explosion.transform.localPosition = PVPExplosion;
		liberateEffect = Helpers.InstantiateToParent(LiberatePrefab, gameObject);
		
		yield return new WaitForSeconds(WinPvpFXSpriteChangeWait);
		
		groundSprite.SetSprite(GetGroundSpriteName());
		
		yield return new WaitForSeconds(WinPvpFXEndWait);
		
		Destroy(liberateEffect.gameObject);

			
		// The explosion stays two seconds after the liberate effect is gone.
		yield return new WaitForSeconds(2f);
		
		Destroy(explosion.gameObject);
		mapView.RewardFXTile = null;
	}
	
	/// <summary>
	/// Stops both reward coroutines by name, which only works because DoLateUpdate started them
	/// with the string overload. It removes the effect objects, restores the sprite for the current
	/// model type and clears RewardFXTile. Pending reward pools are not cleared here.
	/// </summary>
	public void CancelFX()
	{
		StopCoroutine("LootEffectsPVP");
		StopCoroutine("LootEffectsPVE");
		if (liberateEffect != null)
			Destroy(liberateEffect.gameObject);
		if (oilDerrickCollapse != null)
			Destroy(oilDerrickCollapse.gameObject);
		groundSprite.SetSprite(GetGroundSpriteName());
		mapView.RewardFXTile = null;
	}
	
    public void DoLateUpdate() {
		// ReferenceEquals ignores Unity's overloaded null check, so a menu that was destroyed but
		// not yet nulled still counts here. The per-menu branches below use the overloaded != null
		// and skip such menus.
		bool isTileMenuContainerChildActive = false;
		if (!object.ReferenceEquals(mapTileMenu, null) || !object.ReferenceEquals(mapTileMenuUnrevealed, null) || !object.ReferenceEquals(mapTileMenuTeaser, null)
			|| !object.ReferenceEquals(mapScoutMenu, null) || !object.ReferenceEquals(friendlyProductionPopup, null) || !object.ReferenceEquals(mapTileMenuRailroad, null)
			|| pendingVictoryAnimation)
			isTileMenuContainerChildActive = true;
		
		// Nothing runs without a tile menu reference or a pending victory, or when no MapManager
		// exists.
		if (isTileMenuContainerChildActive && MapManager.instance != null) {
			// Only fires when the loading screen is gone, rewards have been granted, the card
			// reward is closed and a victory is pending.
			if (CanShowPendingRewardsAnimation())
			{
				ground.SetActive(true);

				// Cleared before starting the coroutine so the sequence starts only once, even
				// though this method runs again later.
				pendingVictoryAnimation = false;
                if (pendingVictoryAnimationIsPVP)
                    StartCoroutine("LootEffectsPVP");
                else {
                    // start collapse
                    if (oilDerrickCollapse != null) {
                        OilDerrickCollapse oilDerrickCollapseScript = oilDerrickCollapse.GetComponent<OilDerrickCollapse>();
                        oilDerrickCollapseScript.StartAnimation(WinPveFXCollapseWait);
                    }
					StartCoroutine("LootEffectsPVE");
					
				}
				// Records this tile as the one playing reward effects. The coroutines and CancelFX
				// clear it.
				mapView.RewardFXTile = this;
			}
			
			if (MapManager.instance.mapActive && mapTileMenu != null) {
				SetMapTileMenuTransform(mapTileMenu.gameObject);
				
			// For an opened raid site, the cooldown timer is refreshed while cooldown remains.
			// When the cooldown is 0 but the level label still reads "?", the timer is refreshed
			// once more and the livestock fades back from sepia to white.
			if(tileModel.TileType == MapTileType.RaidSite
				&& tileModel.Opened
				&& mapTileMenu.LevelParent != null)
			{
				long raidSiteCoolDownLeft = tileModel.GetRaidSiteCoolDownLeft();
				if (raidSiteCoolDownLeft > 0 || (raidSiteCoolDownLeft == 0 && mapTileMenu.LevelLabel.text=="?"))
				{
					mapTileMenu.UpdateCoolDownTimer (tileModel);
					if (raidSiteCoolDownLeft == 0)
					{
						StartCoroutine(RestoreLivestockColor());
					}
				}
			}
			}
			
			if (MapManager.instance.mapActive && mapTileMenuUnrevealed != null)
				SetMapTileMenuTransform(mapTileMenuUnrevealed.gameObject);
			
			if (MapManager.instance.mapActive && mapTileMenuTeaser != null)
			{
				// The teaser follows the tile like the other menus, and it also fades with
				// distance from the screen center.
				Vector3 pos = this.gameObject.transform.position;
				Vector3 screenPosition = MapManager.instance.cameraController.GetScreenPosition(pos);
				Transform t = mapTileMenuTeaser.gameObject.transform;
				if (t.localPosition != screenPosition)
					t.localPosition = screenPosition;
				
				// The center is built with a negative y and divided by the pixel ratio so it is in
				// the same coordinate space as the value GetScreenPosition returns.
				Vector3 center = new Vector3(Screen.width * 0.5f, -(Screen.height * 0.5f), 0);
				center /= Helpers.GetPixelRatio();
				
				float dist = Vector3.Distance(center, screenPosition);
				// InverseLerp from half the screen width down to 0 gives alpha 1 at the center and
				// 0 at half a screen width away or further. With a width of 1024 and a distance of
				// 256, alpha is 0.5.
				float val = Mathf.InverseLerp(Screen.width * 0.5f, 0, dist);
				
				mapTileMenuTeaser.text.alpha = val;
				
				float z = MapManager.instance.cameraController.GetWorldZoom();
				if (t.localScale.x != z)
					t.localScale = new Vector3(z, z, 1);
			}
			
			if (MapManager.instance.mapActive && mapScoutMenu != null)
				SetMapTileMenuTransform(mapScoutMenu.gameObject);
			
			if (MapManager.instance.mapActive && friendlyProductionPopup != null)
			{
				SetMapTileMenuTransform(friendlyProductionPopup.gameObject);
				// The production popup sits 20 units below the tile's screen point.
				friendlyProductionPopup.transform.localPosition = new Vector3(
					friendlyProductionPopup.transform.localPosition.x,
					friendlyProductionPopup.transform.localPosition.y - 20,
					friendlyProductionPopup.transform.localPosition.z);
			}
			
			if (MapManager.instance.mapActive && mapTileMenuRailroad != null)
			{
				SetMapTileMenuTransform(mapTileMenuRailroad.gameObject);
			}
		}
		
		// One-shot flag set when ClickHandler opens an attack scout menu. The camera is fitted to
		// the menu background here, in this later pass, and mapScoutMenu must still exist when it
		// runs.
		if (updateCameraPosition)
		{
			updateCameraPosition = false;
			MapManager.instance.cameraController.AdjustToFitUI(mapScoutMenu.BG.gameObject, TownManager.instance.townView.hud.hudCamera);
		}
	}

	/// <summary>
	/// Moves a HUD menu to the tile's screen position and scales x and y by the camera's world
	/// zoom. Each value is written only when it differs from the current one.
	/// </summary>
	void SetMapTileMenuTransform(GameObject mapMenuObject) {
		Vector3 pos = this.gameObject.transform.position;
		Vector3 screenPosition = MapManager.instance.cameraController.GetScreenPosition(pos);
		Transform t = mapMenuObject.transform;
		if (t.localPosition != screenPosition)
			t.localPosition = screenPosition;
		float z = MapManager.instance.cameraController.GetWorldZoom();
		if (t.localScale.x != z)
			t.localScale = new Vector3(z, z, 1);
	}

	/// <summary>
	/// Consumed and reset by DoLateUpdate.
	/// </summary>
	private bool updateCameraPosition = false;
	
	/// <summary>
	/// Turns a fractional location into a shift within the cell: (0.5 - frac) * TileOffSetScale *
	/// tileSpacing. For pos 3.25, scale 0.6 and spacing 10, frac is 0.25 and the result is 1.5. A
	/// frac of 0.5 gives 0. The int cast truncates toward zero, so a negative pos gives a negative
	/// frac.
	/// </summary>
	public float GetOffset(float pos) {
		float value = pos - ((int)pos);
		return (0.5f - value) * TileOffSetScale * mapView.tileSpacing;
	}
	
    /// <summary>
    /// Binds the model and view and registers HandleChange for later type changes. It then checks
    /// whether this tile should play a pending victory. Finally it renders once through
    /// HandleChange with identical types, so no existing menu is destroyed.
    /// </summary>
    public void SetModel(MapTile model, MapView mapView) {
		tileModel = model;
		this.mapView = mapView;
		tileModel.SetTileTypeChangeHandler(HandleChange);
		
		GameManager gm = GameManager.instance;
		// A victory is pending when this tile's coordinates match the last attack target, that
		// target was a farm, prospector, player opponent or raid site, and the tile is now an own
		// farm or prospector or a raid site still cooling down.
		if (gm != null && gm.LastAttackTargetX == tileModel.GetX() && gm.LastAttackTargetY == tileModel.GetY()
			&& (gm.LastAttackTargetType == MapTileType.Farm
					|| gm.LastAttackTargetType == MapTileType.Prospector
					|| gm.LastAttackTargetType == MapTileType.PlayerOpponent 
					|| gm.LastAttackTargetType == MapTileType.RaidSite))
		{
			if (tileModel.TileType == MapTileType.OwnFarm ||
				tileModel.TileType == MapTileType.OwnProspector ||
				(tileModel.TileType == MapTileType.RaidSite && tileModel.GetRaidSiteCoolDownLeft() > 0)
			)
			{
				pendingVictoryAnimationIsPVP = (gm.LastAttackTargetType == MapTileType.PlayerOpponent);
				// Resetting the target type means a later SetModel on the same tile does not
				// replay the victory.
				gm.LastAttackTargetType = MapTileType.None;
				pendingVictoryAnimation = true;
				Debug.Log("SetModel pending victory="+pendingVictoryAnimation);
			}
		}
		
		// The -1 coordinates are not read by HandleChange. Passing the same type twice keeps
		// existing menus and only refreshes them.
		HandleChange(MapTileType.None, MapTileType.None, -1, -1);
	}
	
	/// <summary>
	/// Clones mapView's derrick prefab under the tile at mapView's derrick position and keeps it so
	/// HandleChangeInternal can remove it once the tile is no longer an enemy farm or prospector.
	/// </summary>
	public void InstantiateOilDerrick()
	{
		GameObject oil = Helpers.InstantiateToParent(mapView.oilDerrickPrefab, gameObject);
		oil.transform.localPosition = mapView.oilDerrickLocalPosition;
		oilDerrick = oil;
	}
	
	/// <summary>
	/// Shows a railroad node at its plain grid position, without the sub-cell offset. For grid x 4,
	/// spacing 10 and offSetX 20, local x becomes 20.
	/// </summary>
	public void DrawRailroadNode()
	{
		ground.SetActive(true);
		groundSprite.SetSprite(GetGroundSpriteName());
		Vector3 p = transform.localPosition;
		p.x = tileModel.GetX() * mapView.tileSpacing - mapView.offSetX;
		p.z = tileModel.GetY() * mapView.tileSpacing - mapView.offSetY;
		transform.localPosition = p;
	}

    /// <summary>
    /// Player-model change handler, removed in OnDestroy. "currency" recolors the reveal price of
    /// an unrevealed tile, and "language" re-localizes the teaser's pony-level text.
    /// </summary>
    public void HandlePlayerChange(BaseModel.ModelObject model, string changed, System.Object args) {
		if (changed == "currency") {
			if (tileModel.TileType == MapTileType.Unrevealed && mapTileMenuUnrevealed != null) {
				int price = GameManager.instance.gameEconomyData.MapData.GetMapLevelData(tileModel.PonyExpressLevel).RevealCostGold;
				mapTileMenuUnrevealed.price.text = Helpers.FormatNumber(price);
				mapTileMenuUnrevealed.price.color = mapView.CurrencyColor;
				// The alert color is used only when the price exceeds the coin balance. A price
				// equal to the balance keeps the normal color.
				if (price > GameManager.instance.playerModel.GetCurrency(CurrencyType.Coins).Value) {
					mapTileMenuUnrevealed.price.color = mapView.CurrencyAlertColor;
				}
			}
		}
		if (changed == "language") {
			if (mapTileMenuTeaser != null)	{
				mapTileMenuTeaser.text.text = LocalizationManager.GetText("LOC_PONYEXPRESS_LEVEL_NEEDED", tileModel.PonyExpressLevel);
			}
		}
	}
	
    /// <summary>
    /// Re-renders with the unchanged type when the pony level, PVP or railroad state of the map
    /// changes. Existing menus are kept, and missing ones may now be created.
    /// </summary>
    public void HandleMapChange(BaseModel.ModelObject model, string changed, System.Object args) {
		if (changed == "ponyLevel" || changed == "pvp" || changed == "railroad") {
			HandleChange(tileModel.TileType, tileModel.TileType, -1, -1);
		}
	}
	
	/// <summary>
	/// Removes the three handlers this view is attached to. It returns early when SetModel never
	/// ran, since there is nothing to detach.
	/// </summary>
	public void OnDestroy() {
		if (tileModel == null)
			return;
		
		tileModel.MapModel.Changed -= HandleMapChange;
		GameManager.instance.playerModel.Changed -= HandlePlayerChange;
		tileModel.SetTileTypeChangeHandler(null);
	}
	
	/// <summary>
	/// True when any of the eight neighbours is unrevealed. GetTileType treats out-of-map cells as
	/// unrevealed, so every tile on the map's edge counts as on the border.
	/// </summary>
	public bool OnTheCloudBorder(){
		if(GetTileType(tileModel.GetX()+1, tileModel.GetY()+1) == MapTileType.Unrevealed ||
			GetTileType(tileModel.GetX(), tileModel.GetY()+1) == MapTileType.Unrevealed ||
				GetTileType(tileModel.GetX()+1, tileModel.GetY()) == MapTileType.Unrevealed ||
					GetTileType(tileModel.GetX()-1, tileModel.GetY()-1) == MapTileType.Unrevealed ||
						GetTileType(tileModel.GetX()-1, tileModel.GetY()) == MapTileType.Unrevealed ||
							GetTileType(tileModel.GetX(), tileModel.GetY()-1) == MapTileType.Unrevealed ||
								GetTileType(tileModel.GetX()-1, tileModel.GetY()+1) == MapTileType.Unrevealed ||
									GetTileType(tileModel.GetX()+1, tileModel.GetY()-1) == MapTileType.Unrevealed
		){
			return true;
		}
		return false;
	}
	
	public MapTileType GetTileType(int x, int y){
		// Coordinates outside 0..SizeX-1 or 0..SizeY-1 are reported as Unrevealed instead of being
		// looked up.
		if(x<0 || y<0 || x >= tileModel.MapModel.SizeX || y >= tileModel.MapModel.SizeY) return MapTileType.Unrevealed;
		return tileModel.MapModel.GetTile(x,y).TileType;
	}
	
	/// <summary>
	/// Only enemy farms and prospectors carry an oil derrick.
	/// </summary>
	public bool IsOilDerrickType()
	{
		return (tileModel.TileType == MapTileType.Farm ||
				tileModel.TileType == MapTileType.Prospector);
	}
	
	/// <summary>
	/// Maps a tile type to its ground sprite name. Any type not listed returns an empty string.
	/// </summary>
	private string GetGroundSpriteName(MapTileType type) {
		
		if(type == MapTileType.DeadOrAlive){
			return "map_dead_or_alive_camp";
		}
		if(type == MapTileType.Farm){
			return "map_farm_enemy";
		}
		if(type == MapTileType.Prospector){
			return "map_prospector_enemy";
		}
		if(type == MapTileType.Saloon){
			return "map_prospector_enemy";
		}
		if(type == MapTileType.PlayerOpponent){
			return "map_enemy_town";
		}
		if(type == MapTileType.Home){
			return "map_player_town";
		}
		if(type == MapTileType.OwnFarm){
			return "map_farm_friendly";
		}
		if(type == MapTileType.OwnProspector){
			return "map_prosepector_friendly";
		}
		if(type == MapTileType.OwnSaloon){
			return "map_friendly_saloon";
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Builds a prefix from the railroad type plus the state suffix from GetNodeState, for example
	/// "map_trainnode_opened". A tile with no railroad type gives an empty string.
	/// </summary>
	private string GetRailroadSpriteName(MapTile tileModel) {
        string spriteName = string.Empty;
		if (tileModel.RailroadType == MapRailroadType.RaidSite)
        {
            spriteName = "map_missionnode_";
            spriteName += GetNodeState(tileModel);
        }
		else if (tileModel.RailroadType == MapRailroadType.Railroad)
        {
            spriteName = "map_trainnode_";
            spriteName += GetNodeState(tileModel);
        }
        return spriteName;
	}

    /// <summary>
    /// On a revealed node, opened gives "opened" and connectable gives "available". For an
    /// unrevealed or None tile, both checks are skipped and it goes straight to the reward-based
    /// choice. A node with a livestock reward picks its suffix from the latest event at the current
    /// UTC time. Otherwise the result is plain "unavailable".
    /// </summary>
    private string GetNodeState(MapTile tileModel)
    { 
         if ((tileModel.TileType != MapTileType.None
             && tileModel.TileType != MapTileType.Unrevealed)){
             if (tileModel.Opened)
             {
                 return "opened";
             }
             bool canConnect = tileModel.MapModel.Railroad.CanConnectRailroad(tileModel.GetX(), tileModel.GetY());
             if (canConnect)
             {
                 // Connectable
                 return "available";
             }
             // Not connectable yet
             RailroadTreeNode node = tileModel.MapModel.Railroad.FindByCoordinates(tileModel.GetX(), tileModel.GetY());
             if (node != null
                 &&  node.Value != null 
                 && node.Value.RewardType != LivestockType.None)
             {
                 // Get the currently available event
                 GameEconomyData gameconomyData = GameManager.instance.gameEconomyData;
                 long utcTimeStampMs = GameManager.instance.UtcTimeStamp;
                 // Unlike CreateLivestockVisual, which looks up the event at the player's or
                 // posse's timestamp, this uses GameManager's current UTC timestamp.
                 RaidSiteType type =gameconomyData.PosseEventData.GetLatestEvent(utcTimeStampMs).RaidSiteType;
                 if (type == RaidSiteType.CattleBattle)
                 {
                    // During a cattle battle the suffix names the livestock in lower case, such as
                    // "unavailable_horse". Under any other event a cow gives "unavailable_gold"
                    // and any other reward gives "unavailable_gem".
                    return "unavailable_" + node.Value.RewardType.ToString().ToLower();
                 }
                 else if (node.Value.RewardType.ToString().ToLower() == "cow")
                 {
                    return "unavailable_gold";
                 }
                 else
                 { 
                    return "unavailable_gem";
                 }
             }
             // Normal RR node
             return "unavailable";
         }
        // Same reward-based choice as above, reached for unrevealed or None tiles.
        RailroadTreeNode node2 = tileModel.MapModel.Railroad.FindByCoordinates(tileModel.GetX(), tileModel.GetY());
        if (node2 != null
            && node2.Value != null 
            && node2.Value.RewardType != LivestockType.None)
        {
            // Get the currently available event
            GameEconomyData gameconomyData = GameManager.instance.gameEconomyData;
            long utcTimeStampMs = GameManager.instance.UtcTimeStamp;
            RaidSiteType type =gameconomyData.PosseEventData.GetLatestEvent(utcTimeStampMs).RaidSiteType;
            if (type == RaidSiteType.CattleBattle)
            {
                return "unavailable_" + node2.Value.RewardType.ToString().ToLower();
            }
            else if (node2.Value.RewardType.ToString().ToLower() == "cow")
            {
                return "unavailable_gold";
            }
            else
            { 
                return "unavailable_gem";
            }
        }
        // Normal RR node
        return "unavailable";
    }
	
	/// <summary>
	/// Non-home railroad nodes use a railroad sprite only while mapView says the node should be
	/// teased. Every other tile uses the sprite for its own type.
	/// </summary>
	private string GetGroundSpriteName() {
		if (tileModel.RailroadType != MapRailroadType.None 
			&& tileModel.TileType != MapTileType.Home)
		{
			RailroadTreeNode node = tileModel.MapModel.Railroad.FindByCoordinates(tileModel.GetX(), tileModel.GetY());
			if (node != null && mapView.ShouldTeaseRailroadNode(node))
			{
				return GetRailroadSpriteName(tileModel);
			}
		}
		return GetGroundSpriteName(tileModel.TileType);
	}
	
	/// <summary>
	/// Swaps in the selected sprite while the connect menu is open. ResetHighlight restores the
	/// normal one from the model.
	/// </summary>
	public void HighlightSelectedRailroadNode()
	{
		if (tileModel.RailroadType == MapRailroadType.RaidSite)
		{
			groundSprite.SetSprite("map_missionnode_selected");
		}
		else if (tileModel.RailroadType == MapRailroadType.Railroad)
		{
			groundSprite.SetSprite("map_trainnode_selected");
		}
	}
	
	public void ResetHighlight()
	{
		groundSprite.SetSprite(GetGroundSpriteName());
	}
	
	/// <summary>
	/// Renders the tile after a reveal. oldType is passed as Unrevealed, so when the type now
	/// differs the existing menus, such as the price menu, are destroyed. It skips HandleChange's
	/// PonyComing check, and HandleChangeInternal clears that flag.
	/// </summary>
	public void RevealTile()
	{
		if (tileModel.TileType != MapTileType.Unrevealed)
		{
			try
			{
				// A failure is logged with the tile and railroad types and whether the opponent
				// and raid-site info are present, so the tutorial and derrick steps below still
				// run.
				HandleChangeInternal(tileModel.TileType, MapTileType.Unrevealed);
			}
			catch (Exception ex)
			{
				string innerMsg = string.Empty;
				if (ex.InnerException != null)
					innerMsg = ex.InnerException.Message;
				
				string po = "Not null";
				if (tileModel.PlayerOpponent == null)
					po = "Null";
				
				string ri = "Not null";
				if (tileModel.RaidSiteInfo == null)
					ri = "Null";
				
				Debug.LogError("Error Handling Tile Change 1 TileType:" + tileModel.TileType + " RRtype:" + tileModel.RailroadType + " e:" + ex.Message + " ie:" + innerMsg + " PO:" + po + " RI:" + ri);
			}

			if (tileModel.PlayerOpponent != null)
			{
				// The first revealed opponent tile starts the PVP introduction tutorial.
				if (!tileModel.MapModel.Player.Tutorial.PVPIntroduced)
					TutorialLogic.instance.Run("IntroducePVP");
			}
			if (IsOilDerrickType())
				InstantiateOilDerrick();
		}
	}

    /// <summary>
    /// Model changes are ignored while PonyComing is set. Exceptions from rendering are caught and
    /// logged with both types and the null state of the opponent and raid-site info.
    /// </summary>
    private void HandleChange(MapTileType type, MapTileType oldType, int x, int y) {

		if(tileModel.PonyComing){
			return;
		}

        try
        {
            HandleChangeInternal(type, oldType);
        }
        catch (Exception ex)
        {
            string innerMsg = string.Empty;
            if (ex.InnerException != null)
                innerMsg = ex.InnerException.Message;

            string po = "Not null";
            if (tileModel.PlayerOpponent == null)
                po = "Null";

            string ri = "Not null";
            if (tileModel.RaidSiteInfo == null)
                ri = "Null";

            Debug.LogError("Error Handling Tile Change 2 TileType:" + tileModel.TileType + " NewType:" + type + " oldtype:" + oldType + " RRtype:" + tileModel.RailroadType + " e:" + ex.Message + " ie:" + innerMsg + " PO:" + po + " RI:" + ri);
        }
    }

    /// <summary>
    /// Main render step. It clears PonyComing, removes a derrick that no longer fits the type, and
    /// destroys the four tile menus if the type changed. A type branch then sets ground visibility,
    /// sprite, position and menu. A railroad pass can then override sprite and position. Last, the
    /// GameObject is renamed after the tile's state.
    /// </summary>
    private void HandleChangeInternal(MapTileType type, MapTileType oldType)
    {
        tileModel.PonyComing = false;
        if (!IsOilDerrickType() && oilDerrick != null)
            Destroy(oilDerrick.gameObject);

        if (type != oldType)
        {
            if (mapTileMenu != null)
            {
                Destroy(mapTileMenu.gameObject);
                mapTileMenu = null;
            }
            if (mapTileMenuUnrevealed != null)
            {
                Destroy(mapTileMenuUnrevealed.gameObject);
                mapTileMenuUnrevealed = null;
            }
            if (mapTileMenuTeaser != null)
            {
                Destroy(mapTileMenuTeaser.gameObject);
                mapTileMenuTeaser = null;
            }
            if (mapTileMenuRailroad != null)
            {
                Destroy(mapTileMenuRailroad.gameObject);
                mapTileMenuRailroad = null;
            }
        }

        // Enemy PVE and PVP tiles are placed with the sub-cell offset from LocX and LocY.
        if (tileModel.IsPVE() || tileModel.IsPVP())
        {
            ground.SetActive(true);
            groundSprite.SetSprite(GetGroundSpriteName());

            Vector3 p = transform.localPosition;
            p.x = tileModel.GetX() * mapView.tileSpacing - mapView.offSetX + GetOffset(tileModel.LocX);
            p.z = tileModel.GetY() * mapView.tileSpacing - mapView.offSetY + GetOffset(tileModel.LocY);
            transform.localPosition = p;

            // A menu is created only if none exists and the map HUD is present. SetType receives
            // the pending-victory flag.
            if (mapTileMenu == null
                && MapManager.instance != null
                && MapManager.instance.hud != null)
            {
                mapTileMenu = MapManager.instance.hud.CreateMapTileMenuNormal();
                mapTileMenu.SetType(tileModel, pendingVictoryAnimation);
                mapTileMenu.SetListener(ClickHandler);
            }
            
            // Opponent tiles show the opponent's name and level and whether a new opponent may be
            // requested. Other tiles show the tile level.
            if (tileModel.PlayerOpponent != null) {
                mapTileMenu.SetName(tileModel.PlayerOpponent.Name);
                mapTileMenu.LevelLabel.text = tileModel.PlayerOpponent.Level.ToString();
                mapTileMenu.SetOpponentAvailable(this.CanGetNewOpponent());
            } else {
                mapTileMenu.LevelLabel.text = tileModel.Level.ToString();
            }

            // PVE missions have a particular menu layout. Overwrite any PVP names and Levels with the Mission Name and Display Level again
            if (tileModel.TileType != MapTileType.PlayerOpponent && !string.IsNullOrEmpty(tileModel.MissionId))
            {
                GameEconomyData gameEconomyData = GameManager.instance.gameEconomyData;
                PVEMission mission = gameEconomyData.GetPVEMission(tileModel.MissionId);
                if (mission != null && mission.Name != null)
                {
                    mapTileMenu.SetName(mission.Name);
                }
            }
        }
        else if (tileModel.TileType == MapTileType.Empty)
        {
            // Empty tiles hide the ground, snap to the plain grid position and drop any diamond
            // bag.
            ground.SetActive(false);

            Vector3 p = transform.localPosition;
            p.x = tileModel.GetX() * mapView.tileSpacing - mapView.offSetX;
            p.z = tileModel.GetY() * mapView.tileSpacing - mapView.offSetY;
            transform.localPosition = p;

            if (mapBag != null)
                Destroy(mapBag.gameObject);
            mapBag = null;
        }
        else if (tileModel.TileType == MapTileType.Diamond)
        {
            ground.SetActive(false);

            // The bag is created only once. Position, including a y of 0.12, is set only at
            // creation.
            if (mapBag == null)
            {
                GameObject mapBagObj = Helpers.InstantiateToParent(diamondBagPrefab, gameObject);
                MapBag mapBag = mapBagObj.GetComponent<MapBag>();
                this.mapBag = mapBag;

                Vector3 p = this.transform.localPosition;
                p.y = 0.12f;
                p.x = tileModel.GetX() * mapView.tileSpacing - mapView.offSetX;
                p.z = tileModel.GetY() * mapView.tileSpacing - mapView.offSetY;
                this.transform.localPosition = p;
            }

            if (mapTileMenu == null && MapManager.instance != null && MapManager.instance.hud != null)
            {
                mapTileMenu = MapManager.instance.hud.CreateMapTileMenuDiamond();
                mapTileMenu.SetListener(ClickHandler);
            }
        }
        else if (tileModel.TileType == MapTileType.Home)
        {
            ground.SetActive(true);
            groundSprite.SetSprite(GetGroundSpriteName());

            Vector3 p = this.transform.localPosition;
            this.transform.localPosition = p;

            if (mapTileMenu == null && MapManager.instance != null && MapManager.instance.hud != null)
            {
                mapTileMenu = MapManager.instance.hud.CreateMapTileMenuOwn();
                // Touch gestures are turned off on the home tile's menu.
                Clickable clickable = mapTileMenu.GetComponent<Clickable>();
                clickable.AllowTouchGestures = false;
                mapTileMenu.SetListener(ClickHandler);
            }
        }
        else if (tileModel.TileType == MapTileType.None && tileModel.RailroadType == MapRailroadType.None)
        {
            // Tests ground_ rather than ground so a tile that never had a ground does not create
            // one just to hide it.
            if (ground_ != null)
            {
                ground.SetActive(false);
            }
            Vector3 p = transform.localPosition;
            p.x = tileModel.GetX() * mapView.tileSpacing - mapView.offSetX;
            p.z = tileModel.GetY() * mapView.tileSpacing - mapView.offSetY;
            transform.localPosition = p;
        }
        else if (tileModel.TileType == MapTileType.OwnFarm
            || tileModel.TileType == MapTileType.OwnProspector
            || tileModel.TileType == MapTileType.OwnSaloon)
        {
            ground.SetActive(true);

            // While a victory is pending, PVP shows the enemy town sprite. PVE shows the enemy
            // farm or prospector sprite plus a collapsing derrick. The owned sprite appears when
            // the loot coroutine swaps it in. Own saloons always show their current sprite.
            if ((tileModel.TileType == MapTileType.OwnFarm
                 || tileModel.TileType == MapTileType.OwnProspector)
                && pendingVictoryAnimation
                && pendingVictoryAnimationIsPVP)
            {
                groundSprite.SetSprite(GetGroundSpriteName(MapTileType.PlayerOpponent));
            }
            else if (tileModel.TileType == MapTileType.OwnFarm
                && pendingVictoryAnimation)
            {
                groundSprite.SetSprite(GetGroundSpriteName(MapTileType.Farm));
                oilDerrickCollapse = Helpers.InstantiateToParent(OilDerrickCollapsePrefab, gameObject);
                oilDerrickCollapse.transform.localPosition = mapView.oilDerrickLocalPosition;
                oilDerrickCollapse.SetActive(true);
            }
            else if (tileModel.TileType == MapTileType.OwnProspector
                && pendingVictoryAnimation)
            {
                groundSprite.SetSprite(GetGroundSpriteName(MapTileType.Prospector));
                oilDerrickCollapse = Helpers.InstantiateToParent(OilDerrickCollapsePrefab, gameObject);
                oilDerrickCollapse.transform.localPosition = mapView.oilDerrickLocalPosition;
                oilDerrickCollapse.SetActive(true);
            }
            else
            {
                groundSprite.SetSprite(GetGroundSpriteName());
            }

            Vector3 p = transform.localPosition;
            p.x = tileModel.GetX() * mapView.tileSpacing - mapView.offSetX + GetOffset(tileModel.LocX);
            p.z = tileModel.GetY() * mapView.tileSpacing - mapView.offSetY + GetOffset(tileModel.LocY);
            transform.localPosition = p;

            if (mapTileMenu == null && MapManager.instance != null && MapManager.instance.hud != null)
            {
                mapTileMenu = MapManager.instance.hud.CreateMapTileMenuOwn();
                mapTileMenu.SetListener(ClickHandler);
            }
        }
        else if (tileModel.TileType == MapTileType.Unrevealed)
        {
            // An unrevealed railroad node shows its ground only when mapView teases it; otherwise
            // the ground's visibility is left as it was. Other unrevealed tiles hide the ground.
            if (tileModel.RailroadType == MapRailroadType.Railroad || tileModel.RailroadType == MapRailroadType.RaidSite)
            {
                RailroadTreeNode node = tileModel.MapModel.Railroad.FindByCoordinates(tileModel.GetX(), tileModel.GetY());
                if (mapView.ShouldTeaseRailroadNode(node))
                {
                    ground.SetActive(true);
                }
            }
            else
            {
                ground.SetActive(false);
            }
            
            Vector3 p = transform.localPosition;
            p.x = tileModel.GetX() * mapView.tileSpacing - mapView.offSetX;
            p.z = tileModel.GetY() * mapView.tileSpacing - mapView.offSetY;
            transform.localPosition = p;
            
            // Within the player's pony level with an available tile here, the teaser is removed.
            // The price menu then appears only if the reveal group is connected, colored by
            // affordability. Above the level, a teaser naming the required pony level is created
            // instead.
            if (tileModel.PonyExpressLevel <= mapView.model.PonyExpressLevel
                && tileModel.MapModel.PeekAvailableTile(tileModel.GetX(), tileModel.GetY()) != null)
            {
                
                if (mapTileMenuTeaser != null)
                {
                    Destroy(mapTileMenuTeaser.gameObject);
                }
                
                if (tileModel.MapModel.IsConnected(tileModel.RevealGroupId))
                {
                    if (mapTileMenuUnrevealed == null && MapManager.instance != null && MapManager.instance.hud != null)
                    {
                        mapTileMenuUnrevealed = MapManager.instance.hud.CreateMapTileMenuUnrevealed();
                        if (!tileModel.MapModel.Player.Tutorial.PonyExpressCompleted)
                        {
                            // Tags the arrow anchor for the pony express tutorial until that
                            // tutorial is completed.
                            mapTileMenuUnrevealed.tutorialArrowParent.Id = "map-tile-unrevealed";
                        }
                        mapTileMenuUnrevealed.SetListener(ClickHandler);
                    }
                    int price = GameManager.instance.gameEconomyData.MapData.GetMapLevelData(tileModel.PonyExpressLevel).RevealCostGold;
                    mapTileMenuUnrevealed.price.text = Helpers.FormatNumber(price);
                    mapTileMenuUnrevealed.price.color = mapView.CurrencyColor;
                    if (price > GameManager.instance.playerModel.GetCurrency(CurrencyType.Coins).Value)
                    {
                        mapTileMenuUnrevealed.price.color = mapView.CurrencyAlertColor;
                    }
                }
            }
            else if (tileModel.PonyExpressLevel > mapView.model.PonyExpressLevel            
                && tileModel.MapModel.PeekAvailableTile(tileModel.GetX(), tileModel.GetY()) != null            
                && mapTileMenuTeaser == null 
                && MapManager.instance != null 
                && MapManager.instance.hud != null)
            {
                mapTileMenuTeaser = MapManager.instance.hud.CreateMapTileMenuTeaser();
                mapTileMenuTeaser.text.text = LocalizationManager.GetText("LOC_PONYEXPRESS_LEVEL_NEEDED", tileModel.PonyExpressLevel);
            }
        }
        
        // Railroad
        if (tileModel.RailroadType == MapRailroadType.Railroad 
            && tileModel.TileType != MapTileType.None 
            && tileModel.TileType != MapTileType.Unrevealed)
        {
            ground.SetActive(true);
            groundSprite.SetSprite(GetGroundSpriteName());
            
            Vector3 p = transform.localPosition;
            p.x = tileModel.GetX() * mapView.tileSpacing - mapView.offSetX;
            p.z = tileModel.GetY() * mapView.tileSpacing - mapView.offSetY;
            transform.localPosition = p;

            if (mapTileMenuRailroad == null 
                && tileModel.MapModel.Railroad.CanConnectRailroad(tileModel.GetX(), tileModel.GetY()) 
                && MapManager.instance != null 
                && MapManager.instance.hud != null)
            {
                mapTileMenuRailroad = MapManager.instance.hud.CreateMapTileMenuRailroad();
                mapTileMenuRailroad.SetListener(ClickHandler);
            }
        }
        else if (tileModel.RailroadType == MapRailroadType.RaidSite
              && tileModel.TileType != MapTileType.None
              && tileModel.TileType != MapTileType.Unrevealed)
        {
            ground.SetActive(true);
            groundSprite.SetSprite(GetGroundSpriteName());
            // Builds the livestock model before the menu exists, so the menu tint inside
            // CreateLivestockVisual applies only when a menu was already there.
            CreateLivestockVisual(tileModel);

            Vector3 p = transform.localPosition;
            p.x = tileModel.GetX() * mapView.tileSpacing - mapView.offSetX;
            p.z = tileModel.GetY() * mapView.tileSpacing - mapView.offSetY;
            transform.localPosition = p;

            // A raid site gets a menu once it is opened or can be connected. While it is unopened,
            // the mission and level are hidden.
            bool isPlaceHolder = tileModel.Opened || tileModel.MapModel.Railroad.CanConnectRailroad(tileModel.GetX(), tileModel.GetY());
            if (mapTileMenu == null && isPlaceHolder && MapManager.instance != null && MapManager.instance.hud != null)
            {
                mapTileMenu = MapManager.instance.hud.CreateMapTileMenuNormal();
                mapTileMenu.SetType(tileModel, pendingVictoryAnimation);
                mapTileMenu.SetListener(ClickHandler);
                mapTileMenu.LevelLabel.text = tileModel.DisplayLevel.ToString();
                if (!tileModel.Opened)
                {                
                    mapTileMenu.DisableMissionAndLevel();
                }
            }
            
            // An opened raid site refreshes type and level on every render, also when the menu was
            // created earlier.
            if (mapTileMenu != null && tileModel.Opened)
            {
                mapTileMenu.SetType(tileModel, pendingVictoryAnimation);
                mapTileMenu.LevelLabel.text = tileModel.DisplayLevel.ToString();
            }
        }
        
        // Example name: "Farm 3,4:3.25,4.5 g:2 p:1", built from the type, grid position, location,
        // reveal group and pony level.
        name = tileModel.TileType + " " + tileModel.GetX() + "," + tileModel.GetY() + ":" + tileModel.LocX + "," + tileModel.LocY
            + " g:" + tileModel.RevealGroupId
            + " p:" + tileModel.PonyExpressLevel;
    }
	
	/// <summary>
	/// Scout button for enemy farms, prospectors and opponents and for opened raid sites. It
	/// refuses while a player is being locked. For raid sites outside the tutorial, it refuses when
	/// the needed bundle is not downloaded or the event is in its last call. Otherwise it closes
	/// the menu, runs ScoutCommand locally and loads the visit in scout mode.
	/// </summary>
	public void ClickScoutHandler(GUIEventTarget target, string eventType) {

        if (tileModel.TileType == MapTileType.Farm
          	|| tileModel.TileType == MapTileType.Prospector
          	|| tileModel.TileType == MapTileType.PlayerOpponent
				|| (tileModel.RailroadType == MapRailroadType.RaidSite && tileModel.Opened)) {

			if (GameManager.instance.LockingPlayer)
			{
				TownManager.instance.townView.hud.SetNotification("LOC_ALREADY_LOADING", 4f);
				return;
			}
			
			if (tileModel.RailroadType == MapRailroadType.RaidSite && !TutorialLogic.instance.Running)
			{
				if (GameManager.instance.ActiveBuildConfiguration.UseBundles)
				{
					AssetBundleContentType bundleType = RaidSiteAssetController.RaidSiteTypeToBundleType(tileModel.RaidSiteInfo.RaidSiteType);
					if (bundleType != AssetBundleContentType.NONE
						&& !AssetBundleLoader.Instance.IsDownloadComplete(bundleType))
					{
						TownManager.instance.townView.hud.SetNotification("LOC_RAID_SITE_BUNDLE_NOT_DOWNLOADED", 4f);
                        return;
					}
				}
				
				
				if (tileModel.IsLastCallOnRaidSite())
				{
					// The remaining last-call time in milliseconds is formatted as two units of
					// days, hours, minutes and seconds. Raid site types other than the two shown
					// still return here, without a notification.
					string remainingDhms = Helpers.FormatTime2ofDHMS(
					System.TimeSpan.FromMilliseconds(tileModel.GetLastCallRemaining()));

				        if (tileModel.RaidSiteInfo.RaidSiteType == RaidSiteType.CattleBattle)
				        {
					        TownManager.instance.townView.hud.SetNotificationText(
						        LocalizationManager.GetText("LOC_EVENT_CATTLE_END_WARNING", remainingDhms), 4f, true);
				        }
				        else if (tileModel.RaidSiteInfo.RaidSiteType == RaidSiteType.GoldRush)
				        {
					        TownManager.instance.townView.hud.SetNotificationText(
						        LocalizationManager.GetText("LOC_EVENT_GOLD_END_WARNING", remainingDhms), 4f, true);
				        }
					
				        return;
				}
			}
			
			DrillLog.Log("Go scout");
			mapView.SetScoutMenu(null);
			
			// Execute scout command to create server data.
			ScoutCommand scout = new ScoutCommand(tileModel.MapModel);
			scout.X = tileModel.GetX();
			scout.Y = tileModel.GetY();
			GameManager.instance.modelManager.ExecuteCommand(scout);
			
			// Opponent tiles are scouted in PVP mode; every other eligible tile uses PVE mode.
			BaseModel.VisitMode mode = tileModel.TileType == MapTileType.PlayerOpponent ? 
									BaseModel.VisitMode.ScoutPVP : 
										BaseModel.VisitMode.ScoutPVE;
                                        
						/* NEW VISIT WORKFLOW */
			GameManager.instance.LoadVisitModel(mode, new GridPosition(tileModel.GetX(), tileModel.GetY()));
		}
	}
	
	/// <summary>
	/// Replaces the opponent on this tile. On an OK result GameManager rechecks the player
	/// opponents. Other results change nothing here.
	/// </summary>
	public void ClickGetNewOpponent(GUIEventTarget target, string eventType) {
		if (tileModel.TileType == MapTileType.PlayerOpponent) {
			if (GameManager.instance.LockingPlayer)
			{
				TownManager.instance.townView.hud.SetNotification("LOC_ALREADY_LOADING", 4f);
				return;
			}
			Debug.Log("Get New Opponent");
			mapView.SetScoutMenu(null);
			ResetOpponentCommand resetOpponent = new ResetOpponentCommand(tileModel.MapModel);
			resetOpponent.X = tileModel.GetX();
			resetOpponent.Y = tileModel.GetY();
			DrillModelCommandRespond ret = GameManager.instance.modelManager.ExecuteCommand(resetOpponent) as DrillModelCommandRespond;
			DrillModelResult result = ret.GetModelResult();
			if (result == DrillModelResult.OK) {
				GameManager.instance.CheckPlayerOpponents();
			}
		}
	}
	
	/// <summary>
	/// Main action button. An unrevealed tile within the pony level sends a pony. An attackable
	/// tile must pass troop, lock, bundle and last-call checks. An opponent is locked before
	/// attacking, and a raid site asks for confirmation when the daily event is not running.
	/// </summary>
	public void ClickMenuHandler(GUIEventTarget target, string eventType) {
		GameManager.instance.NotifyClick(target, "map-tile-menu");
		if(tileModel.TileType == MapTileType.Unrevealed) {
			if (tileModel.PonyExpressLevel > tileModel.MapModel.GetPonyExpressLevel())
				return;
			
			TrySendPony();
			mapView.RemHighlight();
			mapView.SetScoutMenu(null);
		} else if(tileModel.TileType == MapTileType.Farm
				|| tileModel.TileType == MapTileType.Prospector
				|| tileModel.TileType == MapTileType.PlayerOpponent
					|| (tileModel.RailroadType == MapRailroadType.RaidSite && tileModel.Opened)) {
			TroopsModel troops = GameManager.instance.playerModel.Troops;
			if (troops.GetTotalTroopAmount() == 0)
			{
				MapManager.instance.hud.SetNotification("LOC_NO_TROOPS", 4);
				return;
			}
			// Refused when every troop is healing, for example 5 healing out of 5 in total.
			if (troops.GetTroopsHealingAmount() == troops.GetTotalTroopAmount())
			{
				MapManager.instance.hud.SetNotification("LOC_NO_HEALTHY_TROOPS", 4);
				return;
			}

			if (GameManager.instance.LockingPlayer)
			{
				TownManager.instance.townView.hud.SetNotification("LOC_ALREADY_LOADING", 4f);
				return;
			}
			
			mapView.SetScoutMenu(null);
			
			if (tileModel.TileType == MapTileType.PlayerOpponent && tileModel.PlayerOpponent != null) {
				// The attack on a player opponent starts only from OnLockPlayerCompleted, after
				// the server lock succeeds.
				GameManager.instance.LockPlayer(tileModel.PlayerOpponent.HashedId, OnLockPlayerCompleted);
			}
			else
			{
				if (tileModel.RailroadType == MapRailroadType.RaidSite && !TutorialLogic.instance.Running)
				{
					if (GameManager.instance.ActiveBuildConfiguration.UseBundles)
					{
						AssetBundleContentType bundleType = RaidSiteAssetController.RaidSiteTypeToBundleType(tileModel.RaidSiteInfo.RaidSiteType);
						if (bundleType != AssetBundleContentType.NONE
						    && !AssetBundleLoader.Instance.IsDownloadComplete(bundleType))
						{
							TownManager.instance.townView.hud.SetNotification("LOC_RAID_SITE_BUNDLE_NOT_DOWNLOADED", 4f);
							return;
						}
					}
					
					
					if (tileModel.IsLastCallOnRaidSite())
					{
						string remainingDhms = Helpers.FormatTime2ofDHMS(
							System.TimeSpan.FromMilliseconds(tileModel.GetLastCallRemaining()));
						
						if (tileModel.RaidSiteInfo.RaidSiteType == RaidSiteType.CattleBattle)
						{
							TownManager.instance.townView.hud.SetNotificationText(
								LocalizationManager.GetText("LOC_EVENT_CATTLE_END_WARNING", remainingDhms), 4f, true);
						}
						else if (tileModel.RaidSiteInfo.RaidSiteType == RaidSiteType.GoldRush)
						{
							TownManager.instance.townView.hud.SetNotificationText(
								LocalizationManager.GetText("LOC_EVENT_GOLD_END_WARNING", remainingDhms), 4f, true);
						}
						
						return;
					}
					
					if(! GameManager.instance.playerModel.DailyEventModel.Running)
					{
						TownHUD hud = TownManager.instance.townView.hud;
						
						// OK starts the attack, and Cancel does nothing, so the event is only
						// entered through this confirmation.
						hud.confirmation.SetContent(
							LocalizationManager.GetText("LOC_EVENT_START_WARNING_TITLE"),
							LocalizationManager.GetText("LOC_EVENT_START_WARNING"),
							LocalizationManager.GetText("LOC_OK"),
							LocalizationManager.GetText("LOC_CANCEL"));
						hud.confirmation.SetListeners(
							(t,e)=>{ StartAttack(); },
							(t,e)=>{ } );
						hud.confirmation.Open();
						return;
					}
				}
				
				StartAttack();
			}
		}
	}
	
	/// <summary>
	/// Connect button. The steel cost comes from the node's distance to the railroad root. On an OK
	/// result it plays a sound, notifies the click, draws the connection as a coroutine on this
	/// tile, resets highlights and refreshes railroad tiles. The scout menu is closed at once,
	/// before the result arrives.
	/// </summary>
	public void ClickConnectHandler(GUIEventTarget target, string eventType) {
		if (tileModel.RailroadType == MapRailroadType.Railroad || tileModel.RailroadType == MapRailroadType.RaidSite)
        {
        	ConnectRailroadCommand connect = new ConnectRailroadCommand(tileModel.MapModel);
			connect.X = tileModel.GetX();
			connect.Y = tileModel.GetY();
			int distance = tileModel.MapModel.Railroad.GetDistanceFromRoot(tileModel.GetX(), tileModel.GetY());
			GameEconomyData gameEconomyData = GameManager.instance.gameEconomyData;
			connect.CostSteel = gameEconomyData.RailroadCostData.GetCostData(distance).CostSteel;
			connect.CostDiamonds = 0;
			connect.NeedCarpenter = false;
			GameManager.instance.ExecuteConsumeCurrencyCommand(connect, (DrillModelResult result) => {
				if (result == DrillModelResult.OK) {
					Debug.Log("Railroadnode connected");
                    AudioManager.PlayEffect(AudioManager.instance.ConnectRailroad);
					GameManager.instance.NotifyClick(target, "map-tile-menu-connect");

                    StartCoroutine(mapView.DrawConnection(tileModel));
                    mapView.ResetHighlight();
                    mapView.RefreshRailroadTiles(tileModel);
				}
			});
		}
		mapView.SetScoutMenu(null);
	}
	
	/**
	 * @param respond
	 * The server response to the LockPlayer command
	 */
	private void OnLockPlayerCompleted(BaseModel.LockRespond respond)
	{
		// ReleaseLock runs before the status is examined, whichever status came back.
		GameManager.instance.ReleaseLock();
		
		if (respond.Status == BaseModel.LockRespond.LockStatus.Locked)
		{
			StartAttack();
		}
		else if (respond.Status == BaseModel.LockRespond.LockStatus.AlreadyLocked)
		{
			MapManager.instance.hud.SetNotification("LOC_CANNOT_ATTACK_PLAYER_ONLINE", 4f);
		}
		else if (respond.Status == BaseModel.LockRespond.LockStatus.UnkonwnPlayer)
		{
			MapManager.instance.hud.SetNotification("LOC_CANNOT_ATTACK_PLAYER_NOT_FOUND", 4f);
		}
		else if (respond.Status == BaseModel.LockRespond.LockStatus.Failed)
		{
			// A failed lock is only logged; the player gets no notification.
			Debug.LogError("LockPlayer failed: internal error");
		}
	}
	
	// Sends a Reveal pony to a discovered tile.
	private void TrySendPony() {
		MapTile tileModel = this.tileModel;
		
		RevealMapCommand command = new RevealMapCommand(tileModel.MapModel);
		command.X = tileModel.GetX();
		command.Y = tileModel.GetY();
		// The coin and goods costs both come from the map level data for the tile's pony level.
		command.CostCoins = GameManager.instance.gameEconomyData.MapData.GetMapLevelData(tileModel.PonyExpressLevel).RevealCostGold;
		command.CostGoods = GameManager.instance.gameEconomyData.MapData.GetMapLevelData(tileModel.PonyExpressLevel).RevealCostGoods;
		command.CostDiamonds = 0;
		command.NeedCarpenter = false;
		
		// Incremented before the command runs and decremented again on failure. On success it is
		// left for SendPony.
		mapView.IncrementPonyCount();
		
		GameManager.instance.ExecuteConsumeCurrencyCommand(command, (DrillModelResult result) => {
			if (result == DrillModelResult.OK) {
				// The price menu is removed once the reveal succeeds.
				if (mapTileMenuUnrevealed != null) {
					Destroy(mapTileMenuUnrevealed.gameObject);
					mapTileMenuUnrevealed = null;
				}
				
				GameManager.instance.CheckPlayerOpponents();
				
				mapView.AddRevealedTiles(command.RevealedTiles);

				StartCoroutine(mapView.SendPony(this, command.RevealedTiles));
			}
			else
			{
				mapView.DecrementPonyCount();
			}
		});
	}
	
	/// <summary>
	/// Charges the tile's attack cost in steel or coins, as GetAttackCurrency says. On an OK result
	/// it loads the visit in PVP mode for opponent tiles and PVE mode otherwise.
	/// </summary>
	private void StartAttack() {
		GameManager gm = GameManager.instance;
		AttackCommand attack = new AttackCommand(tileModel.MapModel);
		attack.X = tileModel.GetX();
		attack.Y = tileModel.GetY();
		if (tileModel.GetAttackCurrency() == CurrencyType.Steel) {
			attack.CostSteel = tileModel.GetAttackCost();
		} else {
			attack.CostCoins = tileModel.GetAttackCost();
		}
		
		gm.ExecuteConsumeCurrencyCommand(attack, (DrillModelResult result) => {
			if (result == DrillModelResult.OK)
			{
				/* NEW VISIT WORKFLOW */
				BaseModel.VisitMode mode = tileModel.TileType == MapTileType.PlayerOpponent ? 
									BaseModel.VisitMode.PVP : 
										BaseModel.VisitMode.PVE;
				gm.LoadVisitModel(mode, new GridPosition(tileModel.GetX(), tileModel.GetY()));
			}
		});
	}
	
	public void ClickMenuClose(GUIEventTarget target, string eventType) {
		mapView.RemHighlight();
		mapView.SetScoutMenu(null);
	}
	public void ClickFriendlyProducationPopClose(GUIEventTarget target, string eventType) {
		// The bool conversion of a Unity object is false for a destroyed popup, so closing twice
		// is harmless.
		if (friendlyProductionPopup)
			Destroy(friendlyProductionPopup.gameObject);
	}

	/// <summary>
	/// A zero change timestamp allows a new opponent at once. Otherwise an opponent must exist and
	/// LifeTime minus the timestamp must exceed NewOpponentWaitTime times 1000. With a wait of 60,
	/// a difference of 61000 allows it, while exactly 60000 does not.
	/// </summary>
	public bool CanGetNewOpponent() {
        if (tileModel.ChangeTimeStamp == 0)
        {
            return true;
        }
        long diff = (tileModel.MapModel.Player.LifeTime - tileModel.ChangeTimeStamp);
        if (tileModel.PlayerOpponent != null
            && diff > GameManager.instance.gameEconomyData.NewOpponentWaitTime * 1000) {
            return true;
        }
        return false;
    }
	
    /// <summary>
    /// Tile click dispatcher. It respects tutorial gates and clears the map highlight. It then
    /// opens the bag, explore menu, connect menu, attack menu, town view or production popup for
    /// the tile. A raid site that is cooling down also gets an info popup. Any exception is logged
    /// with tile diagnostics.
    /// </summary>
    public void ClickHandler(GUIEventTarget target, string eventType) {

        try {
		// During a tutorial, the click is ignored unless map tiles or raid sites are allowed.
		if(TutorialLogic.instance.Running && !TutorialLogic.instance.Allow("map-tile") && !TutorialLogic.instance.Allow("raidsite")) return;
		
		mapView.RemHighlight();
			
			if (tileModel.TileType == MapTileType.Diamond 
				&& mapBag != null)
			{
				mapBag.SetDiamondAmount(tileModel.DiamondAmount);
				mapBag.OpenBag(tileModel);
			}
			
			// Send Pony
			if (tileModel.TileType == MapTileType.Unrevealed) {
				if(TutorialLogic.instance.Running && !TutorialLogic.instance.Allow("map-tile")) return;
				mapView.SetScoutMenu(null);
				mapScoutMenu = MapManager.instance.hud.CreateMapScoutMenu();
				mapScoutMenu.scoutObject.SetActive(false);
				mapScoutMenu.Info.SetActive(false);
				mapScoutMenu.ClickGetNew.gameObject.SetActive(false);
				mapScoutMenu.title.text = LocalizationManager.GetText("LOC_MAP_EXPLORE");
				mapScoutMenu.price.text = Helpers.FormatNumber(GameManager.instance.gameEconomyData.MapData.GetMapLevelData(tileModel.PonyExpressLevel).RevealCostGold);
				mapScoutMenu.price.color = mapView.CurrencyColor;
				mapScoutMenu.originatingTarget = target;
				mapScoutMenu.Info.SetActive(false);
				
				// The price turns to the alert color when the pony level is too low or the coins
				// do not cover the reveal cost.
				if (tileModel.PonyExpressLevel > tileModel.MapModel.GetPonyExpressLevel())
				{
					mapScoutMenu.price.color = mapView.CurrencyAlertColor;
				}

				if (GameManager.instance.gameEconomyData.MapData.GetMapLevelData(tileModel.PonyExpressLevel).RevealCostGold > 
					GameManager.instance.playerModel.GetCurrency(CurrencyType.Coins).Value) {
					mapScoutMenu.price.color = mapView.CurrencyAlertColor;
				}
	
				mapScoutMenu.SetListener(ClickMenuHandler, ClickMenuClose, null);
				
				// Highlights every tile of the same reveal group.
				mapView.SetHighlight(tileModel.RevealGroupId);
				mapView.SetScoutMenu(mapScoutMenu);
				
				AudioManager.PlayEffect(AudioManager.instance.MenuAppear);
			} else { 
				
				// An unopened railroad node or raid site gets a connect menu priced in steel by
				// its distance from the root.
				if((tileModel.RailroadType == MapRailroadType.Railroad || tileModel.RailroadType == MapRailroadType.RaidSite)
					&& !tileModel.Opened)
				{
						if(TutorialLogic.instance.Running && !TutorialLogic.instance.Allow("raidsite")) return;
					
					GameManager.instance.NotifyClick(target, "map-railroad-connect");
						mapView.SetScoutMenu(null);
						mapScoutMenu = MapManager.instance.hud.CreateMapScoutMenu();
						
						HighlightSelectedRailroadNode();
						mapView.HighlightConnection(tileModel, true);

						mapScoutMenu.scoutObject.SetActive(false);
						mapScoutMenu.originatingTarget = target;
						mapScoutMenu.Info.SetActive(false);
						mapScoutMenu.ClickGetNew.gameObject.SetActive(false);
						
						mapScoutMenu.title.text = LocalizationManager.GetText("LOC_MAP_RAILROAD_CONNECT");
						int distance = tileModel.MapModel.Railroad.GetDistanceFromRoot(tileModel.GetX(), tileModel.GetY());
						GameEconomyData gameEconomyData = GameManager.instance.gameEconomyData;
						int cost = gameEconomyData.RailroadCostData.GetCostData(distance).CostSteel;
						CurrencyModel basis = GameManager.instance.playerModel.GetCurrency(CurrencyType.Steel);
						mapScoutMenu.price.color = cost > basis.Value ? mapView.CurrencyAlertColor : mapView.CurrencyColor;
						mapScoutMenu.price.text = Helpers.FormatNumber(cost);
						mapScoutMenu.CostSprite.spriteName = "ui_icon_steel";
						mapScoutMenu.SetListener(ClickConnectHandler, ClickMenuClose, null);
						
						mapView.SetScoutMenu(mapScoutMenu);
				}
				else if (tileModel.IsPVE() || tileModel.IsPVP() 
					|| (tileModel.RailroadType == MapRailroadType.RaidSite 
						&& tileModel.Opened
                    	&& tileModel.GetRaidSiteCoolDownLeft() == 0
						)
					)
				{
					if (tileModel.IsPVP() && tileModel.PlayerOpponent == null)
					{
						return;
					}
					// During a tutorial no scout menu opens. If raid sites are allowed, a click on
					// any other tile is ignored. When "map" is allowed on a non-PVP tile, the
					// attack starts directly if troops are available. The method then returns in
					// every tutorial case.
					if(TutorialLogic.instance.Running)
					{
						if (TutorialLogic.instance.Allow("raidsite") && tileModel.RailroadType != MapRailroadType.RaidSite)
						{
							return;
				        }
                        else
                        {
                            AudioManager.PlayEffect(AudioManager.instance.MenuAppear);
                            GameManager.instance.NotifyClick(target, "map-pve");
                        }

                        if (TutorialLogic.instance.Allow("map") && !tileModel.IsPVP())
						{
							// check if player has troops
							TroopsModel troops = GameManager.instance.playerModel.Troops;
							if (troops.GetAvailableTroopAmountNoInstant(null) == 0)
							{
								MapManager.instance.hud.SetNotification("LOC_NO_TROOPS", 4f);
								return;
							}
							
							StartAttack();
						}

						return;
					}

                    
                    
                    // This is not the tutorial case, so open the scout menu
					AudioManager.PlayEffect(AudioManager.instance.MenuAppear);
					GameManager.instance.NotifyClick(target, "map-pve");

					mapView.SetScoutMenu(null);
					mapScoutMenu = MapManager.instance.hud.CreateMapScoutMenu();
					mapScoutMenu.originatingTarget = target;
					mapScoutMenu.Info.SetActive(true);
					
					if (tileModel.TileType == MapTileType.PlayerOpponent)
					{
						// In offline mode the scout info comes from local data, including the win
						// score. Online, the model is ticked and fresh opponent info is requested;
						// the menu is filled in when the answer arrives.
						if(GameManager.instance.ForceOffline)
						{
							WantedScoreCategory category = GameManager.instance.gameEconomyData.GetWantedScoreCategory(tileModel.MapModel.Player.Score);
							mapScoutMenu.SetNormalScoutInfo(tileModel.RaidRewardGold,
		                                              tileModel.RaidRewardGoods,
		                                              tileModel.RaidRewardSteel,
		                                              tileModel.RaidRewardTime,
		                                              category.GetWinScore(tileModel.MapModel.Player.Score, tileModel.PlayerOpponent.Score));
						}
						else
						{
							TickModelCommand tickCommand = new TickModelCommand(false, false);
							tileModel.MapModel.Manager.ExecuteCommand(tickCommand);
							
							List<string> hashedIDs = new List<string> { tileModel.PlayerOpponent.HashedId  };

							mapView.UpdateOpponentInfo(hashedIDs, result => 
				               {
				                        List<BaseModel.PlayerInfo> responsedPlayers = GameManager.MessageSerializer.DeserializeObject<List<BaseModel.PlayerInfo>>(result);
				                        // The callback runs later, so it checks that the menu
				                        // still exists. A failed or empty answer shows a
				                        // notification and closes the menu.
				                        if (responsedPlayers!=null && responsedPlayers.Count>0 && mapScoutMenu!=null)
				                        {
					                        tileModel.MapModel.Manager.UpdatePlayerInfo(responsedPlayers, "PlayerOpponents") ;
					                        WantedScoreCategory category = GameManager.instance.gameEconomyData.GetWantedScoreCategory(tileModel.MapModel.Player.Score);
						                    mapScoutMenu.SetNormalScoutInfo(tileModel.RaidRewardGold,
			                                                              tileModel.RaidRewardGoods,
			                                                              tileModel.RaidRewardSteel,
			                                                              tileModel.RaidRewardTime,
			                                                              0);
					                        
					                        if(tileModel.PlayerOpponent != null)
					                        {
						                        mapScoutMenu.SetStarReward(category.GetWinScore(tileModel.MapModel.Player.Score, tileModel.PlayerOpponent.Score));
					                        }
					                        if (mapTileMenu != null && tileModel.PlayerOpponent != null)
					                        {
						                        mapTileMenu.LevelLabel.text = tileModel.PlayerOpponent.Level.ToString();
					                        }
				                        }
				                        else
				                        {
					                        TownHUD hud = TownManager.instance.townView.hud;
					                        if (hud != null)
					                        {
						                        hud.SetNotification("LOC_UNABLE_UPDATE_PLAYER_INFO", 4f);
					                        }
					                        if (mapScoutMenu != null)
					                        {
						                        Destroy(mapScoutMenu.gameObject);
						                        mapScoutMenu = null;
					                        }
					                        return;
				                        }
			                       });
			               }
						mapScoutMenu.ClickGetNew.gameObject.SetActive(CanGetNewOpponent());
					}
					else if (tileModel.RailroadType == MapRailroadType.RaidSite)
					{
						mapScoutMenu.ClickGetNew.gameObject.SetActive(false);
						mapScoutMenu.SetRaidSiteScoutInfo(tileModel.RaidSiteInfo.RewardType,
		                           tileModel.RaidSiteInfo.RewardAmount,
		                           tileModel.RaidSiteInfo.WantedPointsReward,
		                           tileModel.RaidRewardTime);
					}
					else
					{
						mapScoutMenu.ClickGetNew.gameObject.SetActive(false);
						MapMissionData mapMissionData = GameManager.instance.gameEconomyData.MapData.GetMapMissionData(tileModel.TileType, tileModel.Level);
						mapScoutMenu.SetNormalScoutInfo(tileModel.RaidRewardGold,
		                                              tileModel.RaidRewardGoods,
		                                              tileModel.RaidRewardSteel,
		                                              tileModel.RaidRewardTime,
		                                              mapMissionData != null ? mapMissionData.WantedPoints : 0);
					}
					
					// adapt BGs height and buttons positions
					if(CanGetNewOpponent() && tileModel.TileType == MapTileType.PlayerOpponent){
						mapScoutMenu.BG.height = mapScoutMenu.YesCardHeight;
						Vector3 buttonContainerPos = mapScoutMenu.ButtonsContainer.transform.localPosition;
						mapScoutMenu.ButtonsContainer.transform.localPosition = new Vector3(buttonContainerPos.x, mapScoutMenu.ThreeButtonYPosYesCard, buttonContainerPos.z);
					}else if (tileModel.CardMission){
						mapScoutMenu.BG.height = mapScoutMenu.YesCardHeight;
						Vector3 buttonContainerPos = mapScoutMenu.ButtonsContainer.transform.localPosition;
						mapScoutMenu.ButtonsContainer.transform.localPosition = new Vector3(buttonContainerPos.x, mapScoutMenu.TwoButtonYPosYesCard, buttonContainerPos.z);
					}else{
						mapScoutMenu.BG.height = mapScoutMenu.NoCardHeight;
						Vector3 buttonContainerPos = mapScoutMenu.ButtonsContainer.transform.localPosition;
						mapScoutMenu.ButtonsContainer.transform.localPosition = new Vector3(buttonContainerPos.x, mapScoutMenu.TwoButtonYPoNoCards, buttonContainerPos.z);
					}
					mapScoutMenu.CardMission.gameObject.SetActive(tileModel.CardMission);
					
					CurrencyType ct = tileModel.GetAttackCurrency();
					int attackPrice = tileModel.GetAttackCost();
					
					mapScoutMenu.title.text = LocalizationManager.GetText("LOC_MAP_ATTACK");
					mapScoutMenu.price.text = Helpers.FormatNumber(attackPrice);
					mapScoutMenu.price.color = mapView.CurrencyColor;
					// Affordability is checked against the currency the attack actually costs.
					if (attackPrice > GameManager.instance.playerModel.GetCurrency(ct).Value) {
						mapScoutMenu.price.color = mapView.CurrencyAlertColor;
					}
					mapScoutMenu.SetListener(ClickMenuHandler, ClickScoutHandler, ClickGetNewOpponent);
					
					mapView.SetScoutMenu(mapScoutMenu);
					
					// While a player lock is in progress, the buttons only look disabled. The
					// click handlers themselves check LockingPlayer.
					if (GameManager.instance.LockingPlayer)
					{
						mapScoutMenu.ChangeButton.spriteName = mapScoutMenu.DisabledButtonSprite;
						mapScoutMenu.ScoutButton.spriteName = mapScoutMenu.DisabledButtonSprite;
						mapScoutMenu.AttackButton.spriteName = mapScoutMenu.DisabledButtonSprite;
					}
					else
					{
						mapScoutMenu.ChangeButton.spriteName = mapScoutMenu.EnabledButtonSprite;
						mapScoutMenu.ScoutButton.spriteName = mapScoutMenu.EnabledButtonSprite;
						mapScoutMenu.AttackButton.spriteName = mapScoutMenu.EnabledButtonSprite;
					}
					
					// DoLateUpdate fits the camera to this menu later.
					updateCameraPosition = true;
				} else if(tileModel.TileType == MapTileType.Home && !TutorialLogic.instance.Running) {
					GameManager.instance.NotifyClick(target, "map-home");
					TownManager.instance.townView.hud.OnClickMap(target, eventType);
				} else if (tileModel.TileType == MapTileType.OwnFarm 
					|| tileModel.TileType == MapTileType.OwnProspector) {
					
					mapView.SetFriendlyProductionPopup(null);
					friendlyProductionPopup = MapManager.instance.hud.CreateFriendlyProductionPopup();
					friendlyProductionPopup.originatingTarget = target;
					
					// The popup is only filled in and registered with mapView when a reward model
					// exists for the tile.
					RewardModel reward = mapView.model.GetRewardModel(tileModel.GetX(), tileModel.GetY());
					if (reward != null)
					{
						string currency = Helpers.GetCurrencyType(reward.Currency); 
						string producer = LocalizationManager.GetText("LOC_PRODUCER_TYPE_" 
							+ (tileModel.TileType == MapTileType.OwnFarm ? "FARM" : "PROSPECTOR"));
						
						friendlyProductionPopup.content.text = LocalizationManager.GetText("LOC_FRIENDLY_PROD_INFO", 
							producer,
							reward.RewardAmount,
							currency.ToLower());
							
						friendlyProductionPopup.SetListener(ClickFriendlyProducationPopClose);
						mapView.SetFriendlyProductionPopup(friendlyProductionPopup);
					}
				}
			}
			
			// Checked after the branches above, so a cooling raid site shows this popup as well.
			if (tileModel.TileType == MapTileType.RaidSite
				&& tileModel.Opened
				&& tileModel.GetRaidSiteCoolDownLeft() > 0)
			{
				mapView.SetFriendlyProductionPopup(null);
				friendlyProductionPopup = MapManager.instance.hud.CreateFriendlyProductionPopup();
				friendlyProductionPopup.originatingTarget = target;
				friendlyProductionPopup.content.text = LocalizationManager.GetText("LOC_RAIDSITE_COOLDOWN_INFO"); 					
								
                friendlyProductionPopup.SetListener(ClickFriendlyProducationPopClose);
                mapView.SetFriendlyProductionPopup(friendlyProductionPopup);
			}

        } catch (Exception ex) {
            string innerMsg = string.Empty;
            if (ex.InnerException != null)
                innerMsg = ex.InnerException.Message;
            // The log records whether the tile model, opponent and raid-site info were null when
            // the click failed.
            if (tileModel == null)
                Debug.LogError("Error Handling Click tilemodel null ex:" + ex.Message + " ie:" + innerMsg);
			else {
				string po = "Not null";
				if (tileModel.PlayerOpponent == null)
					po = "Null";

				string ri = "Not null";
				if (tileModel.RaidSiteInfo == null)
					ri = "Null";

            Debug.LogError("Error Handling Click TileType:" + tileModel.TileType + " RRtype:" + tileModel.RailroadType + " e:" + ex.Message + " ie:" + innerMsg + " PO:" + po + " RI:" + ri);
			}
        }
    }
	
	/// <summary>
	/// The clone starts hidden, and groundSprite is pointed at it.
	/// </summary>
	private void InstantiateGround() {
		ground_ = Helpers.InstantiateToParent(groundPrefab, gameObject);
		ground_.transform.localPosition = groundPrefab.transform.localPosition;
		ground_.SetActive(false);
		groundSprite = ground_.GetComponent<tk2dSprite>();
	}

	/// <summary>
	/// One material instance shared by the animal's non-shadow, non-effect renderers, so a single
	/// color change tints the whole animal.
	/// </summary>
	private Material cattleIconMaterial = null;
	private GameObject eventVisual = null;
	/// <summary>
	/// Replaces any earlier livestock model. A model is built only for nodes in the railroad tree
	/// that are opened or connectable, with a cow or horse reward.
	/// </summary>
	private void CreateLivestockVisual(MapTile tileModel)
	{
		if (eventVisual != null)
		{
			Destroy(eventVisual);
		}
		bool isPlaceHolder = tileModel.Opened || tileModel.MapModel.Railroad.CanConnectRailroad(tileModel.GetX(),
			                                                                                   tileModel.GetY());
		RailroadTreeNode node = tileModel.MapModel.Railroad.FindByCoordinates(tileModel.GetX(), tileModel.GetY());
		if (isPlaceHolder && node != null)
		{
			LivestockType livestockType = node.Value.RewardType;
			PlayerModel pm = tileModel.MapModel.Player;
			GameEconomyData geData = GameManager.instance.gameEconomyData;
			// The event is looked up at the posse's timestamp when the player is in a posse,
			// otherwise at the player's own timestamp.
			long playerBaseTime = pm.GetPosseModelActuallyIn() == null ? pm.TimeStamp : pm.GetPosseModelActuallyIn().TimeStamp;
			RaidSiteType raidSiteEventType = geData.PosseEventData.GetLatestEvent(playerBaseTime).RaidSiteType;
			Renderer[] renderers = null;
			// An event whose enum value is 2 uses index 1, and None uses index 0.
			int spawnIndex = raidSiteEventType != RaidSiteType.None ? (int)raidSiteEventType - 1 : 0;
					
			if (livestockType == LivestockType.Cow)
			{
				GameObject livestock = Helpers.InstantiateToParent(CowPrefabs[spawnIndex], gameObject);
				livestock.transform.localPosition = CowPositionOffsets[spawnIndex];
				livestock.transform.Rotate(LivestockEndRotations[spawnIndex]);
				renderers = livestock.GetComponentsInChildren<Renderer>(true);
				eventVisual = livestock;
			}
			else if (livestockType == LivestockType.Horse)
			{
				GameObject livestock = Helpers.InstantiateToParent(HorsePrefabs[spawnIndex], gameObject);
				livestock.transform.localPosition = HorsePositionOffsets[spawnIndex];
				livestock.transform.Rotate(LivestockEndRotations[spawnIndex]);
				renderers = livestock.GetComponentsInChildren<Renderer>(true);
				eventVisual = livestock;
			}
			if (renderers != null)
			{
				for (int i=0; i<renderers.Length; i++)
				{
					if (!renderers[i].gameObject.name.ToLower().Contains("shadow")
						&& !renderers[i].gameObject.name.ToLower().Contains("effect"))
					{
						// Reading Renderer.material gives this renderer its own material instance.
						// That instance is then shared below through sharedMaterial.
						cattleIconMaterial = renderers[i].material;
						break;
					}
				}
				if (cattleIconMaterial != null)
				{
					for (int i=0; i<renderers.Length; i++)
					{
						if (!renderers[i].gameObject.name.ToLower().Contains("shadow")
							&& !renderers[i].gameObject.name.ToLower().Contains("effect"))
						{
							renderers[i].sharedMaterial = cattleIconMaterial;
						}
					}
					// Sepia while cooling down, unless a victory is pending. In that case it
					// starts white, and LootEffectsPVE fades it to sepia.
					Color newColor = tileModel.GetRaidSiteCoolDownLeft() > 0 && !pendingVictoryAnimation ? Sepia : Color.white;
					cattleIconMaterial.color = newColor;
					if (mapTileMenu != null && mapTileMenu.gameObject.activeSelf)
    				{
    					mapTileMenu.SetColor(tileModel, newColor);
    				}
				}
			}
		}
	}
	
	/// <summary>
	/// Reverse of the LootEffectsPVE fade: sepia to white over about two seconds, keeping the menu
	/// tint in step. It does nothing when no livestock material exists.
	/// </summary>
	private IEnumerator RestoreLivestockColor()
	{
		if (cattleIconMaterial != null)
		{
			float t = 0;
			while (t < 1) {
				Color newColor = Color.Lerp(Sepia, Color.white, t);
				cattleIconMaterial.color = newColor;
				if (mapTileMenu != null && mapTileMenu.gameObject.activeSelf)
				{
					mapTileMenu.SetColor(tileModel, newColor);
				}
				yield return 0;
				t += Time.deltaTime * 0.5f;
			}
		}
	}
	
	/// <summary>
	/// True only when the loading screen exists and is inactive, a victory is pending, the player
	/// has been rewarded and the card reward dialog is closed.
	/// </summary>
	private bool CanShowPendingRewardsAnimation()
	{
		return
			Loading.instance != null &&
			!Loading.instance.gameObject.activeInHierarchy &&
			pendingVictoryAnimation &&
			GameManager.instance.PlayerRewarded &&
			!TownManager.instance.townView.hud.CardReward.isOpen;
	}
}
