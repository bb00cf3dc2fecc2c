// Stand-in for the game's server (not rebuilt, and no game rules): a WebSocket server on this machine
// that answers the routes the client sends with what they read, starts a full room and deals the jobs,
// and sends every line of its standard input as a push body to every connection. Port and version are
// settings: dotnet run --project stubs/GameServer -- [port] [version]
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public class GameServer : IDisposable
{
    public string Version = "7.4.0";
    public int StartDelay = 8000;
    public readonly List<JsonObject> Requests = new List<JsonObject>();

    readonly TcpListener listener;
    readonly List<Client> clients = new List<Client>();
    readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
    readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
    readonly HashSet<string> paid = new HashSet<string>();
    readonly Random random = new Random();
    int players;

    class Account { public string Name; public JsonArray Packs = new JsonArray(); }
    class Room { public string Id; public JsonArray Jobs, Genotypes; public List<Client> Players = new List<Client>(); public bool Started; }
    class Client
    {
        public System.Net.WebSockets.WebSocket Socket;
        public Account Account;
        public Room Room;
        public string Id, Name, Job, Genotype, State = "idle", Location = "dormitory";
    }

    public static void Main(string[] args)
    {
        using var server = new GameServer(args.Length > 0 ? int.Parse(args[0]) : 80);
        if (args.Length > 1) server.Version = args[1];
        Console.WriteLine("Game server stand-in on port " + (args.Length > 0 ? args[0] : "80") + "; each line typed here is pushed to every client");
        string line;
        while ((line = Console.ReadLine()) != null)
            if (line.Trim().Length > 0) server.Push(JsonNode.Parse(line));
    }

    public GameServer(int port)
    {
        listener = TcpListener.Create(port);
        listener.Start();
        _ = Accept();
    }

    // A test's own call: the only way a purchase is ever paid.
    public void MarkPaid(string account, string pack) { lock (this) paid.Add(account + "/" + pack); }

    // Sends a push body ({topic, data}) to every connection.
    public void Push(JsonNode body)
    {
        List<Client> all;
        lock (this) all = clients.ToList();
        foreach (Client c in all) Send(c, new JsonObject { ["id"] = null, ["body"] = body.DeepClone() });
    }

    public void Dispose()
    {
        listener.Stop();
        lock (this) clients.ForEach(c => c.Socket.Abort());
    }

    async Task Accept()
    {
        while (true)
        {
            TcpClient connection;
            try { connection = await listener.AcceptTcpClientAsync().ConfigureAwait(false); }
            catch { return; }
            _ = Task.Run(() => Serve(connection.GetStream()));
        }
    }

    // The WebSocket opening handshake, then one request and its reply at a time.
    async Task Serve(NetworkStream stream)
    {
        var reader = new StreamReader(stream);
        string key = null, line;
        while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase)) key = line.Substring(18).Trim();
        string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
        stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n"));
        var c = new Client { Socket = System.Net.WebSockets.WebSocket.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30)) };
        lock (this) clients.Add(c);
        var buffer = new byte[65536];
        try
        {
            while (true)
            {
                WebSocketReceiveResult r = await c.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close) break;
                var request = JsonNode.Parse(Encoding.UTF8.GetString(buffer, 0, r.Count)).AsObject();
                Console.WriteLine("< " + request.ToJsonString());
                var body = new JsonObject { ["data"] = null, ["error"] = null };
                lock (this)
                {
                    Requests.Add(request);
                    try { body["data"] = Handle(c, (string)request["route"], request["args"]?.AsObject() ?? new JsonObject()); }
                    catch (InvalidOperationException e) { body["error"] = new JsonObject { ["message"] = e.Message }; }
                }
                Send(c, new JsonObject { ["id"] = request["id"]?.DeepClone(), ["body"] = body });
            }
        }
        catch (Exception) { }
        lock (this)
        {
            clients.Remove(c);
            if (c.Room != null && !c.Room.Started) Leave(c);
        }
    }

    void Send(Client c, JsonObject message)
    {
        try
        {
            lock (c) c.Socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message.ToJsonString())), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }
        catch (Exception) { }
    }

    static InvalidOperationException Refuse(string message) => new InvalidOperationException(message);

    JsonNode Handle(Client c, string route, JsonObject args)
    {
        switch (route)
        {
            case "info":
                return new JsonObject { ["version"] = Version };
            case "oauth":
                string idToken = (string)args["token"] ?? "";
                // Any token that starts with "google:" is accepted, and the text after the prefix
                // becomes the account name; nothing else about the token is checked.
                if (!idToken.StartsWith("google:")) throw Refuse("Invalid Google token");
                string token = Guid.NewGuid().ToString("N");
                sessions[token] = sessions.Values.FirstOrDefault(a => a.Name == idToken.Substring(7)) ?? new Account { Name = idToken.Substring(7) };
                return new JsonObject { ["token"] = token };
            case "login":
                if (!sessions.TryGetValue((string)args["token"] ?? "", out c.Account)) throw Refuse("Session expired, sign in again");
                return new JsonObject { ["name"] = c.Account.Name, ["packs"] = c.Account.Packs.DeepClone() };
            case "updateAccount":
                SignedIn(c).Name = (string)args["name"];
                return new JsonObject { ["name"] = c.Account.Name };
            case "logout":
                c.Account = null;
                return new JsonObject();
            case "buy":
                string pack = (string)args["pack"];
                if (!paid.Contains(SignedIn(c).Name + "/" + pack)) throw Refuse("Payment not completed");
                if (!c.Account.Packs.Any(p => (string)p == pack)) c.Account.Packs.Add(pack);
                return new JsonObject { ["packs"] = c.Account.Packs.DeepClone() };
            case "createGame":
                return CreateGame(args["jobs"].AsArray(), args["genotypes"].AsArray());
            case "joinGame":
                return Join(c, (string)args["gameID"] ?? "", (string)args["nickname"]);
            case "leaveGame":
                if (c.Room != null) Leave(c);
                return new JsonObject();
            case "execute":
                if ((string)args["action"] == "move")
                {
                    c.Location = (string)args["target"];
                    c.State = "busy";
                }
                return new JsonObject { ["state"] = View(c) };
            default:
                throw Refuse("Unknown route " + route);
        }
    }

    static Account SignedIn(Client c) => c.Account ?? throw Refuse("Not signed in");

    // The rules that CreateRoomController checks: at least 2 jobs, and 1 genotype up to one fewer
    // than the jobs.
    JsonNode CreateGame(JsonArray jobs, JsonArray genotypes)
    {
        if (jobs.Count < 2 || genotypes.Count < 1 || genotypes.Count > jobs.Count - 1) throw Refuse("Invalid jobs and genotypes selection");
        const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        string id = new string(Enumerable.Range(0, 6).Select(_ => letters[random.Next(letters.Length)]).ToArray());
        rooms[id] = new Room { Id = id, Jobs = jobs, Genotypes = genotypes };
        return new JsonObject { ["gameID"] = id };
    }

    JsonNode Join(Client c, string id, string nickname)
    {
        if (!rooms.TryGetValue(id, out Room room)) throw Refuse("Room " + id + " does not exist");
        if (room.Started || room.Players.Count >= room.Jobs.Count) throw Refuse("Room " + id + " is full");
        if (c.Room != null) Leave(c);
        c.Room = room;
        c.Id = "p" + ++players;
        c.Name = nickname;
        room.Players.Add(c);
        PushLobby(room, c);
        if (room.Players.Count == room.Jobs.Count) _ = StartLater(room);
        return new JsonObject { ["jobs"] = room.Jobs.DeepClone(), ["genotypes"] = room.Genotypes.DeepClone(), ["state"] = Lobby(room) };
    }

    void Leave(Client c)
    {
        c.Room.Players.Remove(c);
        if (!c.Room.Started) PushLobby(c.Room, c);
        c.Room = null;
    }

    static JsonObject Lobby(Room room) =>
        new JsonObject { ["phase"] = "lobby", ["info"] = new JsonObject { ["players"] = new JsonArray(room.Players.Select(p => (JsonNode)p.Name).ToArray()) } };

    void PushLobby(Room room, Client except)
    {
        foreach (Client p in room.Players.Where(p => p != except)) Send(p, Push("state", Lobby(room)));
    }

    static JsonObject Push(string topic, JsonNode data) =>
        new JsonObject { ["id"] = null, ["body"] = new JsonObject { ["topic"] = topic, ["data"] = data } };

    // A few seconds after the room is full, each player gets a job, as many get a genotype, and the
    // match opens at dawn.
    async Task StartLater(Room room)
    {
        await Task.Delay(StartDelay);
        lock (this)
        {
            if (room.Started || room.Players.Count < room.Jobs.Count) return;
            room.Started = true;
            List<Client> dealt = room.Players.OrderBy(_ => random.Next()).ToList();
            for (int i = 0; i < dealt.Count; i++)
            {
                dealt[i].Job = (string)room.Jobs[i];
                dealt[i].Genotype = i < room.Genotypes.Count ? (string)room.Genotypes[i] : null;
            }
            foreach (Client p in room.Players) Send(p, Push("state", View(p)));
            foreach (Client p in room.Players) Send(p, Push("start", new JsonObject { ["job"] = p.Job }));
        }
    }

    // The match state as one player sees it.
    static JsonObject View(Client c)
    {
        if (c.Room == null || !c.Room.Started) return c.Room == null ? new JsonObject() : Lobby(c.Room);
        // Resources, conditions, phase and day are fixed numbers in this stub; only the player's
        // identity, job, genotype, state, location and who shares that location come from the
        // room.
        return new JsonObject
        {
            ["phase"] = "dawn",
            ["info"] = new JsonObject
            {
                ["player"] = new JsonObject
                {
                    ["id"] = c.Id, ["name"] = c.Name, ["job"] = c.Job, ["genotype"] = c.Genotype, ["state"] = c.State,
                    ["resources"] = new JsonObject { ["health"] = 10, ["stamina"] = 8, ["nutrition"] = 7 },
                    ["conditions"] = new JsonObject { ["confused"] = false, ["hidden"] = false, ["sick"] = false },
                },
                ["location"] = new JsonObject
                {
                    ["name"] = c.Location,
                    ["players"] = new JsonArray(c.Room.Players.Where(p => p != c && p.Location == c.Location)
                        .Select(p => (JsonNode)new JsonObject { ["id"] = p.Id, ["name"] = p.Name, ["state"] = p.State }).ToArray()),
                },
                ["resources"] = new JsonObject { ["energy"] = 40, ["food"] = 30, ["remedy"] = 20, ["generator"] = 8 },
                ["days"] = 1,
            },
        };
    }
}
