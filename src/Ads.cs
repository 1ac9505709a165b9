/*
 * Fronts AdMob banner and interstitial ads and Unity Ads through one object reached by the static
 * instance field. Awake keeps the first copy alive across scene loads and destroys any later copy.
 * Start picks the Android ids, creates and loads a bottom banner, hides it at once, then
 * initializes Unity Ads. Interstitials are requested and shown in separate calls. Each show method
 * does nothing if its ad has not finished loading, so callers get no signal that an ad was
 * skipped.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using GoogleMobileAds.Api;

public class Ads : MonoBehaviour {

    /// <summary>
    /// Nothing in this class assigns this flag, so Unity Ads is initialized with its default of
    /// false.
    /// </summary>
    private bool testMode;

    private string gameId;

    private string admobAdsId;
    private string admobExtraAdsId;
    private string admobBannerAdsId;

    private InterstitialAd interstial;
    private InterstitialAd extraInterstitial;
    private BannerView bannerView;

    public static Ads instance;

    private string androidGameId = "YOUR_UNITY_ADS_ANDROID_GAME_ID";
    private string iosGameId = "YOUR_UNITY_ADS_IOS_GAME_ID";

    private string androidAdmobId = "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";
    private string iosAdmobId = "";

    private string androidExtraAdmobId = "YOUR_ADMOB_EXTRA_INTERSTITIAL_UNIT_ID";

    private string androidBannerAds = "YOUR_ADMOB_BANNER_UNIT_ID";
    private string iosBannerAds = "";

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        gameId = androidGameId;
        admobAdsId = androidAdmobId;
        admobExtraAdsId = androidExtraAdmobId;
        admobBannerAdsId = androidBannerAds;
        // The banner must exist before HideBanner runs, since HideBanner and ShowBanner call
        // bannerView directly; passing false places it at the bottom.
        RequestBanner(false);
        HideBanner();
        InitUnityAds();
    }

    /// <summary>
    /// Each early return leaves Unity Ads uninitialized without throwing, so ShowUnityAds can call
    /// this again later as a retry.
    /// </summary>
    private void InitUnityAds()
    {
        if (string.IsNullOrEmpty(gameId))
        {
            Debug.LogError("Failed to initialize Unity Ads. Game ID is null or empty.");
            return;
        }

        if (!Advertisement.isSupported)
        {
            Debug.LogWarning("Unable to initialize Unity Ads. Platform not supported.");
            return;
        }

        if (Advertisement.isInitialized)
        {
            Debug.Log("Unity Ads is already initialized.");
            return;
        }

        Debug.Log(string.Format("Initialize Unity Ads using Game ID {0} with Test Mode {1}.", gameId, (testMode ? "enabled" : "disabled")));
        Advertisement.Initialize(gameId, testMode);
    }

    private void RequestBanner(bool isTop)
    {
        if (isTop)
        {
            bannerView = new BannerView(admobBannerAdsId, AdSize.SmartBanner, AdPosition.Top);
        }
        else
        {
            bannerView = new BannerView(admobBannerAdsId, AdSize.SmartBanner, AdPosition.Bottom);
        }
        AdRequest request = new AdRequest.Builder().Build();
        bannerView.LoadAd(request);
    }

    public void HideBanner()
    {
        bannerView.Hide();
    }

    public void ShowBanner()
    {
        bannerView.Show();
    }

    public void RequestInterstitial()
    {
        // Each call destroys and replaces the previous interstitial. ShowInterstitial needs this to
        // have been called before it.
        if (interstial != null)
        {
            interstial.Destroy();
        }
        interstial = new InterstitialAd(admobAdsId);
        AdRequest request = new AdRequest.Builder().Build();
        interstial.LoadAd(request);
    }

    /// <summary>
    /// Shows only a fully loaded ad; one still loading is left as it is and nothing is shown.
    /// </summary>
    public void ShowInterstitial()
    {
        if (interstial.IsLoaded())
        {
            interstial.Show();
        }
    }

    /// <summary>
    /// Same replace-and-load cycle as RequestInterstitial, but for the second interstitial unit
    /// that ShowExtraInter reads.
    /// </summary>
    public void RequestExtraInter()
    {
        if (extraInterstitial != null)
        {
            extraInterstitial.Destroy();
        }
        extraInterstitial = new InterstitialAd(admobExtraAdsId);
        AdRequest request = new AdRequest.Builder().Build();
        extraInterstitial.LoadAd(request);
    }

    public void ShowExtraInter()
    {
        if (extraInterstitial.IsLoaded())
        {
            extraInterstitial.Show();
        }
    }

    public bool IsUnityAdsAvailable()
    {
        return Advertisement.IsReady();
    }

    /// <summary>
    /// When no ad is ready, this only logs and retries initialization, so nothing is shown on this
    /// call and a later call must try again.
    /// </summary>
    public void ShowUnityAds()
    {
        if (Advertisement.IsReady())
        {
            Advertisement.Show();
        }
        else
        {
            Debug.Log("Ads not ready for default placement");
            InitUnityAds();
        }
    }
}
