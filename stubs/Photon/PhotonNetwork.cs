// Stand-in for the Photon PUN classic client: matchmaking, rooms, players, properties and events,
// done for real against the Photon server stand-in (stubs/PhotonServer) over loopback. The server's
// address is the setting PHOTON_SERVER (host:port, default localhost:5055). Callbacks and events are
// delivered in the engine's loop by PhotonHandler, never inside the call that caused them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using ExitGames.Client.Photon;
using UnityEngine;

public enum PhotonLogLevel { ErrorsOnly, Informational, Full }

public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

public class RaiseEventOptions
{
    public ReceiverGroup Receivers;
    public int[] TargetActors;
}

public class RoomOptions
{
    public bool IsVisible = true;
    public bool IsOpen = true;
    public byte MaxPlayers;
    public int EmptyRoomTtl;
}

public class TypedLobby { }

public class PunRPC : Attribute { }

public class PhotonMessageInfo
{
    public PhotonPlayer sender;
}

public class PhotonPlayer
{
    public readonly bool IsLocal;
    public int ID { get; internal set; }
    public string NickName;
    public Hashtable CustomProperties { get; internal set; } = new Hashtable();

    public PhotonPlayer(bool isLocal, int actorID, string name)
    {
        IsLocal = isLocal;
        ID = actorID;
        NickName = name;
    }

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        foreach (var pair in propertiesToSet) CustomProperties[pair.Key] = pair.Value;
        if (IsLocal && PhotonNetwork.room != null)
            PhotonNetwork.Send(new JsonObject { ["op"] = "setProps", ["props"] = Wire.Encode(propertiesToSet) });
    }

    public static PhotonPlayer Find(int ID) => PhotonNetwork.playerList.FirstOrDefault(p => p.ID == ID);
}

public class Room
{
    public string Name { get; internal set; }
    internal readonly SortedDictionary<int, PhotonPlayer> players = new SortedDictionary<int, PhotonPlayer>();
    internal int masterId;
    bool visible, open;

    public int PlayerCount => players.Count;

    public bool IsVisible
    {
        get => visible;
        set { visible = value; PhotonNetwork.Send(new JsonObject { ["op"] = "setRoom", ["visible"] = value }); }
    }

    public bool IsOpen
    {
        get => open;
        set { open = value; PhotonNetwork.Send(new JsonObject { ["op"] = "setRoom", ["open"] = value }); }
    }

