/*
 * Runs the game's ads and in-app billing from one persistent scene object: Appodeal banners,
 * interstitials and rewarded videos, Chartboost interstitials, and purchases through OpenIAB.
 * Awake keeps the first instance alive across scenes and destroys later copies. OnEnable
 * subscribes to billing events and starts Chartboost, and Start then initializes billing and
 * Appodeal. Game screens call the public On... methods, which route to an interstitial helper that
 * prefers either Appodeal or Chartboost. A PlayerPrefs "AdsRemoved" value of 1, set when the
 * remove-ads product is bought, suppresses banners and interstitials but not rewarded videos.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using OnePF;
using ChartboostSDK;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;

public class AdsManager : MonoBehaviour, IRewardedVideoAdListener, AdsPlacement
{
	
	/// <summary>
	/// Cached by Instance on first access through FindObjectOfType; Awake does not assign it.
	/// </summary>
	protected static AdsManager _instance = null;
	
	[Header("Appodeal ID")]
	public string appkey;
	
	[Header("Chartboost IDs")]
	public string AppID;
	public string AppSignature;

	[Header("Base64 key")]
	public string base64Key;

	/// <summary>
	/// Raised with the purchased SKU after every successful purchase, whatever the product.
	/// </summary>
	public delegate void OnPurchaseSucceed (string sku);
	public event OnPurchaseSucceed OnPurchaseSucceedCallBack;

	/// <summary>
	/// Raised when Appodeal reports a finished rewarded video, carrying the values stored by
	/// ShowRewardedVideo.
	/// </summary>
	public delegate void OnRewardedVideo(int _valueOfReward, string _rewardAmountType);
	public event OnRewardedVideo OnRewardedVideoCallBack;

	/// <summary>
	/// Keeps Start from initializing OpenIAB more than once; billingSupportedEvent also sets it.
	/// </summary>
	private bool _isInitialized = false;
	/// <summary>
	/// Last non-null inventory from a successful query; ConsumeProduct does nothing until one has
	/// arrived.
	/// </summary>
	private Inventory _inventory;

	public static AdsManager Instance
	{
		get {
			// If no AdsManager exists, this stays null and every later access searches the scene
			// again.
			if( _instance == null ) {
				_instance = FindObjectOfType( typeof( AdsManager ) ) as AdsManager;
			}
			return _instance;
		}
	}

	void Awake()
	{
		// ObjCreated is static, so it survives scene loads: the first object to wake is kept, and
		// any AdsManager in a scene loaded later destroys itself.
		if (!ObjCreated)
		{
			DontDestroyOnLoad(this.gameObject);
			ObjCreated = true;
		}
		else
		{
			Destroy(this.gameObject);
		}
	}
	private static bool ObjCreated = false;

	void OnEnable()
	{
		OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

		// StartChartboost also runs from Start; its remove-then-add of the close handler keeps
		// exactly one subscription.
		StartChartboost();
	}

	void OnDisable()
	{
		OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
		Chartboost.didCloseInterstitial -= Chartboost_didCloseInterstitial;
	}

	void Start()
	{
		// The remove-ads SKU is mapped to the same id on the Google store before billing is
		// initialized.
		OpenIAB.mapSku(Constants.SKU_RemoveAdd, OpenIAB_Android.STORE_GOOGLE, Constants.SKU_RemoveAdd);

		if (!_isInitialized) 
		{
			InitilaizeOpenIAB();
			_isInitialized = true;
		}

		Appodeal.disableLocationPermissionCheck ();
		StartChartboost ();
		Chartboost.cacheInterstitial (CBLocation.Default);
		Chartboost.cacheRewardedVideo(CBLocation.Default);

		Appodeal.initialize(appkey,Appodeal.INTERSTITIAL | Appodeal.BANNER | Appodeal.REWARDED_VIDEO);
		Appodeal.setRewardedVideoCallbacks(this);
	}

	private void InitilaizeOpenIAB()
	{
		var storeKey_GOOGLE = base64Key;
		var storeKey_YANDEX = base64Key;
		var storeKey_SLIDEME = base64Key;
		
		var options = new Options();
		// Timeouts are in milliseconds: 60 seconds for the inventory check and 10 seconds for
		// store discovery.
		options.checkInventoryTimeoutMs = 60000;
		options.discoveryTimeoutMs = 10000;
		options.checkInventory = false;
		options.verifyMode = OptionsVerifyMode.VERIFY_EVERYTHING;
		options.prefferedStoreNames = new [] { OpenIAB_Android.STORE_GOOGLE };
		options.availableStoreNames = new [] { OpenIAB_Android.STORE_GOOGLE };
		// The same base64Key is registered for all three stores, though only the Google store is
		// listed as available.
		options.storeKeys = new Dictionary<string, string> { {OpenIAB_Android.STORE_GOOGLE, storeKey_GOOGLE}, {OpenIAB_Android.STORE_YANDEX, storeKey_YANDEX}, {OpenIAB_Android.STORE_SLIDEME, storeKey_SLIDEME} };
		options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
		
		OpenIAB.init(options);
	}

	public void PurchaseProduct(string sku)
	{
		OpenIAB.purchaseProduct(sku);
	}

	public void ConsumeProduct(string sku)
	{
		// Consuming needs both a cached inventory and a matching purchase in it; otherwise the
		// call is a silent no-op.
		if ((_inventory != null) && _inventory.HasPurchase(sku))
			OpenIAB.consumeProduct(_inventory.GetPurchase(sku));
	}

	public void QueryInventory(string sku)
	{
		OpenIAB.queryInventory(new [] { sku });
	}

	public void ShowBanner()
	{
		if (PlayerPrefs.GetInt ("AdsRemoved") == 1)
			return;

		if (Appodeal.isLoaded (Appodeal.BANNER))
			Appodeal.show (Appodeal.BANNER_BOTTOM);
	}

	public void HideBanner()
	{
		Appodeal.hide (Appodeal.BANNER);
	}

	private void ShowInterstitial()
	{
		if (PlayerPrefs.GetInt ("AdsRemoved") == 1)
			return;

		// We are going to only display an interstitial if it is loaded
		if( Appodeal.isLoaded (Appodeal.INTERSTITIAL )) 
		{
			Appodeal.show (Appodeal.INTERSTITIAL);
		}
	}

	public void ShowRewardedVideo(int reward,string rewardType)
	{
		// Attempt to show the reward if loaded
		if(Appodeal.isLoaded(Appodeal.REWARDED_VIDEO))
		{
			Appodeal.show (Appodeal.REWARDED_VIDEO);
			// Stored only when a video is actually shown; if none is loaded, the previous values
			// remain for the next finished video.
			rewardAmount = reward;
			rewardAmountType = rewardType;
		}
	}

	public void onRewardedVideoLoaded() {}

	public void onRewardedVideoFailedToLoad() {}
	public void onRewardedVideoShown() {}
	public void onRewardedVideoClosed() {}
	/// <summary>
	/// Appodeal's own amount and name are ignored; the values saved by ShowRewardedVideo are passed
	/// on instead.
	/// </summary>
	public void onRewardedVideoFinished(int amount, string name) 
	{
		// Once a reward is successfully earned we will deliver the reward
		// to the game logic here.
		if (OnRewardedVideoCallBack != null)
			OnRewardedVideoCallBack (this.rewardAmount, this.rewardAmountType);
	}

	public void onRewardedVideoClosed(bool Finished) {}

	/// <summary>
	/// Defaults used if a video finishes without ShowRewardedVideo having stored values.
	/// </summary>
	[HideInInspector]public int rewardAmount = 0;
	[HideInInspector]public string rewardAmountType = "rewardType";

	
	//CHARTBOOST ADS//
	
	void StartChartboost()
	{
		Chartboost.CreateWithAppId(AppID, AppSignature);
		Chartboost.setAutoCacheAds(true);
		Chartboost.cacheInterstitial(CBLocation.Default);
		Chartboost.cacheRewardedVideo(CBLocation.Default);
		// Removing first makes repeated calls from OnEnable and Start leave a single handler
		// attached.
		Chartboost.didCloseInterstitial -= Chartboost_didCloseInterstitial;
		Chartboost.didCloseInterstitial += Chartboost_didCloseInterstitial;
	}
	
	void Chartboost_didCloseInterstitial (CBLocation obj)
	{
		Chartboost.cacheInterstitial(CBLocation.Default);
		Chartboost.cacheRewardedVideo(CBLocation.Default);
		
		// Stopping by name only affects coroutines started by name, as both callers do; this
		// cancels the pending two-second fallback so Appodeal is not shown after a Chartboost ad
		// closes.
		StopCoroutine("chartboostCouroutine");
		
		print ("CloseChartBoost_Interstitial");
	}
	
	//DefaultLocationChartBoost//
	void ShowChartBoost_Interstitial()
	{
		if (PlayerPrefs.GetInt ("AdsRemoved") == 1)
			return;

		StartCoroutine("chartboostCouroutine");
	}
	
	IEnumerator chartboostCouroutine() 
	{
		Debug.Log ("Chartboost working");
		
		Chartboost.showInterstitial(CBLocation.Default);
		
		// After two seconds, if no Chartboost view is visible, the Appodeal interstitial is shown
		// instead, when one is loaded.
		yield return new WaitForSeconds(2);
		
		if(!Chartboost.isAnyViewVisible() && Appodeal.isLoaded (Appodeal.INTERSTITIAL))
			Appodeal.show (Appodeal.INTERSTITIAL);
	}
	
	bool HasChartBoostInterstitial()
	{
		if (Chartboost.hasInterstitial(CBLocation.Default))
			return true;
		else
			return false;
	}

	private void SpecialAds_AppodealPriority()
	{
		// Appodeal Priority
		if (PlayerPrefs.GetInt ("AdsRemoved") == 1)
			return;

		// Appodeal first; if no interstitial is loaded, the Chartboost coroutine runs, which may
		// itself fall back to Appodeal two seconds later.
		if (Appodeal.isLoaded (Appodeal.INTERSTITIAL))
			Appodeal.show (Appodeal.INTERSTITIAL);
		else
			ShowChartBoost_Interstitial();
	}

	public void ShowMyChartBoost()
	{
		if (PlayerPrefs.GetInt ("AdsRemoved") == 1)
			return;

		if (Chartboost.hasInterstitial(CBLocation.Default)) 
		{
			Chartboost.showInterstitial(CBLocation.Default);
		}
	}

	
	private void SpecialAds_ChartboostPriority()
	{
		// Chartboost Priority
		if (PlayerPrefs.GetInt ("AdsRemoved") == 1)
			return;

		// Always goes through the coroutine, so Chartboost is tried first and Appodeal is the
		// two-second fallback.
		StartCoroutine("chartboostCouroutine");
	}
	
	private void SpecialAds_RandomPriority()
	{
		// Random Priority
		if (PlayerPrefs.GetInt ("AdsRemoved") == 1)
			return;

		// The integer overload excludes the maximum, so the result is 0 or 1; neither branch falls
		// back to the other network.
		int RandomChoice = UnityEngine.Random.Range(0,2);
		if(RandomChoice == 0)
		{
			if (Chartboost.hasInterstitial(CBLocation.Default)) 
				Chartboost.showInterstitial(CBLocation.Default);
		}
		else
		{
			if (Appodeal.isLoaded (Appodeal.INTERSTITIAL))
				Appodeal.show (Appodeal.INTERSTITIAL);
		}
	}

	private void billingSupportedEvent()
	{
		// Also set by Start right after init, so it is normally already true.
		_isInitialized = true;
		UnityEngine.Debug.Log("billingSupportedEvent");
	}

	private void billingNotSupportedEvent(string error)
	{
		UnityEngine.Debug.Log("billingNotSupportedEvent: " + error);
	}

	private void queryInventorySucceededEvent(Inventory inventory)
	{
		UnityEngine.Debug.Log("queryInventorySucceededEvent: " + inventory);
		// A null inventory keeps the previous cached one.
		if (inventory != null) 
		{
			_inventory = inventory;
		}
	}
	
	private void queryInventoryFailedEvent(string error)
	{
		UnityEngine.Debug.Log("queryInventoryFailedEvent: " + error);
	}

	private void purchaseSucceededEvent(Purchase purchase)
	{
		UnityEngine.Debug.Log("purchaseSucceededEvent: " + purchase.Sku);
		// Only the remove-ads SKU sets the flag; other products are just forwarded to subscribers.
		if (purchase.Sku == Constants.SKU_RemoveAdd)
			PlayerPrefs.SetInt("AdsRemoved", 1);
		if (OnPurchaseSucceedCallBack != null)
			OnPurchaseSucceedCallBack (purchase.Sku);
		// Querying with no SKUs refreshes _inventory through queryInventorySucceededEvent.
		OpenIAB.queryInventory(); // We do this to inform the player of his purchases
	}

	private void purchaseFailedEvent(int errorCode, string errorMessage)
	{
		UnityEngine.Debug.Log("purchaseFailedEvent: " + errorMessage);
	}

	private void consumePurchaseSucceededEvent(Purchase purchase)
	{
		UnityEngine.Debug.Log("consumePurchaseSucceededEvent: " + purchase);
	}

	private void consumePurchaseFailedEvent(string error)
	{
		UnityEngine.Debug.Log("consumePurchaseFailedEvent: " + error);
	}

	// instance class methods
	public void OnGamePause()
	{
		// Pause, complete, replay, main menu, next and loading use Appodeal priority; fail, more
		// games, settings and exit use Chartboost priority.
		SpecialAds_AppodealPriority();
	}
	public void OnGameComplete()
	{
		SpecialAds_AppodealPriority();
	}
	public void OnGameFail()
	{
		SpecialAds_ChartboostPriority();
	}
	public void OnMoreGames()
	{
		SpecialAds_ChartboostPriority();
	}
	
	public void OnSettings()
	{
		SpecialAds_ChartboostPriority();
	}
	
	public void OnReplayButton()
	{
		SpecialAds_AppodealPriority ();
	}
	public void OnMainMenuButton()
	{
		SpecialAds_AppodealPriority ();
	}
	public void OnNextButton()
	{
		SpecialAds_AppodealPriority ();
	}
	public void OnLoadingGameplay (){
		SpecialAds_AppodealPriority ();
	}

	public void OnExit()
	{
		SpecialAds_ChartboostPriority();
	}
	// FINISH
}
