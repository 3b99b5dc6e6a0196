using UnityEngine;

/// <summary>
/// What the menu chose for the table: the mode, the seats, the room code and the bet.
/// </summary>
public class LevelManager
{
    public enum GameMode { QUICK_PLAY, CREATE_ROOM, JOIN_ROOM }

    private static LevelManager instance;

    public GameMode gameMode;
    public int maxPlayer = 4;
    public string gameVersion = "uno_friends";
    public string roomName;
    public float gameBet;
    public bool rateUsShown;

    public static LevelManager getInstance()
    {
        if (instance == null)
        {
            instance = new LevelManager();
        }
        return instance;
    }

    public void showRateUs()
    {
        rateUsShown = true;
        Debug.Log("Rate us asked");
    }
}
