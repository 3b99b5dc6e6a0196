/*
 * Names the table's sounds and reports each request to the log instead of playing a clip.
 * PlaySound logs only while the stored "sound" setting is 1, which is also the default when the
 * setting is unset. StopSound logs whatever the setting is. A single instance is created on first
 * use.
 */
using UnityEngine;

/// <summary>
/// The table's sounds by name; none plays while the "sound" setting is off.
/// </summary>
public class AudioManager
{
    public const string PLAY_TICK = "tick";
    public const string PLAY_PLACE_CARD = "place_card";
    public const string PLAY_PLAYER_TURN = "player_turn";
    public const string PLAY_PLAYER_JOINED = "player_joined";
    public const string PLAYER_LEFT = "player_left";
    public const string PLAY_CLICK = "click";
    public const string PLAY_COIN_COLLECT = "coin_collect";
    public const string PLAY_HIT_CARD = "hit_card";
    public const string PLAY_WIN = "win";
    public const string GAME_OVER = "game_over";
    public const string DRAW_TWO = "draw_two";
    public const string WILD_CARD = "wild_card";
    public const string REVERSE = "reverse";
    public const string SKIP = "skip";
    public const string UNO = "uno";

    private static AudioManager instance;

    public static AudioManager getInstance()
    {
        if (instance == null)
        {
            instance = new AudioManager();
        }
        return instance;
    }

    public void PlaySound(string sound)
    {
        // Any stored value other than 1, such as 0, silences every sound.
        if (PlayerPrefs.GetInt("sound", 1) == 1)
        {
            Debug.Log("Sound " + sound);
        }
    }

    public void StopSound(string sound)
    {
        Debug.Log("Sound stopped " + sound);
    }
}
