using System;
using ExitGames.Client.Photon;

public class GamePlayer
{
    public int ID;

    public GamePlayer(int id)
    {
        ID = id;
    }
}

/// <summary>
/// Photon serializers for the game's own types, so they can travel in events.
/// </summary>
public static class CustomStream
{
    public static void Register()
    {
        PhotonPeer.RegisterType(typeof(GamePlayer), (byte)'G', SerializeGamePlayer, DeserializeGamePlayer);
    }

    private static byte[] SerializeGamePlayer(object customObject)
    {
        return BitConverter.GetBytes(((GamePlayer)customObject).ID);
    }

    private static object DeserializeGamePlayer(byte[] data)
    {
        return new GamePlayer(BitConverter.ToInt32(data, 0));
    }
}
