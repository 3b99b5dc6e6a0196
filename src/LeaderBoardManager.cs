using UnityEngine;

/// <summary>
/// The player's XP and coin totals. The online board is not part of this program: what would be
/// posted to it is logged.
/// </summary>
public class LeaderBoardManager
{
    public int WIN_MATCH_XP = 100;
    public int WIN_MATCH_XP_2 = 60;
    public int WIN_MATCH_XP_3 = 30;
    public int WIN_MATCH_XP_4 = 10;
    public int REWARDED_AD_XP = 20;

    private static LeaderBoardManager instance;

    public static LeaderBoardManager getInstance()
    {
        if (instance == null)
        {
            instance = new LeaderBoardManager();
        }
        return instance;
    }

    public void UpdatePlayerXp(int xp)
    {
        int total = PlayerPrefs.GetInt("xp", 0) + xp;
        PlayerPrefs.SetInt("xp", total);
        Debug.Log("Leaderboard xp " + total);
    }

    public void UpdatePlayerCoins(int coins)
    {
        Debug.Log("Leaderboard coins " + coins);
    }
}
