/*
 * Wraps the ad network and pays out when a rewarded video finishes. Both rewarded variants record
 * which kind they showed, so RetryRewardedVideo repeats the last kind, and if the network cannot
 * show it the table's retry panel opens. A plain video adds WATCH_AD_COINS to the stored coins and
 * adds XP. A doubling video adds only XP here and passes that amount to the table's
 * showDoubledCoins. A single instance is created on first use.
 */
using UnityEngine;

/// <summary>
/// Banner, interstitial and rewarded videos; a finished rewarded video pays its reward and shows it
/// on the table.
/// </summary>
public class AdManager
{
    public int WATCH_AD_COINS = 100;

    private static AdManager instance;
    private bool isDoubleCoinsVideo;

    public static AdManager getInstance()
    {
        if (instance == null)
        {
            instance = new AdManager();
        }
        return instance;
    }

    public void showAd()
    {
        AdNetwork.ShowBanner();
    }

    public void ShowInterstitial()
    {
        AdNetwork.ShowInterstitial();
    }

    public bool showRewardedVideo()
    {
        isDoubleCoinsVideo = false;
        return AdNetwork.ShowRewardedVideo(onRewardedVideoFinished);
    }

    public bool showRewardedVideoToDoubleCoins()
    {
        isDoubleCoinsVideo = true;
        return AdNetwork.ShowRewardedVideo(onDoubleCoinsVideoFinished);
    }

    public void RetryRewardedVideo()
    {
        bool isShow = isDoubleCoinsVideo ? showRewardedVideoToDoubleCoins() : showRewardedVideo();
        if (!isShow)
        {
            Object.FindObjectOfType<PhotonManager>().showRewardedReTryPanel();
        }
    }

    private void onRewardedVideoFinished()
    {
        // With no coins stored yet, this gives 10000 + 100 = 10100.
        int coins = PlayerPrefs.GetInt("coins", 10000) + WATCH_AD_COINS;
        PlayerPrefs.SetInt("coins", coins);
        LeaderBoardManager leaderBoardManager = LeaderBoardManager.getInstance();
        leaderBoardManager.UpdatePlayerCoins(coins);
        leaderBoardManager.UpdatePlayerXp(leaderBoardManager.REWARDED_AD_XP);
        Object.FindObjectOfType<PhotonManager>().showCoinRewardPanel(WATCH_AD_COINS, leaderBoardManager.REWARDED_AD_XP);
    }

    private void onDoubleCoinsVideoFinished()
    {
        LeaderBoardManager leaderBoardManager = LeaderBoardManager.getInstance();
        leaderBoardManager.UpdatePlayerXp(leaderBoardManager.REWARDED_AD_XP);
        Object.FindObjectOfType<PhotonManager>().showDoubledCoins(leaderBoardManager.REWARDED_AD_XP);
    }
}
