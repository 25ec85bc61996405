using UnityEngine;
using System.Text;
using System.Collections.Generic;
using System;
using JsonFx.Json;
using GoogleMobileAds.Api;
using GooglePlayGames;
using GooglePlayGames.BasicApi;


//This class is responsible for saving and loading preferences, global variables and handles google play game services
public class MetadataDB : MonoBehaviour {
	//const strings
	public const string helpHiddenName = "help_hidden";
	public const string defaultProfileName = "profile_0";
	private const string pubId = "YOUR_AD_UNIT_ID";
	public GameObject loaderPrefab;

	//Global variables
	public static SaveJSON cachedSaveFile;
	public static string saveProfileName;
	public static string cachePath;

	public static bool helpHidden;

	//Google Play games service
	public static GPGSOperations GPGSOps;

	//Language
	public static LanguageJSON LANG;
	
	//JsonFx
	public static JsonReader jsonReader;
	public static JsonWriter jsonWriter;

	//Ads
	public static BannerView topAdBanner;
	public static AdRequest genericAdRequest;
	
	public const float screenTransitionTime = 0.8f,
	blockMoveTime = 0.4f,
	flipMoveTime = 0.45f,
	timeTapBorder = 0.25f,
	hitBlockLocZ = 0.1250517f,
	sqrMagDist = 0.0001f;
	
	public const string gameVersion = "0.5 (arm)";
	
	//Adsopt
	public static int adReqFail;
	
	//json models
	public static SetsModel[] Sets;
	public static List<Mesh> blockModelsAll, blockModels;
	
	//Resources
	public static TextAsset[] defaultBGSet;
	public static Vector3 flatVectScale;
	public static RectTransform overlayPrefab;
	
	//bounds are used in MenuManagers to have started array generation
	public static Bounds menuSetBounds, menuLevelBounds;
	
	public static float screenDPI;
	public static int screenWidth, screenHeight;
	
	public static bool useCloudSave;

	//Colors
	public static Color defaultColor, deactivatedColor;

	public static bool initDone;
	public static bool autologinDone;
	
	void Awake () {
		// The statics survive scene loads, so initialisation runs only once per app session.
		if (initDone) return;

		Application.targetFrameRate = 60;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		jsonWriter = new JsonWriter (new JsonFx.Serialization.DataWriterSettings() {PrettyPrint = false});
		jsonReader = new JsonReader ();

		GameObject instantiator = Instantiate (loaderPrefab) as GameObject;
		InitLoader iLoader = instantiator.GetComponent<InitLoader> ();

		for (int i = 0; i < iLoader.internalTextAssets.Length; i++) {
			// Sets must be loaded before any menu builds its slots.
			InitConfigFile(iLoader.internalTextAssets[i]);
		}

		List<Mesh> loadList = new List<Mesh>(Resources.LoadAll<Mesh>("Models/BlockModels"));
		//Fill the blockModels list with default models
		blockModels = new List<Mesh>(loadList.FindAll(i => !i.name.EndsWith("flat")));
		//Fill blockModelsAll list with the flat border models
		blockModelsAll = new List<Mesh>(loadList.FindAll(i => i.name.EndsWith("flat") == true));

		defaultBGSet = Resources.LoadAll<TextAsset>("LevelData/DefaultBGSet");
		overlayPrefab = iLoader.overlayPrefab;

		cachePath = Application.persistentDataPath + "/level_cache_v1/";

		GPGSOps = new GPGSOperations ();

		//Loading of player prefs
		helpHidden = Convert.ToBoolean (PlayerPrefs.GetInt (helpHiddenName, 0));

		saveProfileName = defaultProfileName;

		string _loadedData = PlayerPrefs.GetString(saveProfileName);
		if (!String.IsNullOrEmpty(_loadedData)) {
			try {
				// Saved prefs hold a compressed string; FlushCachedSaveFile writes it with
				// Dump.CompressOut.
				cachedSaveFile = jsonReader.Read<SaveJSON>(Dump.CompressIn(_loadedData));
			} catch (Exception e) {
				Debug.LogError ("JSON structure of a save file is corrupted. Recreating from scratch. Details: " + e.Message);
			}
		}

		//[JSON Exception] Create JSON model if something went wrong
		if (cachedSaveFile == null) {
			// A missing or unreadable save starts with empty dictionaries so lookups never meet
			// null.
			cachedSaveFile = new SaveJSON();
			cachedSaveFile.setProgress = new Dictionary<string, SetProgressModel>();
			cachedSaveFile.tutorialHidden = new Dictionary<string, bool>();
			cachedSaveFile.version = 1;
		}

		//Ads
		adReqFail = 3;

		genericAdRequest = new AdRequest.Builder().Build();

		topAdBanner = new BannerView(pubId, AdSize.Banner, AdPosition.Top);
		topAdBanner.AdLoaded += HandleAdLoaded;
		topAdBanner.AdFailedToLoad += HandleAdFailedToLoad;

		// The banner starts hidden and is shown only through GenericAdController.
		topAdBanner.Hide ();

		topAdBanner.LoadAd (genericAdRequest);

		//Google Play Game Services
		//Load configuration and cloud save settings
		var config = new PlayGamesClientConfiguration.Builder ().EnableSavedGames ().Build ();
		PlayGamesPlatform.InitializeInstance(config);
		PlayGamesPlatform.Activate ();

		// Cloud save defaults to on when the preference was never stored.
		useCloudSave = Convert.ToBoolean (PlayerPrefs.GetInt ("cloudsave", 1));

		//Colors
		defaultColor = new Color (1.0f, 1.0f, 1.0f, 0.8705f);
		deactivatedColor = new Color (0.5803f, 0.5803f, 0.5803f, defaultColor.a);

		//Misc.
		screenWidth = Screen.width;
		screenHeight = Screen.height;

		flatVectScale = new Vector3 (1.0f, 1.0f, 0.0f);
		
		screenDPI = Screen.dpi;
		
		//Bounds of specified menu items to later generate left start of menu slots
		menuLevelBounds = new Bounds (Vector3.zero, new Vector3 (0.896f, 0.896f, 0.2f));
		menuSetBounds = new Bounds (Vector3.zero, new Vector3 (1.024f, 1.024f, 0.2f));

		//LANG is an global class containing all language specific strings

		string pickLanguage;
		// Asset 0 is the default language, asset 1 is used on Polish systems.
		if (Application.systemLanguage == SystemLanguage.Polish) {
			pickLanguage = iLoader.languageTextAssets [1].text;
		} else {
			pickLanguage = iLoader.languageTextAssets [0].text;
		}

		try {
			LANG = jsonReader.Read<LanguageJSON> (pickLanguage);
		} catch (Exception e) {
			Debug.LogError ("Language file is corrupted. Quiting the game. Details: " + e.Message);
			// Quit returns without setting initDone, so no later code in this method runs.
			Application.Quit ();
			return;
		}

		Destroy (instantiator);

		initDone = true;
	}

