/*
 * Holds shared layout and game constants, plus static helpers that store integers in PlayerPrefs
 * and forward sound, banner, interstitial and rewarded-ad calls to the singletons of the audio and
 * ad classes.
 */
using UnityEngine;

public class Common : MonoBehaviour {

    public static float CENTER_R = 0.5f;
    public static float WIDTH_LIMIT_P = 0.7f;
    public static float SIDE_P = 0.02f;
    public static int MED_COL = 7;
    public static int CELL_ZORDER = 10;
    public static string CURR_BOARD = "BOARD";
    public static string CURR_LEVEL = "LEVEL";
    public static int MAX_LEVEL = 100;
    public static string KEY_FIRST_PLAY = "FIRST_PLAY";
    public static string KEY_REWARD_COUNT = "REWARD_COUNT";

    public static Color32[] lrColors = new Color32[] { new Color32(232, 23, 93, 255), new Color32(247, 219, 79, 255), new Color32(128, 189, 158, 255) };

    public static float NUM_P = 0.9f;

    public static string androidUrl = "https://play.google.com/store/apps/details?id=com.elberio.olvsblocks";

    public static void SetInt(string keyStr, int val)
    {
        PlayerPrefs.SetInt(keyStr, val);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns 0 when the key has never been stored, so on a first run counts such as
    /// KEY_REWARD_COUNT read as 0.
    /// </summary>
    public static int GetInt(string keyStr)
    {
        int result = 0;
        if (PlayerPrefs.HasKey(keyStr))
        {
            result = PlayerPrefs.GetInt(keyStr);
        }

        return result;
    }

    public static void TouchSound()
    {
        AudioPlay.instance.PlayTouch();
    }

    public static void RightSound()
    {
        AudioPlay.instance.PlayFound();
    }

    public static void ClickSound()
    {
        AudioPlay.instance.PlayClick();
    }

    public static void Rate()
    {
        Application.OpenURL(androidUrl);
    }

    public static void HideBanner()
    {
        Ads.instance.HideBanner();
    }

    public static void ShowBanner()
    {
        Ads.instance.ShowBanner();
    }

    /// <summary>
    /// Even counts use RewardAds and odd counts use AdmobRewardedAds; for example, count 0 picks
    /// RewardAds and stores 1, and if RewardSuccess then runs it stores 2, so the next call picks
    /// RewardAds again.
    /// </summary>
    public static void CallReward()
    {
        int count = GetInt(KEY_REWARD_COUNT);
        if (count % 2 == 0)
        {
            RewardAds.instance.CallRewarded();
        }
        else
        {
            AdmobRewardedAds.Inst.CallAdmobReward();
        }
        SetInt(KEY_REWARD_COUNT, count + 1);
    }

    public static void RewardSuccess()
    {
        int count = GetInt(KEY_REWARD_COUNT);
        SetInt(KEY_REWARD_COUNT, count + 1);
        GameScene.Inst.RewardSuccess();
    }

    public static void RewardFail()
    { 
    }

    public static void ShowAds()
    {
        // Random.Range with int bounds excludes the upper bound, so r is 0 to 9 and the
        // interstitial branch takes 8 of 10 values, about 80 percent.
        int r = Random.Range(0, 10);
        if (r < 8)
        {
            Ads.instance.ShowInterstitial();
        }
        else
        {
            // In the remaining 20 percent, Unity Ads is used only when ready, falling back to the
            // interstitial otherwise.
            if (Ads.instance.IsUnityAdsAvailable())
            {
                Ads.instance.ShowUnityAds();
            }
            else
            {
                Ads.instance.ShowInterstitial();
            }
        }
    }

    public static void CreateAds()
    {
        Ads.instance.RequestInterstitial();
    }

    public static void CreateExtraAds()
    {
        Ads.instance.RequestExtraInter();
    }

    public static void ShowExtraAds()
    {
        Ads.instance.ShowExtraInter();
    }
}
