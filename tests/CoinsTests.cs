/*
 * Plays a table through to the game-over panel after a bet of 100 and checks what each finishing
 * place pays, reading the balance and XP back from PlayerPrefs and from the scene's panels. Each
 * test starts through PlayToGameOver, then presses scene buttons by name with Table.Run and
 * asserts on coins, XP, the ad counters and the loaded scene.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>The bet, the placings' coins and XP, the reward videos and leaving the table.</summary>
public class CoinsTests : TableFixture
{
    /// <summary>
    /// Starts seeded with a bet of 100 and advances until the game-over panel is active; play picks
    /// PlayUntil over RunUntil, and 3000 is the limit given to either.
    /// </summary>
    void PlayToGameOver(int seed, bool play)
    {
        Start(seed: seed, bet: 100);
        if (play) PlayUntil(() => table.unoGameOverPanel.activeSelf, 3000f);
        else RunUntil(() => table.unoGameOverPanel.activeSelf, 3000f);
    }

    /// <summary>
    /// Unset keys read as 10000 coins and 0 XP, so every expected balance below starts from 10000.
    /// </summary>
    int Coins => PlayerPrefs.GetInt("coins", 10000);
    int Xp => PlayerPrefs.GetInt("xp", 0);

    [Theory]
    [InlineData(7, true, 200, 100)]
    [InlineData(15, true, 100, 60)]
    [InlineData(2, false, 50, 30)]
    [InlineData(3, false, 0, 10)]
    public void EachPlaceIsPaidItsCoinsAndXpAfterTheBet(int seed, bool play, int coins, int xp)
    {
        PlayToGameOver(seed, play);
        // The bet comes off first and the place's pay is added, so seed 7 gives 10000 - 100 + 200
        // = 10100.
        Assert.Equal(10000 - 100 + coins, Coins);
        Assert.Equal(xp, Xp);
        Assert.Equal(coins.ToString(), table.unoCoins.text);
        if (coins == 200) Assert.True(LevelManager.getInstance().rateUsShown);
        // The rewarded-video offer must be open exactly when the place paid nothing, which is only
        // the seed-3 row.
        Assert.Equal(coins == 0, table.rewardedVideoUI.activeSelf);
    }

    [Fact]
    public void FourthPlaceWatchesAVideoForCoinsAndThenSkipsTheInterstitial()
    {
        PlayToGameOver(3, false);
        int banners = AdNetwork.bannersShown, interstitials = AdNetwork.interstitialsShown;
        Table.Run("press ShowRewardedVideo");
        // The starting 9900 is the balance after the bet with fourth place paying 0; the video
        // adds 100.
        Assert.Equal(9900 + 100, Coins);
        // The 10 XP from fourth place plus 20 for the video.
        Assert.Equal(10 + 20, Xp);
        Assert.Equal("You have received 100 coins.", table.adRewardedPanel.transform.Find("message").GetComponent<UnityEngine.UI.Text>().text);

        Table.Run("press rewardedDialogOkClicked");
        Assert.False(table.adRewardedPanel.activeSelf);
        Table.Run("press GoBackToMenu");
        Assert.Equal("menu", Engine.loadedScene);
        // Leaving after a watched video must add one banner and no interstitial.
        Assert.Equal((banners + 1, interstitials), (AdNetwork.bannersShown, AdNetwork.interstitialsShown));
    }

    [Fact]
    public void WithNoVideoTheRetryPanelOpensAndRetryingPays()
    {
        PlayToGameOver(3, false);
        try
        {
            // The variable is process-wide, so it is cleared in finally; without that a failed
            // assertion would leave every later video request unfilled.
            Environment.SetEnvironmentVariable("AD_VIDEO_FILL", "0");
            Table.Run("press ShowRewardedVideo");
            Assert.True(table.adRewardedRetryPanel.activeSelf);
            Assert.Equal(9900, Coins);
        }
        finally
        {
            Environment.SetEnvironmentVariable("AD_VIDEO_FILL", null);
        }
        Table.Run("press rewardedDialogRetryClicked");
        Assert.False(table.adRewardedRetryPanel.activeSelf);
        // With the fill restored, the retry pays the video's 100 on top of 9900.
        Assert.Equal(10000, Coins);
    }

    [Fact]
    public void TheWinnerDoublesTheCoinsAndLeavingShowsTheInterstitial()
    {
        PlayToGameOver(7, true);
        Assert.True(table.doubleCoinsUI.activeInHierarchy);
        int interstitials = AdNetwork.interstitialsShown;
        Table.Run("press DoubleRewardCoins");
        // The winner's 10100 plus 400 from the doubling.
        Assert.Equal(10100 + 400, Coins);
        Assert.True(table.adRewardedPanel.activeSelf);

        Table.Run("press GoBackToMenu");
        Assert.Equal("menu", Engine.loadedScene);
        Assert.Equal(interstitials + 1, AdNetwork.interstitialsShown);
    }

    [Fact]
    public void ARoomErrorLeavesTheRoomForTheMenu()
    {
        Start();
        RunUntil(() => PhotonNetwork.room != null);
        Table.Run("press OnRoomError");
        Assert.Null(PhotonNetwork.room);
        Assert.Equal("menu", Engine.loadedScene);
    }
}
