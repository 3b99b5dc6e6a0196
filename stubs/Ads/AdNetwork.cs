// Stand-in for the ad network: nothing is fetched or shown, the calls are counted. A rewarded video
// is ready unless the setting AD_VIDEO_FILL is "0", and it finishes at once.
using System;

public static class AdNetwork
{
    public static int bannersShown, interstitialsShown, rewardedVideosShown;

    public static void ShowBanner() => bannersShown++;

    public static void ShowInterstitial() => interstitialsShown++;

    public static bool ShowRewardedVideo(Action onFinished)
    {
        if (Environment.GetEnvironmentVariable("AD_VIDEO_FILL") == "0") return false;
        rewardedVideosShown++;
        onFinished();
        return true;
    }
}
