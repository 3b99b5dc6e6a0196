using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A bot's profile: its name and picture (avatars[avatarId + 1] in the table).
/// </summary>
public class OfflinePlayer
{
    public string name;
    public int avatarId;
}

/// <summary>
/// The bot profiles of the table, each handed out once while some are left.
/// </summary>
public class OfflineAvatar : MonoBehaviour
{
    public OfflinePlayer[] players;
    private readonly List<int> usedPlayers = new List<int>();

    public int getBotIndex()
    {
        int index = Random.Range(0, players.Length);
        while (usedPlayers.Contains(index) && usedPlayers.Count < players.Length)
        {
            index = Random.Range(0, players.Length);
        }
        usedPlayers.Add(index);
        return index;
    }

    public OfflinePlayer getOfflinePlayer(int index)
    {
        return players[index];
    }

    public OfflinePlayer getFirstOfflinePlayer()
    {
        return players[getBotIndex()];
    }

    public OfflinePlayer getSecondOfflinePlayer()
    {
        return players[getBotIndex()];
    }
}
