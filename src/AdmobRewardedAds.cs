using UnityEngine;
using GoogleMobileAds.Api;

/// <summary>
/// Keeps one AdMob rewarded-video loader alive across scenes and reports outcomes to
/// Common.RewardSuccess and Common.RewardFail.
/// </summary>
public class AdmobRewardedAds : MonoBehaviour {

    private RewardBasedVideoAd rewardBasedVideo;
    public static AdmobRewardedAds Inst;

    private string androidAppId = "YOUR_ADMOB_APP_ID";
    private string androidAdmobRewardId = "YOUR_ADMOB_REWARDED_UNIT_ID";

    void Awake() {
        // The first instance becomes the shared one and survives scene loads. Later copies destroy
        // themselves so event handlers are never attached twice.
        if (Inst == null) {
            Inst = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Inst != this) {
            Destroy(gameObject);
        }
    }

    // Use this for initialization
    void Start() {
        string appId = androidAppId;
        MobileAds.Initialize(appId);

        // RewardBasedVideoAd.Instance is a shared singleton, so the handlers below are added once
        // per surviving component.
        this.rewardBasedVideo = RewardBasedVideoAd.Instance;

        // Called when an ad request has successfully loaded.
        this.rewardBasedVideo.OnAdLoaded += this.HandleRewardBasedVideoLoaded;
        // Called when an ad request failed to load.
        this.rewardBasedVideo.OnAdFailedToLoad += this.HandleRewardBasedVideoFailedToLoad;
        // Called when an ad is shown.
        this.rewardBasedVideo.OnAdOpening += this.HandleRewardBasedVideoOpened;
        // Called when the ad starts to play.
        this.rewardBasedVideo.OnAdStarted += this.HandleRewardBasedVideoStarted;
        // Called when the user should be rewarded for watching a video.
        this.rewardBasedVideo.OnAdRewarded += this.HandleRewardBasedVideoRewarded;
        // Called when the ad is closed.
        this.rewardBasedVideo.OnAdClosed += this.HandleRewardBasedVideoClosed;
        // Called when the ad click caused the user to leave the application.
        this.rewardBasedVideo.OnAdLeavingApplication += this.HandleRewardBasedVideoLeftApplication;

        // Starts loading right away so an ad can be ready by the first CallAdmobReward.
        this.RequestRewardBasedVideo();

    }

    private void RequestRewardBasedVideo() {
        string adId = androidAdmobRewardId;
        AdRequest request = new AdRequest.Builder().Build();
        this.rewardBasedVideo.LoadAd(request, adId);
    }

    public void CallAdmobReward() {
        // If no ad has loaded yet, nothing is shown and no reward or failure callback follows, but
        // a new load is started, as one that failed is not requested again.
        if (this.rewardBasedVideo.IsLoaded()) {
            this.rewardBasedVideo.Show();
        }
        else {
            this.RequestRewardBasedVideo();
        }
    }

    public void HandleRewardBasedVideoLoaded(object sender, System.EventArgs args) {
        print("HandleRewardBasedVideoLoaded event received");
    }

    public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
        print("HandleRewardBasedVideoFailedToLoad event received with message: "
                             + args.Message);
        // Only a load failure reaches RewardFail. A closed ad without a reward does not.
        Common.RewardFail();
    }

    public void HandleRewardBasedVideoOpened(object sender, System.EventArgs args) {
        print("HandleRewardBasedVideoOpened event received");
    }

    public void HandleRewardBasedVideoStarted(object sender, System.EventArgs args) {
        print("HandleRewardBasedVideoStarted event received");
    }

    public void HandleRewardBasedVideoClosed(object sender, System.EventArgs args) {
        print("HandleRewardBasedVideoClosed event received");
        // Each shown ad is used up, so the next one is requested as soon as this one closes.
        RequestRewardBasedVideo();
    }

    public void HandleRewardBasedVideoRewarded(object sender, Reward args) {
        string type = args.Type;
        double amount = args.Amount;
        print(
            "HandleRewardBasedVideoRewarded event received for "
                        + amount.ToString() + " " + type);

        // Grants the game reward. Amount and type from the network are only logged.
        Common.RewardSuccess();
    }

    public void HandleRewardBasedVideoLeftApplication(object sender, System.EventArgs args) {
        print("HandleRewardBasedVideoLeftApplication event received");
    }
}
