// Stand-in for the Photon server: a relay on loopback. It keeps rooms (name, max players, open,
// visible, game version), actors (ids from 1, the lowest is master), player properties, and relays
// events to All, Others, the master or TargetActors in the order raised. Each client sends one JSON
// request a line and reads one answer a line; news for a client waits until it polls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

public class RelayServer
{
    class Actor
    {
        public int id;
        public string nick;
        public JsonNode props;
        public Room room;
        public readonly List<JsonNode> news = new List<JsonNode>();
        public JsonObject Info() => new JsonObject { ["id"] = id, ["nick"] = nick, ["props"] = props.DeepClone() };
    }

    class Room
    {
        public string name, version;
        public int max, master, nextActor = 1, ttl;
        public bool open, visible;
        public DateTime emptySince;
        public readonly List<Actor> actors = new List<Actor>();
        public JsonObject Info() => new JsonObject { ["name"] = name, ["max"] = max, ["open"] = open, ["visible"] = visible, ["master"] = master };
    }

    readonly TcpListener listener;
    readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
    readonly List<TcpClient> clients = new List<TcpClient>();
    int generatedNames;

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public RelayServer(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener.Stop();
        lock (rooms) foreach (TcpClient c in clients) c.Dispose();
    }

    static void Main()
    {
        string address = Environment.GetEnvironmentVariable("PHOTON_SERVER") ?? "localhost:5055";
        RelayServer server = new RelayServer(int.Parse(address.Split(':')[1]));
        Console.WriteLine("Photon server stand-in listening on 127.0.0.1:" + server.Port);
        Thread.Sleep(Timeout.Infinite);
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                lock (rooms) clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }
        catch (SocketException) { }
        catch (InvalidOperationException) { }
    }

    void Serve(TcpClient client)
    {
        Actor actor = new Actor();
        try
        {
            StreamReader reader = new StreamReader(client.GetStream());
            StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                JsonNode answer;
                lock (rooms) answer = Handle(actor, JsonNode.Parse(line));
                writer.WriteLine(answer.ToJsonString());
            }
        }
        catch (IOException) { }
        catch (InvalidOperationException) { }
        lock (rooms) Leave(actor);
        client.Dispose();
    }

    JsonNode Handle(Actor actor, JsonNode request)
    {
        JsonObject ok = new JsonObject { ["ok"] = true };
        Room room = actor.room;
        switch ((string)request["op"])
        {
            case "joinRandom":
                // A random join only matches rooms whose max players and version equal the
                // request's exactly, so a request for 0 finds only rooms with no limit; Photon
                // takes an expected maximum of 0 as any room.
                Room match = rooms.Values.FirstOrDefault(r => r.visible && CanEnter(r) && r.actors.Count > 0
                    && r.max == (int)request["max"] && r.version == (string)request["version"]);
                return match == null ? Fail() : Enter(actor, match, request);
            case "create":
            case "joinOrCreate":
                string name = (string)request["name"] ?? "room" + ++generatedNames;
                Room existing = Find(name);
                if (existing != null)
                    return (string)request["op"] == "create" || !CanEnter(existing) ? Fail() : Enter(actor, existing, request);
                Room created = new Room
                {
                    name = name, version = (string)request["version"], max = (int)request["max"], open = (bool)request["open"],
                    visible = (bool)request["visible"], ttl = (int)request["ttl"]
                };
                rooms[name] = created;
                return Enter(actor, created, request);
            case "join":
                // Joining by name, like joinOrCreate, ignores the version, so clients of different
                // versions meet; Photon keeps players of different game versions apart.
                Room named = Find((string)request["name"]);
                return named == null || !CanEnter(named) ? Fail() : Enter(actor, named, request);
            case "leave":
                Leave(actor);
                return ok;
            case "setProps":
                // New pairs are appended, so a key set twice is stored twice, and the later pair
                // wins only when the list is decoded into a Hashtable; Photon merges player
                // properties by key.
                foreach (var pair in request["props"]["v"].AsArray()) actor.props["v"].AsArray().Add(pair.DeepClone());
                Tell(room.actors.Where(a => a != actor), new JsonObject { ["kind"] = "props", ["id"] = actor.id, ["props"] = request["props"].DeepClone() });
                return ok;
            case "setRoom":
                if (request["open"] != null) room.open = (bool)request["open"];
                if (request["visible"] != null) room.visible = (bool)request["visible"];
                return ok;
            case "setMaster":
                room.master = (int)request["id"];
                Tell(room.actors, new JsonObject { ["kind"] = "master", ["id"] = room.master });
                return ok;
            case "raise":
                JsonObject message = new JsonObject { ["kind"] = "event", ["id"] = actor.id, ["code"] = (int)request["code"], ["data"] = request["data"].DeepClone() };
                Tell(Receivers(room, actor, request), message);
                return ok;
            case "poll":
                JsonArray news = new JsonArray(actor.news.ToArray());
                actor.news.Clear();
                return new JsonObject { ["ok"] = true, ["messages"] = news };
            default:
                return ok;
        }
    }

    static IEnumerable<Actor> Receivers(Room room, Actor sender, JsonNode request)
    {
        if (room == null) return new Actor[0];
        if (request["targets"] != null)
        {
            int[] targets = request["targets"].AsArray().Select(t => (int)t).ToArray();
            return room.actors.Where(a => targets.Contains(a.id));
        }
        switch ((int)request["receivers"])
        {
            case 1: return room.actors;
            case 2: return room.actors.Where(a => a.id == room.master);
            default: return room.actors.Where(a => a != sender);
        }
    }

    static JsonNode Fail() => new JsonObject { ["ok"] = false };

    static bool CanEnter(Room room) => room.open && (room.max == 0 || room.actors.Count < room.max);

    Room Find(string name)
    {
        if (name == null || !rooms.TryGetValue(name, out Room room)) return null;
        if (room.actors.Count == 0 && DateTime.UtcNow - room.emptySince >= TimeSpan.FromMilliseconds(room.ttl))
        {
            rooms.Remove(name);
            return null;
        }
        return room;
    }

    JsonNode Enter(Actor actor, Room room, JsonNode request)
    {
        Leave(actor);
        actor.id = room.nextActor++;
        actor.nick = (string)request["nick"];
        actor.props = request["props"].DeepClone();
        actor.room = room;
        actor.news.Clear();
        Tell(room.actors, new JsonObject { ["kind"] = "join", ["id"] = actor.id, ["player"] = actor.Info() });
        room.actors.Add(actor);
        if (room.actors.Count == 1) room.master = actor.id;
        return new JsonObject
        {
            ["ok"] = true, ["room"] = room.Info(), ["actor"] = actor.id,
            ["players"] = new JsonArray(room.actors.Select(a => (JsonNode)a.Info()).ToArray())
        };
    }

    void Leave(Actor actor)
    {
        Room room = actor.room;
        if (room == null) return;
        actor.room = null;
        actor.news.Clear();
        room.actors.Remove(actor);
        if (room.actors.Count == 0)
        {
            room.emptySince = DateTime.UtcNow;
            Find(room.name);
        }
        else if (room.master == actor.id)
        {
            room.master = room.actors.Min(a => a.id);
            Tell(room.actors, new JsonObject { ["kind"] = "master", ["id"] = room.master });
        }
        Tell(room.actors, new JsonObject { ["kind"] = "leave", ["id"] = actor.id });
    }

    static void Tell(IEnumerable<Actor> actors, JsonObject message)
    {
        foreach (Actor a in actors) a.news.Add(message.DeepClone());
    }
}
