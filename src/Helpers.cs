/*
 * Static helpers for a Unity game: number and time text, walks up the transform hierarchy,
 * localization keys built from enum names, sprite-name lookups, in-app purchase offer checks,
 * posting debug logs, and cropping and encoding a shared screenshot. Most methods are independent
 * lookups. The shared state is the lazily built NumberFormatter, plus GameManager.instance, which
 * the purchase, logging and raid-site methods read. GetAvailableIAPScheduleId and
 * HasHigherIAPCardAvailable call each other so that a card offer is hidden once a higher rank of
 * it can be offered. For sharing, GetCropSize produces the screen rectangle that GetScreenShot
 * then captures, optionally downscales through ScaleTexture, stamps with a logo and encodes.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using UnityEngine;
using Object = UnityEngine.Object;
using System.Security.Cryptography;
using WestModel;
using Random = UnityEngine.Random;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

public class Helpers {

	/// <summary>
	/// Cached formatter, built on the first read of NumberFormatter and reused afterwards, so later
	/// culture changes are not picked up.
	/// </summary>
	static NumberFormatInfo numberFormatter;

	public static NumberFormatInfo NumberFormatter {
		get {
			if (numberFormatter == null) {
				// Cloned because the current culture's NumberFormatInfo is read-only, and the
				// separators must be changed without touching the global culture.
				numberFormatter = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
				// With this separator, FormatNumber(1234567) gives "1 234 567" whatever the device
				// culture uses.
				numberFormatter.NumberGroupSeparator = " ";
				numberFormatter.NumberDecimalSeparator = ".";
			}
			return Helpers.numberFormatter;
		} }


	/// <summary>
	/// Smoothsteps a position from one position to another.
	/// </summary>
	/// <returns>The step.</returns>
	/// <param name="from">From.</param>
	/// <param name="to">To.</param>
	/// <param name="t">The time.</param>
	public static Vector3 SmoothStep(Vector3 from, Vector3 to, float t) {
		// Each axis is eased on its own by Mathf.SmoothStep, which clamps t to 0..1, so t outside
		// that range returns from or to.
		return new Vector3(
			Mathf.SmoothStep(from.x, to.x, t),
			Mathf.SmoothStep(from.y, to.y, t), 
			Mathf.SmoothStep(from.z, to.z, t)
		);
	}

	/// <summary>
	/// Finds the component in the parent game objects.
	/// </summary>
	/// <returns>The component in parent.</returns>
	/// <param name="gameObject">Game object.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static T FindComponentInParent<T>(GameObject gameObject) where T : Component {
		// Starts at the given object itself, so a component on gameObject wins over one on a
		// parent. Returns null when no ancestor has T or when gameObject is null.
		GameObject parent = gameObject;

		while (parent != null) {
			T component = parent.GetComponent<T>();

			// Unity's overloaded comparison also treats a destroyed component as null here.
			if (component != null)
				return component;

			// The walk ends at the scene root, where transform.parent is null.
			Transform parentTransform = parent.transform.parent;

			if (parentTransform != null)
				parent = parent.transform.parent.gameObject;
			else
				break;
		}

		return null;
	}

	/// <summary>
	/// Walks the same chain as FindComponentInParent, comparing tags ordinally and ignoring case,
	/// so "Player" matches "player".
	/// </summary>
	public static bool IsTaggedOrParentTagged(GameObject gameObject, string tag) {
		GameObject parent = gameObject;

		while (parent != null) {
			if (string.Equals(parent.tag, tag, StringComparison.OrdinalIgnoreCase)) {
				return true;
			}

			Transform parentTransform = parent.transform.parent;

			if (parentTransform != null)
				parent = parent.transform.parent.gameObject;
			else
				break;
		}

		return false;
	}

	/// <summary>
	/// Instantiates to the parent gameobject.
	/// </summary>
	/// <returns>The to parent.</returns>
	/// <param name="prefab">Prefab.</param>
	/// <param name="parent">Parent.</param>
	public static GameObject InstantiateToParent(GameObject prefab, GameObject parent) {
		// Local rotation and scale are read from the prefab before instantiating, because the
		// clone's local values change once it is reparented.
		Quaternion rotation = prefab.transform.localRotation;
		Vector3 scale = prefab.transform.localScale;

		GameObject go = (GameObject) Object.Instantiate (prefab, parent.transform.position, rotation);

		// Setting transform.parent keeps the world transform, so the next three lines reset the
		// local values: the clone ends up at the parent's origin with the prefab's own local
		// rotation and scale.
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = rotation;
		go.transform.localScale = scale;

		return go;
	}

	/// <summary>
	/// Converts a TimeSpan into a formatted string like 2d 21m.
	/// </summary>
	/// <returns>The formatted string.</returns>
	/// <param name="ts">TimeSpan.</param>
	public static string FormatTime2ofDHMS(TimeSpan ts) {
		// Any fraction of a second rounds up to the next whole second, so 59.2 s becomes 60.2 s
		// and is shown as 1 minute rather than 59 seconds.
		if (ts.Milliseconds > 0) {
			ts = ts.Add(TimeSpan.FromSeconds(1));
		}
		string result = string.Empty;

		/// Days
		if (ts.Days > 0) {
			result = ts.Days + LocalizationManager.GetText("LOC_UNIT_DAY") + " ";
		}
		
		/// Hours
		if (ts.Hours > 0) {
			result = result + ts.Hours + LocalizationManager.GetText("LOC_UNIT_HOUR") + " ";
		}

		/// minutes
		if (ts.Days == 0 && ts.Minutes > 0) {
			result = result + (ts.Minutes) + LocalizationManager.GetText("LOC_UNIT_MINUTE") + " ";
		}

		// seconds
		if (ts.Days == 0 && ts.Seconds > 0 && ts.Hours == 0) {
			result = result + (ts.Seconds) + LocalizationManager.GetText("LOC_UNIT_SECONDS") + " ";
		}
		
		// Removes the trailing space left by the last unit appended.
		return result.Trim();
	}

	/// <summary>
	/// Returns only the minutes component (0..59) as two digits; days, hours and seconds are
	/// dropped. Example: 3,725,000 ms is 3725 s, which is 1 h 2 min 5 s, so the result is "02".
	/// </summary>
	public static string FormatTimeM(long milliSeconds) {
		// Integer division drops the milliseconds before the split into units.
		int seconds = (int)(milliSeconds/1000);

		/// Days
		int days = seconds / (60 * 60 * 24);
		seconds = seconds - (days * (24 * 60  *60));
		
		/// Hours
		int hours = seconds / (60 * 60);
		seconds = seconds - (hours * (60  *60));
		
		/// minutes
		int minutes = seconds / 60;
		seconds = seconds - (minutes * 60);


		string result = string.Empty;

		if (minutes > 0) {
			result = result + (string.Empty + minutes).PadLeft (2, '0');
		} else {
			result += "00";
		}
		
		result.Trim ();

		return result;
	}

	/// <summary>
	/// Same split as FormatTimeM, but returns only the seconds component as two digits: 3,725,000
	/// ms gives "05".
	/// </summary>
	public static string FormatTimeS(long milliSeconds) {
		int seconds = (int)(milliSeconds/1000);

		/// Days
		int days = seconds / (60 * 60 * 24);
		seconds = seconds - (days * (24 * 60  *60));
		
		/// Hours
		int hours = seconds / (60 * 60);
		seconds = seconds - (hours * (60  *60));
		
		/// minutes
		int minutes = seconds / 60;
		seconds = seconds - (minutes * 60);
		
		
		string result = string.Empty;
		
		if (seconds > 0) {
			result = result + (string.Empty + seconds).PadLeft (2, '0');
		} else {
			result += "00";
		}
		
		result.Trim ();
		
		return result;
	}

	public static string FormatNumber(int value) {
		// "N0" rounds to a whole number and groups digits with the space separator, e.g. 1234
		// gives "1 234".
		return value.ToString("N0", NumberFormatter);
	}

	public static string FormatNumber(float value) {
		// The custom pattern keeps at most two decimals and has no grouping, so 3.14159 gives
		// "3.14" and 2.5 gives "2.5". Zero gives an empty string because "#" digits are optional.
		return value.ToString("#.##", NumberFormatter);
	}

	public static string FormatGainNumber(int value) {
		// Zero is special-cased to "0"; other values get a "+" prefix before the grouped number.
		return value == 0 ? "0" : "+" + Helpers.FormatNumber (value);
	}

	public static string FormatGainNumber(float value) {
		// Special-casing zero avoids the empty string the "#.##" pattern gives for 0.
		return value == 0 ? "0" : "+" + Helpers.FormatNumber (value);
	}

	/// <summary>
	/// Posts a debug log to the server and shows the result with DrillLog's HUD.Applies only to non-release builds.
	/// </summary>
	/// <returns>The debug.</returns>
	/// <param name="dict">Dict.</param>
	public static WWW PostDebug(Dictionary<string, string> dict) {
		if (GameManager.instance.ForceOffline) {
			return null;
		}
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add ("Content-Type", "application/json");
		headers.Add ("charset", "utf-8");
		// Adds to the caller's dictionary, so the caller sees these keys afterwards.
		// Dictionary.Add throws if the dictionary already has a UserId or ClientTime key.
		dict.Add ("UserId", SignalRClient.instance.userId);
		// Local time is sent here, unlike PostClientLog, which sends UTC.
		dict.Add ("ClientTime", DateTime.Now.ToString());
		string serializedJsonString = GameManager.MessageSerializer.SerializeObject(dict);
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(serializedJsonString);
		
		// WWW starts the POST asynchronously; the returned object is what a caller yields on or
		// polls to get the response.
		WWW www = new WWW("http://debug-server.example/api/debug/post", bytes, headers);
		if (!string.IsNullOrEmpty (www.error)) {
			Debug.LogError ("PostDebug error: " + www.error);
		}
		return www;
	}

	/// <summary>
	/// Posts a log to the server.
	/// </summary>
	/// <returns>The post client.</returns>
	/// <param name="message">Message.</param>
	public static WWW PostClientLog(string message, string severity = "error") {
		GameManager gameManager = GameManager.instance;
		BuildConfiguration buildConfiguration = gameManager.ActiveBuildConfiguration;
		/// Shortcut out early if it's a release build, if there are no errors to report,
		/// or if we're forcing offline mode.
		if (message == null || buildConfiguration.Branch == "release" || gameManager.ForceOffline) {
			// Nothing is sent for a null message, on the "release" branch, or when offline is
			// forced, and null is returned.
			return null;
		}
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add ("Content-Type", "application/json");
		headers.Add ("charset", "utf-8");
		Dictionary<string, string> dict = new Dictionary<string, string>();
		// The player name falls back to a fixed text when no player model is loaded yet.
		dict.Add ("Name", gameManager.playerModel != null ? gameManager.playerModel.Name : "not loaded");
		dict.Add ("UserId", SignalRClient.instance.userId);
		dict.Add ("BuildId", BuildConfigurationManager.Instance.BuildId);
		// The client time is sent as UTC so entries from different time zones can be compared.
		dict.Add ("ClientTime", DateTime.Now.ToUniversalTime().ToString());
		dict.Add ("Message", message);
		dict.Add ("Severity", severity);

		string serializedJsonString = GameManager.MessageSerializer.SerializeObject(dict);
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(serializedJsonString);
		
		DrillLog.Log ("post log: " + serializedJsonString);
		// The scheme follows the build's ServerSecureConnection flag, then ServerHostPort and the
		// logerror path are appended, so the log goes to the same server the build is configured
		// for.
		string url_proto = buildConfiguration.ServerSecureConnection ? "https" : "http";
		string url_server = string.Format("{0}://{1}", url_proto, buildConfiguration.ServerHostPort);
		string url = string.Format("{0}/api/debug/logerror", url_server);
		WWW www = new WWW(url , bytes, headers);

		if (!string.IsNullOrEmpty (www.error)) {
			Debug.LogError ("PostClientLog error: " + www.error);
		}
		return www;
		
	}

	public static bool IsHDAssetsRequired() {
		// HD needs a pixel ratio of at least 1.65 and also passes both hardware checks below;
		// failing either check forces false.
		bool isHDAssetsRequired = GetPixelRatio () >= 1.65f;
		// GetPixelRatio is called again only for logging; it depends only on screen size, so it
		// returns the same value.
		Debug.Log ("PixelRatio=" + GetPixelRatio ());
		Debug.Log ("MaxTextureSize=" + SystemInfo.maxTextureSize);
		Debug.Log ("SysMem + GFXMem =" + (SystemInfo.systemMemorySize + SystemInfo.graphicsMemorySize));

		// iPad2 has pixelratio 2 but was not in the list above, so added extra checks
		if (SystemInfo.maxTextureSize < 4096 || (SystemInfo.systemMemorySize + SystemInfo.graphicsMemorySize) < 1024) {
			isHDAssetsRequired = false;
		}

		return isHDAssetsRequired;
	}

	/// <summary>
	/// Returns current pixel ratio for the device where we play now.
	/// </summary>
	/// <returns>The ratio.</returns>
	public static float GetPixelRatio () {
		float ratio = 1;

		/// Estimating best pixel ratio based on screen resolution
		int deviceExpectedResolution = Math.Min (Screen.width, Screen.height);
		if (deviceExpectedResolution >= 1280) {
			ratio = 2;
		} else if (deviceExpectedResolution < 640) {
			ratio = 0.5f;
		}

		/// Calculating pixel ratio using coefs a and b for dependece
		/// y = ax + b between pixel ratio (y axis) and screen resolution (x axis).
		/// We suppose that we have line on the graph for dependency dpi and resolution (x,y)
		/// for Ipad 2 (2.0, 1024), Iphone 2 (1.0, 480), Iphone 4 (2.9, 960).
		/// It allows to get pixel ratio for more devices.
		/// This way is applied because current device profile determination functionality is extremely buggy.
		int min = Mathf.Min (Screen.width, Screen.height);
		int max = Mathf.Max (Screen.width, Screen.height);
		float maxToMinRatio = max / (float)min;
		float a = -289.81f;
		float b = 1154.41f;
		// Worked numbers: a 2048x1536 screen has max/min 1.333, so the divisor is
		// -289.81*1.333+1154.41 = 768 and the ratio is 1536/768 = 2. A 1136x640 screen has max/min
		// 1.775, a divisor of about 640, and a ratio of about 1.
		float currentPixelRatio = a * maxToMinRatio + b;
		// This result replaces the resolution-bucket value computed above, so only the line-fit
		// estimate is returned.
		ratio = min / currentPixelRatio;

		return ratio;
	}

	/// <summary>
	/// Returns null for a null or empty array.
	/// </summary>
	public static T GetRandom<T> (T[] array) where T : Object {
		if (array == null || array.Length == 0) {
			return null;
		}

		// The integer Random.Range excludes its upper bound, so every index from 0 to Length-1 is
		// equally likely.
		int a = Random.Range(0, array.Length);
		return array [a];
	}

	public static string TileTypeToString(MapTileType type) {
		// The key is the enum member name in upper case appended to the prefix, so each tile type
		// needs a matching localization entry.
		return LocalizationManager.GetText("LOC_MAPTILE_" + type.ToString().ToUpper());
	}

	/// <summary>
	/// Only ranks 1 to 5 have names; any other value gives an empty string.
	/// </summary>
	public static string RankToString(int rank) {

		switch (rank) {
		case 1:
			return LocalizationManager.GetText("LOC_RANK_REGULAR");
		case 2:
			return LocalizationManager.GetText("LOC_RANK_RUGGED");
		case 3:
			return LocalizationManager.GetText("LOC_RANK_VETERAN");
		case 4:
			return LocalizationManager.GetText("LOC_RANK_NOTORIOUS");
		case 5:
			return LocalizationManager.GetText("LOC_RANK_LEGENDARY");
		}

		return string.Empty;
	}

	/// <summary>
	/// Same 1 to 5 range as RankToString; other ranks give an empty string.
	/// </summary>
	public static string RankToRoman(int rank) {
		switch (rank) {
		case 1:
			return "I";
		case 2:
			return "II";
		case 3:
			return "III";
		case 4:
			return "IV";
		case 5:
			return "V";
		}
		
		return string.Empty;
	}

	/// <summary>
	/// 2 or less is short, 4 or more is long, so only 3 falls through to medium.
	/// </summary>
	public static string RangeToString(int range) {
		if (range >= 4) {
			return LocalizationManager.GetText("LOC_RANGE_LONG");
		} else if (range <= 2) {
			return LocalizationManager.GetText("LOC_RANGE_SHORT");
		}
		
		return LocalizationManager.GetText("LOC_RANGE_MEDIUM");
	}
	
	/// <summary>
	/// 1 or less is slow, 1.5 or more is fast, and values in between, such as 1.2, are medium.
	/// </summary>
	public static string SpeedToString(float speed) {
		if (speed >= 1.5) {
			return LocalizationManager.GetText("LOC_SPEED_FAST");
		} else if (speed <= 1) {
			return LocalizationManager.GetText("LOC_SPEED_SLOW");
		}
		
		return LocalizationManager.GetText("LOC_SPEED_MEDIUM");
	}

	/// <summary>
	/// Words exist only for 1 to 10; other numbers give an empty string.
	/// </summary>
	public static string NumbersToString(int number) {
		switch (number) {
		case 1:
			return LocalizationManager.GetText("LOC_ONE");
		case 2:
			return LocalizationManager.GetText("LOC_TWO");
		case 3:
			return LocalizationManager.GetText("LOC_THREE");
		case 4:
			return LocalizationManager.GetText("LOC_FOUR");
		case 5:
			return LocalizationManager.GetText("LOC_FIVE");
		case 6:
			return LocalizationManager.GetText("LOC_SIX");
		case 7:
			return LocalizationManager.GetText("LOC_SEVEN");
		case 8:
			return LocalizationManager.GetText("LOC_EIGHT");
		case 9:
			return LocalizationManager.GetText("LOC_NINE");
		case 10:
			return LocalizationManager.GetText("LOC_TEN");
		}

		return string.Empty;
	}

	public static string GetImageName(string productIndentifier) {

		// Test and live identifiers of the same pack share one image; unknown identifiers fall
		// back to the bag image.
		switch (productIndentifier) {
			/* AppStore identifiers */
			case "CP_WEST_FISTFUL_OF_DIAMONDS":
			case "CP_WEST_TEST_FISTFUL_OF_DIAMONDS":
				return "ui_shop_diamonds_fistful";
			case "CP_WEST_BAG_OF_DIAMONDS":
			case "CP_WEST_TEST_BAG_OF_DIAMONDS":
				return "ui_shop_diamonds_bag";
			case "CP_WEST_CRATE_OF_DIAMONDS":
			case "CP_WEST_TEST_CRATE_OF_DIAMONDS":
				return "ui_shop_diamonds_crate";
			case "CP_WEST_WAGON_OF_DIAMONDS":
			case "CP_WEST_TEST_WAGON_OF_DIAMONDS":
				return "ui_shop_diamonds_wagon";
			case "CP_WEST_WAREHOUSE_OF_DIAMONDS":
			case "CP_WEST_TEST_WAREHOUSE_OF_DIAMONDS":
				return "ui_shop_diamonds_warehouse";
			default:
				return "ui_shop_diamonds_bag";
		}
	}

	public static string GetLocalizedProductName(string productIdentifier) {
		// The test prefix is checked first because it also starts with the live prefix; checking
		// the live prefix alone would leave "TEST_" in the key.
		string dataPrefix = "CP_WEST_";
		if (productIdentifier.StartsWith("CP_WEST_TEST_")) {
			dataPrefix = "CP_WEST_TEST_";
		}
		
		if(productIdentifier.StartsWith(dataPrefix)) {
			// Test and live products map to the same key, e.g. both "CP_WEST_TEST_BAG_OF_DIAMONDS"
			// and "CP_WEST_BAG_OF_DIAMONDS" give "LOC_BAG_OF_DIAMONDS". Identifiers without either
			// prefix give an empty string.
			return LocalizationManager.GetText("LOC_" + productIdentifier.Substring(dataPrefix.Length));
		}

		return string.Empty;
	}

	/// <summary>
	/// Used when we want to know based on a given card determine if and what IAP offer should be shown for that card,
	/// based on a maximum rank, e.g. used in the Saloon when we want to show a specific Card that can be bought for a reduced price.
	/// </summary>
	/// <returns><c>true</c>, if higher IA passcard available was gotten, <c>false</c> otherwise.</returns>
	/// <param name="cardName">Card name.</param>
	/// <param name="rank">Rank.</param>
	public static bool HasHigherIAPCardAvailable(CardName cardName, int rank) {
		// Scans every product for the same card name at a strictly greater rank and asks whether
		// that product has a usable schedule.
		List<InAppPurchaseProduct> products = GameManager.instance.gameEconomyData.InAppPurchaseProductData;
		for (int i = 0; i < products.Count; i++) {
			if (products[i].CardName == cardName && products[i].CardRank > rank) {
				// Passing false ignores purchase limits, so a higher-rank offer counts as
				// available even when the player has bought it the maximum number of times.
				int scheduleIdHigher = GetAvailableIAPScheduleId (products[i].Id, false);
				if (scheduleIdHigher != -1) {
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Finds and returns the first in-app purchase product that it should sell to the player 
	/// based on several factors like the current state of the character, 
	/// </summary>
	/// <returns>The available IAP scheduleid.</returns>
	/// <param name="productId">Product identifier.</param>
	public static int GetAvailableIAPScheduleId(string productId, bool checkboughtAmount = true) {
		// Returns the id of the first schedule in list order that passes every check below, or -1.
		// Checks run in order: product exists, product active, player lacks its booster,
		// card-package rules, silver-pack rules, then the schedules.
		GameManager gameManager = GameManager.instance;
		PlayerModel playerModel = gameManager.playerModel;
		InAppPurchaseProduct product = gameManager.gameEconomyData.GetInAppPurchaseProduct(productId);
		
		if (product == null) {
			return -1;
		}

		if (product.Active == false) {
			return -1;
		}

		// A player who already holds the product's booster type is not offered the product.
		if (playerModel.HasBooster(product.BoosterType)) {
			return -1;
		}
		
		// validation for card packages
		if (product.CardName != CardName.None) {
			BuildingModel saloon = playerModel.Town.GetBuilding(BuildingType.Saloon);
			if (saloon == null) {
				return -1;
			}
			
			CardData productCardData = gameManager.gameEconomyData.GetCardData (CardData.GetId(product.CardName, product.CardRank));
			if (productCardData == null) {
				return -1;
			}

			// evaluates if Product can be displayed on current saloon level
			if (saloon.Level > productCardData.SaloonLevelLock || saloon.Level < productCardData.SaloonLevelUnlock) {
				return -1;
			}

			// don't display IAP if a higher IAP is available (thus being 'ranked up')
			if (HasHigherIAPCardAvailable (product.CardName, product.CardRank)) {
				return -1;
			}
		}

		#region validate code below here only if nothing is disabled / none continue statements are encountered above here
		// Silver packs need a saloon and the player model's own availability check before any
		// schedule is considered.
		if (product.BoosterType == BoosterType.SilverPack) {
			BuildingModel saloon = playerModel.Town.GetBuilding(BuildingType.Saloon);
			if (saloon == null) {
				return -1;
			}

			if (!gameManager.playerModel.IsSilverPackAvailable()) {
				return -1;
			}
		}
		
		List<InAppPurchaseSchedule> scheduleList = gameManager.gameEconomyData.GetInAppPurchaseSchedule(productId);
		for (int i = 0; i < scheduleList.Count; i ++) {
			InAppPurchaseSchedule schedule = scheduleList[i];
			// A time-limited schedule is usable only strictly between its start and end times; at
			// exactly StartTime or EndTime it is skipped. Schedules without a time limit skip this
			// check.
			if (schedule.TimeLimited && (schedule.StartTime >= gameManager.UtcTimeStamp || gameManager.UtcTimeStamp >= schedule.EndTime)) {
				continue;
			}

			// An AvailableAmount of 0 means no purchase limit. With a limit of 3 and 3 purchases
			// already made, the schedule is skipped and the next one is tried.
			if (schedule.AvailableAmount != 0 && checkboughtAmount) {
				int amount = playerModel.GetBoughtIAPAmount(schedule.Id);
				if (amount >= schedule.AvailableAmount) {
					continue;
				}
			}
			
			return schedule.Id;
		}
		#endregion

		return -1;
	}

	public static string GetTrapImageName (BuildingType buildingType) {
		// Only the two trap building types have images; any other type gives an empty string.
		switch (buildingType) {
		case BuildingType.Mine:
			return "unit_image_booby_trap";
		case BuildingType.MudPit:
			return "unit_image_quicksand_trap";
		}
		
		return string.Empty;
	}

	public static string GetImageName (BuildingType buildingType) {

		// Both totem types reuse the road icon; building types not listed give an empty string.
		switch (buildingType) {
			case BuildingType.Bank:
				return "ui_icon_unlock_bank";
			case BuildingType.Barn:
				return "ui_icon_unlock_barn";
			case BuildingType.Camp:
				return "ui_icon_unlock_camp";
			case BuildingType.Courthouse:
				return "ui_icon_unlock_courthouse";
			case BuildingType.Farm:
				return "ui_icon_unlock_farm";
			case BuildingType.Fort:
				return "ui_icon_unlock_fort";
			case BuildingType.ProspectorsCabin:
				return "ui_icon_unlock_cabin";
			case BuildingType.Road:
				return "ui_icon_unlock_road";
			case BuildingType.Saloon:
				return "ui_icon_unlock_saloon";
			case BuildingType.SheriffsOffice:
				return "ui_icon_unlock_sheriffs";
			case BuildingType.PonyExpress:
				return "ui_icon_unlock_pony_express";
			case BuildingType.MedicineWagon:
				return "ui_icon_unlock_medicine_wagon";
			case BuildingType.EarthTotem:
			case BuildingType.SkyTotem:
				return "ui_icon_unlock_road";
			case BuildingType.Furnace:
				return "ui_icon_unlock_smelter";
			case BuildingType.SteelStorage:
				return "ui_icon_unlock_steelstorage";
			case BuildingType.RailStation:
				return "ui_icon_unlock_stationtrain";
			case BuildingType.Mine:
				return "ui_icon_unlock_tntmine";
			case BuildingType.MudPit:
				return "ui_icon_unlock_mudpit";
		}

		return string.Empty;
	}

	public static string GetSpeedUpIconImageName(WestModel.CardName cardName) {
		// JakobAmmann uses the building-upgrade timer icon, the other listed cards share the
		// medicine-wagon timer, and unlisted cards give an empty string.
		switch (cardName) {
		case WestModel.CardName.MrGoodyGoods:
			return "ui_icon_medicinewagon_timer";
		case WestModel.CardName.WealthyWilliam:
			return "ui_icon_medicinewagon_timer";
		case WestModel.CardName.JakobAmmann:
			return "ui_icon_building_upgrade_timer";
		case WestModel.CardName.FrankJones:
			return "ui_icon_medicinewagon_timer";
		case WestModel.CardName.JamesSpencer:
			return "ui_icon_medicinewagon_timer";
		case WestModel.CardName.GangOfBuckaroos:
			return "ui_icon_medicinewagon_timer";
		case WestModel.CardName.SpiritHealer:
			return "ui_icon_medicinewagon_timer";
		}

		return string.Empty;
	}

	public static string GetImageName(CharacterType characterType) {
		// Character types not listed fall back to the gunslinger image, so a sprite name is always
		// returned.
		switch (characterType) {
		case CharacterType.Bandit:
			return "unit_image_bandit";
		case CharacterType.BarrelRoller:
			return "unit_image_barrel_roller";
		case CharacterType.Deputy:
			return "unit_image_deputy";
		case CharacterType.DynamiteLady:
			return "unit_image_dynamite_thrower";
		case CharacterType.GatlingGun:
			return "unit_image_gatlinggun";
		case CharacterType.Mercenary:
			return "unit_image_mercenary";
		case CharacterType.PinkertonAgent:
			return "unit_image_pinkerton";
		case CharacterType.Ranger:
			return "unit_image_ranger";
		case CharacterType.Shaman:
			return "unit_image_shaman";
		case CharacterType.Sheriff:
			return "unit_image_sheriff";
		case CharacterType.Gunslinger:
			return "unit_image_gunslinger";
		case CharacterType.FortyNiner:
			return "unit_image_fortyniner";
		case CharacterType.TinMan:
			return "unit_image_tinman";
		case CharacterType.Wrangler:
			return "unit_image_wrangler";
		case CharacterType.Bigfoot:
			return "unit_image_bigfoot";
        case CharacterType.Jim:
            return "special_image_jim_the_magician";
        }

		return "unit_image_gunslinger";
	}

	public static string GetLargeCardName(int rank) {
		// The rank number is appended as is, e.g. rank 3 gives "ui_unit_large_card_bg_3".
		return "ui_unit_large_card_bg_" + rank;
	}

	public static string GetGuardSmallImageName(CharacterType characterType) {
		// Only four guard types have icons; every other type falls back to the sheriff icon.
		switch (characterType) {
		case CharacterType.Deputy:
			return "icon_character_deputy";
		case CharacterType.DynamiteLady:
			return "icon_character_tnt_sally";
		case CharacterType.PinkertonAgent:
			return "icon_character_pinkerton";
		case CharacterType.Sheriff:
			return "icon_character_sheriff";
		}

		return "icon_character_sheriff";
	}

	public static string GetSmallSpriteName(CharacterType characterType) {
		// Builds the same medium-size name as GetMediumSpriteName(CharacterType).
		return "ui_unit_medium_" + characterType.ToString().ToLower();
	}

	public static string GetMediumSpriteName(CharacterType characterType) {
		return "ui_unit_medium_" + characterType.ToString().ToLower();
	}

	public static string GetMediumSpriteName(string cardId) {
		// Uses the text before the first underscore, e.g. "Sheriff_3" gives
		// "ui_unit_medium_sheriff". An id without an underscore makes IndexOf return -1, and
		// Substring then throws.
		string type = cardId.Substring(0, cardId.IndexOf("_"));
		return "ui_unit_medium_" + type.ToLower();
	}

	public static string GetLargeSpriteName(string cardId) {
		// Unlike the medium variant, the whole card id is kept, only lower-cased.
		return "ui_unit_large_" + cardId.ToLower();
	}

	public static string GetLargeSpriteBG() {
		return "ui_unit_large_bg_instantresourcecard_1";
	}

	public static string GetAbilityBattleSpriteName(BattleAbilityType type) {

		// Types without a battle icon, such as None and Deployment, fall back to the rally icon.
		switch (type) {
			case BattleAbilityType.Rally:
				return "ui_icon_fort_card_rally";
			case BattleAbilityType.Stun:
				return "ui_icon_fort_card_stun";
			case BattleAbilityType.Damage:
				return "ui_icon_fort_card_damage";
			case BattleAbilityType.Heal:
				return "ui_icon_fort_card_heal";
		}

		return "ui_icon_fort_card_rally";
	}

	public static string GetAbilityFortSpriteName(BattleAbilityType type) {
		// Unlisted types return a name from the "ui_battle_card" family rather than the
		// "ui_icon_fort_card" icons above.
		switch (type) {
		case BattleAbilityType.None:
			return "ui_icon_fort_card_blank";
		case BattleAbilityType.Deployment:
			return "ui_icon_fort_card_deployment";
		case BattleAbilityType.Rally:
			return "ui_icon_fort_card_rally";
		case BattleAbilityType.Stun:
			return "ui_icon_fort_card_stun";
		case BattleAbilityType.Damage:
			return "ui_icon_fort_card_damage";
		case BattleAbilityType.Heal:
			return "ui_icon_fort_card_heal";
		}
		
		return "ui_battle_card_rally";
	}

	public static string GetAbilityUpgradeSpriteName(BattleAbilityType type) {
		// None shares the rally timer icon, which is also the fallback for unlisted types.
		switch (type) {
		case BattleAbilityType.None:
			return "ui_icon_timer_rally";
		case BattleAbilityType.Deployment:
			return "ui_icon_timer_deployment";
		case BattleAbilityType.Rally:
			return "ui_icon_timer_rally";
		case BattleAbilityType.Stun:
			return "ui_icon_timer_stun";
		case BattleAbilityType.Damage:
			return "ui_icon_timer_damage";
		case BattleAbilityType.Heal:
			return "ui_icon_timer_heal";
		}
		
		return "ui_icon_timer_rally";
	}

	public static string GetBuildingName(BuildingType type) {
		// The key is the building type's enum name in upper case after the prefix.
		string key = "LOC_BUILDING_NAME_" + type.ToString().ToUpper();
		return LocalizationManager.GetText(key);
	}

	public static string GetCurrencyType (CurrencyType type) {
		string key = "LOC_CURRENCY_TYPE_" + type.ToString().ToUpper();
		return LocalizationManager.GetText(key);
	}

	public static string GetLocalizedCardEffect(CardData cardData) {
		// Effect and short-description texts differ only by key prefix; both are filled in by
		// GetLocalizedCardData.
		string key = "LOC_CARD_EFFECT_DESC_" + cardData.Name.ToString().ToUpper();
		return GetLocalizedCardData(cardData, key);
	}

	public static string GetLocalizedCardDescription(CardData cardData) {
		string key = "LOC_CARD_SHORT_DESC_" + cardData.Name.ToString().ToUpper();
		return GetLocalizedCardData(cardData, key);
	}

	private static string GetLocalizedCardData(CardData cardData, string key) {

		// GiveCurrency cards fill the text with a grouped amount, the boost cards fill it with a
		// formatted duration, and all other effect types use the plain text for the key. A missing
		// "amount" or "boost" parameter makes the dictionary indexer throw.
		switch (cardData.EffectType) {
			case CardEffectType.GiveCurrency: {
					long amount;
					if (Int64.TryParse(getCurrencyAmount(cardData.EffectParams), out amount)) {
						// The amount is passed as a format argument to GetText, so the localized
						// text must contain a placeholder for it.
						return LocalizationManager.GetText(key, LocalizeCurrencyAmount(amount));
					} else {
						Debug.LogError("GED contains unknown value '" + getCurrencyAmount(cardData.EffectParams) + "'"
							+ " for card name='" + cardData.Name.ToString() + "' effect parameter='amount'."
							+ " Change value to number a valid number.");
						// A non-numeric amount is logged and this marker text is shown instead of
						// a localized sentence.
						return "LOCALIZATION_ERROR";
					}
				}
			case CardEffectType.RaidCooldownBoost:
			case CardEffectType.AbilityUpgradeBoost:
			case CardEffectType.BuildingUpgradeBoost:
			case CardEffectType.GuardUpgradeBoost:
			case CardEffectType.RecruitCooldownBoost:
			case CardEffectType.PartyBoost: {
					long boost;
					if (Int64.TryParse(getTimeBoost(cardData.EffectParams), out boost)) {
						// The boost is read as seconds: 5400 becomes a 1 h 30 min span, which
						// FormatTime2ofDHMS renders as hours and minutes with localized units.
						return LocalizationManager.GetText(key, FormatTime2ofDHMS (TimeSpan.FromSeconds (boost)));
					} else {
						Debug.LogError("GED contains unknown value '" + getTimeBoost(cardData.EffectParams) + "'"
							+ " for card name='" + cardData.Name.ToString() + "' effect parameter='boost'."
							+ " Change value to number in seconds.");
						return "LOCALIZATION_ERROR";
					}
				}
		}
		
		return LocalizationManager.GetText(key);
	}
	
	private static string LocalizeCurrencyAmount(long amount) {
		// Uses invariant-culture grouping, e.g. 1234567 gives "1,234,567". Zero gives an empty
		// string because the pattern has no required digit.
		NumberFormatInfo japaneseFormat = CultureInfo.InvariantCulture.NumberFormat;
		
		return amount.ToString("##,#", japaneseFormat);
	}

	private static string getCurrencyAmount(Dictionary<string, string> cardParams) {
		return cardParams["amount"];
	}
	
	private static string getTimeBoost(Dictionary<string, string> cardParams) {
		return cardParams["boost"];
	}
	

	/// <summary>
	/// Animates a pending reward that was given by the server. The reward text is spawned at the
	/// phsyical tile where the event took place, in the style of "+2 steel", and rise up
	/// into the billboard.
	/// </summary>
	/// <param name="cameraController">Camera controller.</param>
	/// <param name="startWorldPos">Start world position.</param>
	public static void AnimatePendingBonus(CameraController camera, Vector3 startWorldPos, int amount, RewardType type, AnimComplete onAnimationReady = null ) {
		// The world position is projected to the screen, then the town HUD creates and starts the
		// collect animation there. onAnimationReady is passed through unchanged.
		Vector3 startScreenPos = camera.GetScreenPosition(startWorldPos);
		CollectAnim anim = TownManager.instance.townView.hud.CreateCollectAnim(type);
		anim.StartAnimation(startScreenPos, amount, onAnimationReady, type, 1);
	}

	public static int AdjustPendingRewardAmount(int value, int currencyBeforeReward, int capacity, PendingReward pendingReward) {
		// Worked numbers: capacity 1000, 950 held and a reward of 80 leaves 50 free, so 50 is
		// returned and the cut is logged. If the player already holds more than capacity, free is
		// negative and so is the result.
		int free = capacity - currencyBeforeReward;
		if (value > free) {
			DrillLog.Log ("AdjustPendingReward: Adjusted " + pendingReward.type + " " + value + " to " + free + " due to capacity limit.");
		}
		return Math.Min (free, value);
	}

	public static string FindHighestRankingCard(PlayerModel playerModel, List<CharacterType> typesToChoseFrom, int saloonLevel) {
		GameEconomyData gameEconomyData = GameManager.instance.gameEconomyData;
		// The gunslinger card id is the fallback when no card qualifies or none is picked.
		string resultingCardId = gameEconomyData.GetCardData(CharacterType.Gunslinger).Id;
		
		List<KeyValuePair<string, int>> listOfCards = new List<KeyValuePair<string, int>>();
		int totalCardValue = 0;
		for (int i = 0; i < gameEconomyData.CardData.Count; i ++) {
			if (typesToChoseFrom.Contains (gameEconomyData.CardData [i].CharacterType)
				&& gameEconomyData.CardData [i].SaloonLevelUnlock <= saloonLevel) {
				// Each qualifying card is weighted by its SaloonLevelUnlock, and the stored value
				// is the running total. Cards A (unlock 1) and B (unlock 3) get totals 1 and 4.
				totalCardValue += gameEconomyData.CardData [i].SaloonLevelUnlock;
				KeyValuePair<string, int> keyValuePair = new KeyValuePair<string, int>(gameEconomyData.CardData [i].Id, totalCardValue);
				listOfCards.Add (keyValuePair);
			}
		}

		// rand is in 0..total-1; the first entry whose running total exceeds it wins. With totals
		// 1 and 4, rand 0 picks A and 1 to 3 pick B, a 3-in-4 chance for B. Cards with unlock 0
		// add no weight and are never picked. A total of 0 keeps the fallback.
		int rand = Random.Range (0, totalCardValue);
		for (int i = 0; i < listOfCards.Count; i ++) {
			if (rand < listOfCards [i].Value) {
				resultingCardId = listOfCards [i].Key;
				break;
			}
		}

		return resultingCardId;
	}

	/// <summary>
	/// Get the amount of lines that this message would be divided into.
	/// Notice: This does not take into account the adaptive 
	/// </summary>
	/// <returns>The line count.</returns>
	/// <param name="message">Message.</param>
	public static int GetLineCount(string message) {
		// Counts newline characters plus one, so an empty string counts as one line and a trailing
		// newline adds an empty last line.
		string[] split = message.Split('\n');
		if (split != null) {
			return split.Length;
		}
		return 1;
	}

	/// <summary>
	/// Gets the crop size for the shared battle report, based on the 
	/// min and max values.
	/// </summary>
	/// <returns>The crop size.</returns>
	/// <param name="camera">Camera.</param>
	/// <param name="cards">Cards.</param>
	/// <param name="minX">Minimum x.</param>
	/// <param name="maxX">Max x.</param>
	/// <param name="minY">Minimum y.</param>
	/// <param name="maxY">Max y.</param>
	public static float[] GetCropSize(UnityEngine.Camera camera, List<RecruitCard> cards, 
		                                  float cropXPadding, float cropYPadding,
		                                  float minX, float maxX, float minY, float maxY) {
		// The min and max arguments are starting bounds that widen to include every card corner's
		// screen position, then padding is added and the result clamped to the screen. The array
		// order minX, maxX, minY, maxY is the layout GetScreenShot expects.
		if (cards == null) {
			return null;
		}
		
		for (int i = 0; i < cards.Count; i++) {
			for (int j = 0; j < cards[i].CardCorners.Length; j++) {
				UnityEngine.Vector3 worldPos = camera.WorldToScreenPoint(cards[i].CardCorners[j].gameObject.transform.position);
				if (worldPos.x < minX) minX = worldPos.x;
				if (worldPos.x > maxX) maxX = worldPos.x;
				if (worldPos.y > maxY) maxY = worldPos.y;
				if (worldPos.y < minY) minY = worldPos.y;
			}
		}
		// HACK for crop and zoom share
		minX -= cropXPadding * GetPixelRatio();
		maxX += cropXPadding * GetPixelRatio();
		minY -= cropYPadding * GetPixelRatio();
		maxY += cropYPadding * GetPixelRatio();
		
		return new float[] {
			Mathf.Max(minX, 0),
			Mathf.Min(maxX, Screen.width),
			Mathf.Max(minY, 0),
			Mathf.Min(maxY, Screen.height)
		};
	}

	public static Texture2D ScaleTexture(Texture2D source,int targetWidth,int targetHeight) {
		// Each target pixel samples the source bilinearly at normalized coordinates, so the source
		// texture must be CPU-readable for GetPixelBilinear to work.
		Texture2D result = new Texture2D(targetWidth,targetHeight,source.format, false);
		for(int i = 0; i < result.height; i++) {
			for(int j = 0; j < result.width; j++) {
				result.SetPixel(j, i, source.GetPixelBilinear(j/(float)result.width, i/(float)result.height));
			}
		}
		// Apply uploads the pixels set above to the GPU; without it the result would not show the
		// scaled image.
		result.Apply();
		return result;
	}
	
	public static byte[] GetScreenShot(float[] size, int screenshotBorder, Color screenshotBorderColor, Texture2D logo) {
		// size is the array from GetCropSize: size[0]..size[1] is the x range and size[2]..size[3]
		// the y range in screen pixels.
		float width = size[1] - size[0];
		float height = size[3] - size[2];
		Texture2D screenshot = new Texture2D(
			(int)width + screenshotBorder * 2,
			(int)height + screenshotBorder * 2,
			TextureFormat.RGB24, false);
		// The whole texture is filled with the border color first, so only the border frame keeps
		// it once the screen area is copied in.
		Color[] colors = screenshot.GetPixels ();
		for (int i = 0; i < colors.Length; i ++) {
			colors[i] = screenshotBorderColor;
		}
		screenshot.SetPixels (colors);
		// ReadPixels copies from the currently active render target into the area inset by the
		// border, so what is captured depends on when in the frame this runs.
		screenshot.ReadPixels (new Rect((int)size[0], (int)size[2],
		                                (int)width, (int)height),
		                       screenshotBorder, screenshotBorder);
		screenshot.Apply (); // computationally expensive
		// On HD devices the capture is halved in both dimensions; the border and logo offsets
		// below use the halved size.
		if (IsHDAssetsRequired() || GameManager.instance.ForceHD) {
			screenshot = ScaleTexture(screenshot, screenshot.width / 2, screenshot.height / 2);
		}
		Color[] logoColors = logo.GetPixels();
		// Texture y starts at the bottom, so this logo area sits twice the border in from the left
		// edge and from the top edge.
		Color[] bottomLeftColors = screenshot.GetPixels(screenshotBorder * 2, screenshot.height - screenshotBorder * 2 - logo.height, logo.width, logo.height);
		for (int i = 0; i < logoColors.Length; i ++) {
			// Alpha blending: where the logo's alpha is 1 the logo pixel is kept, where it is 0
			// the screenshot pixel shows through.
			logoColors[i] = Color.Lerp(bottomLeftColors[i], logoColors[i], logoColors[i].a);
		}
		screenshot.SetPixels(screenshotBorder * 2, screenshot.height - screenshotBorder * 2 - logo.height, logo.width, logo.height, logoColors);
		screenshot.Apply ();
		
		// The bytes are PNG-encoded despite the variable name.
		byte[] jpeg = screenshot.EncodeToPNG ();
		// The temporary texture is destroyed once encoded; the returned byte array does not depend
		// on it.
		Object.Destroy (screenshot); // Cleanup
		
		return jpeg;
	}

	/// <summary>
	/// Finds the RaidSiteType for the RaidSiteEvent that's running right now
	/// </summary>
	/// <returns>The current raid site type.</returns>
	public static RaidSiteType GetCurrentRaidSiteType() {
		GameEconomyData gameEconomyData = GameManager.instance.gameEconomyData;
		// The current server UTC time selects which posse event is the latest one.
		long time = GameManager.instance.UtcTimeStamp;
		return gameEconomyData.PosseEventData.GetLatestEvent(time).RaidSiteType;
	}
}