	void InitConfigFile (TextAsset textAsset) {
		switch (textAsset.name) {
		case "Sets":
			try {
				Sets = jsonReader.Read<SetsModel[]>(textAsset.text);
			} catch (Exception e) {
				Debug.LogError ("Internal config file is corrupted. Quiting the game. Details: " + e.Message);
				Application.Quit ();
				return;
			}
			break;
		default:
			Debug.LogWarning ("Unknown config file: " + textAsset.name);
			break;
		}
	}

	/// <summary>
	/// Outputs the full cachedSaveFile to player prefs.
	/// </summary>
	/// <param name="useCloudSave">If set to <c>true</c> performs cloud save.</param>
	public static void FlushCachedSaveFile (bool useCloudSave = false) {
		// Local prefs always get the whole save; cloud is written only when asked and the user is
		// signed in.
		string _prefsContent = Dump.CompressOut (jsonWriter.Write (cachedSaveFile));
		PlayerPrefs.SetString (saveProfileName, _prefsContent);
		PlayerPrefs.Save ();
		if (useCloudSave && Social.localUser.authenticated) {
			GPGSOps.SaveState (false);
		}
	}

	public static byte[] GetCachedSaveFile (bool useGzip = true) {
		// Default output is gzip-compressed UTF-8 JSON; pass false for the raw bytes.
		byte[] _prepObject = Encoding.UTF8.GetBytes (jsonWriter.Write (cachedSaveFile));
		if (useGzip) {
			return Dump.CompressOutByte (_prepObject);
		}
		return _prepObject;
	}

	public static void GenericAdController(bool show, bool force = false) {
		if (show) {
			//Load top ad banner if we are:
			//a) forced to show it, or
			//b) in game level and it is allowed to show ads, or
			//c) in any other screen
			if (force ||
			    ScreenFader.loadLevelTarget != ScreenFader.Scene.GameLevelScene ||
			    GameFramework.allowAds) {
				topAdBanner.Show ();
				topAdBanner.Show ();
			}
		} else {
			topAdBanner.Hide();
			topAdBanner.Hide();
		}
	}
	/// <summary>
	/// Callback event when ad fails to load.
	/// </summary>
	public static void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
		//Retries loading the ad a limited number of times on internal error
		if (args.Message == "Internal error" && adReqFail > 0) {
			Debug.LogError ("LoadAd: Internal error. Retrying...");
			adReqFail--;

			topAdBanner.LoadAd (genericAdRequest);
		}
	}
	
	public static void HandleAdLoaded(object sender, EventArgs args) {
		adReqFail = 3;
	}

}