    internal Room(JsonNode info)
    {
        Name = (string)info["name"];
        visible = (bool)info["visible"];
        open = (bool)info["open"];
        masterId = (int)info["master"];
    }
}

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);
    public static event EventCallback OnEventCall;

    public static bool autoJoinLobby = true;
    /// <summary>
    /// Both fields are only stored in this stub. In PUN, logLevel sets how much the client logs and
    /// BackgroundTimeout sets how long the connection is kept while the app is in the background.
    /// </summary>
    public static float BackgroundTimeout;
    public static PhotonLogLevel logLevel;
    public static PhotonPlayer player = new PhotonPlayer(true, -1, "");
    public static Room room { get; private set; }

    static TcpClient tcp;
    static StreamReader reader;
    static StreamWriter writer;
    static string gameVersion;
    static readonly Queue<Action<Photon.PunBehaviour>> callbacks = new Queue<Action<Photon.PunBehaviour>>();

    public static bool connected => tcp != null;
    public static bool isMasterClient => room != null && room.masterId == player.ID;
    public static PhotonPlayer[] playerList => room == null ? new[] { player } : room.players.Values.ToArray();

    public static bool ConnectUsingSettings(string version)
    {
        gameVersion = version;
        if (UnityEngine.Object.FindObjectOfType<PhotonHandler>() == null)
            UnityEngine.Object.DontDestroyOnLoad(new GameObject("PhotonMono").AddComponent<PhotonHandler>());
        string[] address = (Environment.GetEnvironmentVariable("PHOTON_SERVER") ?? "localhost:5055").Split(':');
        try
        {
            tcp = new TcpClient(address[0], int.Parse(address[1])) { NoDelay = true };
            reader = new StreamReader(tcp.GetStream());
            writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
        }
        catch (SocketException)
        {
            tcp = null;
            Later(b => b.OnFailedToConnectToPhoton());
            Later(b => b.OnDisconnectedFromPhoton());
            return false;
        }
        Later(b => b.OnConnectedToPhoton());
        if (!autoJoinLobby) Later(b => b.OnConnectedToMaster());
        return true;
    }

    /// <summary>
    /// expectedCustomRoomProperties is ignored in this stub, which sends only the player limit. PUN
    /// also matches rooms on those properties.
    /// </summary>
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers) =>
        Enter(new JsonObject { ["op"] = "joinRandom", ["max"] = expectedMaxPlayers }, b => b.OnPhotonRandomJoinFailed(new object[] { 32760, "No match found" }));

    /// <summary>
    /// typedLobby is ignored in this stub. PUN lists the new room in that lobby.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) =>
        Enter(Options("create", roomName, roomOptions), b => b.OnPhotonCreateRoomFailed(new object[] { 32766, "Game already exists" }));

    public static bool JoinRoom(string roomName) =>
        Enter(new JsonObject { ["op"] = "join", ["name"] = roomName }, b => b.OnPhotonJoinRoomFailed(new object[] { 32758, "Game does not exist" }));

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) =>
        Enter(Options("joinOrCreate", roomName, roomOptions), b => b.OnPhotonJoinRoomFailed(new object[] { 32765, "Game full" }));

    static JsonObject Options(string op, string roomName, RoomOptions options) => new JsonObject
    {
        ["op"] = op, ["name"] = roomName, ["max"] = options.MaxPlayers, ["visible"] = options.IsVisible,
        ["open"] = options.IsOpen, ["ttl"] = options.EmptyRoomTtl
    };

    static bool Enter(JsonObject request, Action<Photon.PunBehaviour> failed)
    {
        request["version"] = gameVersion;
        request["nick"] = player.NickName;
        request["props"] = Wire.Encode(player.CustomProperties);
        JsonNode answer = Send(request);
        if (answer == null) return false;
        if (!(bool)answer["ok"]) { Later(failed); return true; }
        room = new Room(answer["room"]);
        player.ID = (int)answer["actor"];
        foreach (JsonNode p in answer["players"].AsArray()) AddPlayer(p);
        Later(b => b.OnJoinedRoom());
        return true;
    }

    static void AddPlayer(JsonNode p)
    {
        int id = (int)p["id"];
        PhotonPlayer photonPlayer = id == player.ID ? player : new PhotonPlayer(false, id, (string)p["nick"]);
        photonPlayer.CustomProperties = (Hashtable)Wire.Decode(p["props"]);
        room.players[id] = photonPlayer;
    }

    public static bool LeaveRoom()
    {
        if (room == null) return false;
        Send(new JsonObject { ["op"] = "leave" });
        room = null;
        Later(b => b.OnLeftRoom());
        if (connected) Later(b => b.OnConnectedToMaster());
        return true;
    }

    public static bool SetMasterClient(PhotonPlayer masterClientPlayer) =>
        Send(new JsonObject { ["op"] = "setMaster", ["id"] = masterClientPlayer.ID }) != null;

    /// <summary>
    /// sendReliable is ignored in this stub, which sends every event as a request over TCP. PUN
    /// sends the event unreliably when it is false.
    /// </summary>
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        options = options ?? new RaiseEventOptions();
        JsonObject request = new JsonObject { ["op"] = "raise", ["code"] = eventCode, ["data"] = Wire.Encode(eventContent), ["receivers"] = (int)options.Receivers };
        if (options.TargetActors != null) request["targets"] = new JsonArray(options.TargetActors.Select(a => (JsonNode)a).ToArray());
        return Send(request) != null;
    }

    static void Later(Action<Photon.PunBehaviour> callback) => callbacks.Enqueue(callback);

    internal static JsonNode Send(JsonObject request)
    {
        if (tcp == null) return null;
        try
        {
            writer.WriteLine(request.ToJsonString());
            string line = reader.ReadLine();
            if (line != null) return JsonNode.Parse(line);
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        Disconnect();
        return null;
    }

    static void Disconnect()
    {
        tcp?.Dispose();
        tcp = null;
        room = null;
        Later(b => b.OnDisconnectedFromPhoton());
    }

    /// <summary>Runs the callbacks waiting since the last frame, then the server's news in the order sent.</summary>
    internal static void Dispatch()
    {
        for (int waiting = callbacks.Count; waiting > 0; waiting--)
        {
            Action<Photon.PunBehaviour> callback = callbacks.Dequeue();
            foreach (Photon.PunBehaviour b in Engine.All<Photon.PunBehaviour>()) Engine.Guard(() => callback(b));
        }
        if (!connected) return;
        JsonNode answer = Send(new JsonObject { ["op"] = "poll" });
        if (answer == null) return;
        Room current = room;
        foreach (JsonNode message in answer["messages"].AsArray())
        {
            if (room != current) break;
            Deliver(message);
        }
    }

    static void Deliver(JsonNode message)
    {
        int id = (int)message["id"];
        switch ((string)message["kind"])
        {
            case "event":
                object content = Wire.Decode(message["data"]);
                byte code = (byte)(int)message["code"];
                foreach (EventCallback handler in OnEventCall?.GetInvocationList() ?? new Delegate[0])
                    Engine.Guard(() => handler(code, content, id));
                break;
            case "join":
                AddPlayer(message["player"]);
                PhotonPlayer joined = room.players[id];
                Each(b => b.OnPhotonPlayerConnected(joined));
                break;
            case "leave":
                room.players.Remove(id, out PhotonPlayer left);
                Each(b => b.OnPhotonPlayerDisconnected(left));
                break;
            case "master":
                room.masterId = id;
                PhotonPlayer master = room.players[id];
                Each(b => b.OnMasterClientSwitched(master));
                break;
            // A property update from the server only changes the stored values in this stub. PUN
            // also calls OnPhotonPlayerPropertiesChanged, which this PunBehaviour does not define.
            case "props":
                foreach (var pair in (Hashtable)Wire.Decode(message["props"])) room.players[id].CustomProperties[pair.Key] = pair.Value;
                break;
        }
    }

    static void Each(Action<Photon.PunBehaviour> callback)
    {
        foreach (Photon.PunBehaviour b in Engine.All<Photon.PunBehaviour>()) Engine.Guard(() => callback(b));
    }
}

/// <summary>Keeps the connection serviced: one dispatch a frame.</summary>
public class PhotonHandler : MonoBehaviour
{
    void Update() => PhotonNetwork.Dispatch();
}

namespace Photon
{
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToPhoton() { }
        public virtual void OnFailedToConnectToPhoton() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
    }
}
