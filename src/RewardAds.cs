using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Keeps one Unity Ads rewarded-video caller alive across scenes and reports outcomes to
/// Common.RewardSuccess and Common.RewardFail.
/// </summary>
public class RewardAds : MonoBehaviour {

    public static RewardAds instance;

    private string rewardedPlacementId = "rewardedVideo";

    void Awake() {
        // Same singleton rule as the other ad classes: the first instance survives, and duplicates
        // are destroyed.
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this) {
            Destroy(gameObject);
        }
    }

    public void CallRewarded() {
        // If no video is ready, nothing is shown and no reward or failure callback follows.
        if (Advertisement.IsReady(rewardedPlacementId)) {
            ShowOptions options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show(rewardedPlacementId, options);
        }
    }

    private void HandleShowResult(ShowResult result) {
        switch (result) {
            case ShowResult.Finished:
                print("The rewarded video was watched to the end.");
                Common.RewardSuccess();
                break;
            case ShowResult.Skipped:
                // A skipped video grants nothing.
                print("The rewarded video was skipped before the end.");
                break;
            case ShowResult.Failed:
                print("The rewarded video failed to be shown.");
                Common.RewardFail();
                break;
        }
    }
}
