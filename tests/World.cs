/*
 * Runs the example app in the shared engine against an in-process GameServer, for one test at a
 * time. The constructor removes the previous test's canvases, debug objects and game system,
 * clears PlayerPrefs, resets the deep link manager, captures the console into the log, triples the
 * time scale and picks a free loopback port. It then starts and warms the server, points ENV.WS_IP
 * at that port and starts Host. Tests then send commands through Host.Command, wait with the Until
 * helpers built on EngineLoop, and read Screen, Log and the server's recorded requests. Dispose
 * stops the server and restores the console and the synchronization context.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using ImaginationOverflow.UniversalDeepLinking;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The example's start against an in-process server stand-in, in the one engine world, with time
// running three times faster.
public sealed class World : IDisposable
{
    // Threads at hand, so that no reply waits for the pool to grow.
    static World() => ThreadPool.SetMinThreads(32, 32);

    public readonly GameServer Server;
    public readonly int Port;
    readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Dispose restores this context, in case code run during the test installs a different one.
    /// </summary>
    readonly SynchronizationContext testContext = SynchronizationContext.Current;

    public World(string account = "alice", bool server = true, bool tutorialSeen = true)
    {
        foreach (string tag in new[] { "Canvas", "Debug" })
            foreach (GameObject g in GameObject.FindGameObjectsWithTag(tag)) UnityEngine.Object.Destroy(g);
        if (GameObject.Find(ENV.GAME_SYSTEM_OBJ) is GameObject system) UnityEngine.Object.Destroy(system);
        // In Unity, Destroy takes effect at the end of the frame, so one frame runs before the new
        // start.
        EngineLoop.Frame();
        PlayerPrefs.DeleteAll();
        DeepLinkManager.Instance = new DeepLinkManager();
        Console.SetOut(TextWriter.Synchronized(log));
        Time.timeScale = 3;

        // Port 0 asks the system for a free port. The listener is stopped again at once so that
        // GameServer can bind to that port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        if (server) Server = new GameServer(Port) { StartDelay = 2000 };
        // Warms the sockets up, so the first connection is as quick as the next ones.
        if (server) using (ClientWebSocket phone = Phone()) Request(phone, "warm-up", "{}");
        // The "{0}" format item is kept, and only the test port is appended.
        ENV.WS_IP = "ws://{0}:" + Port;
        // The key matches the one TheTutorialEndsInJoinRoomAndIsSeenOnce expects, so the tutorial
        // is skipped unless tutorialSeen is false.
        if (tutorialSeen) PlayerPrefs.SetString("tutorial-" + account, "viewed");
        Host.Start("localhost", account);
    }

    public string Log => log.ToString();
    public string Scene => SceneManager.GetActiveScene().name;
    public string Screen => Host.Command("screen");
    public GameController Game => GameObject.Find(ENV.GAME_SYSTEM_OBJ).GetComponent<GameController>();

    public string Do(string command) => Host.Command(command);

    /// <summary>
    /// On a timeout, the failure message carries the screen dump and the log.
    /// </summary>
    public void Until(Func<bool> condition, float seconds = 10) =>
        Assert.True(EngineLoop.RunUntil(condition, seconds), "Timed out; screen:\n" + Screen + "\nlog:\n" + Log);

    public void UntilScene(string scene)
    {
        Until(() => Scene == scene);
        // One more frame runs after the switch, so the new scene has had a frame before the caller
        // reads it.
        EngineLoop.Frame();
    }
    public void UntilShown(string text) => Until(() => Screen.Contains(text));
    public void Run(float seconds) => EngineLoop.Run(seconds);

    public string Sent(string route) => string.Join("\n", Requests(route));

    public string[] Requests(string route)
    {
        // The route must match exactly. Each match is returned as compact JSON in the list's
        // order, so an empty array means that route was never called. Server is null when World is
        // built with server false.
        lock (Server) return Server.Requests.FindAll(r => (string)r["route"] == route).ConvertAll(r => r.ToJsonString()).ToArray();
    }

    /// <summary>
    /// data is inserted raw, so it must already be valid JSON, and topic is not escaped.
    /// </summary>
    public void Push(string topic, string data) => Server.Push(JsonNode.Parse($"{{\"topic\":\"{topic}\",\"data\":{data}}}"));

    public void SignIn()
    {
        UntilScene(ENV.SCENE_LOGIN);
        Do("GoogleLogin");
        UntilScene(ENV.SCENE_JOINROOM);
    }

    // Creates a room of a cook, a guard and one brute through the CreateRoom scene.
    public string CreateRoom()
    {
        SignIn();
        Do("CreateRoom");
        UntilScene(ENV.SCENE_CREATEROOM);
        Run(0.1f);
        // On the job tab, increases 1 and 3 pick two jobs. After "ToggleTab false", increase 1
        // picks one genotype. CreateRoomJoinsTheNewRoom checks that these are cook, guard and
        // brute.
        Do("Increase@1");
        Do("Increase@3");
        Do("ToggleTab false");
        Do("Increase@1");
        Do("press createButton");
        UntilScene(ENV.SCENE_ROOM);
        return Game.state[ENV.PARAM_GAMEID].str;
    }

    // Another phone: connects, then each request returns the server's reply.
    public ClientWebSocket Phone()
    {
        var socket = new ClientWebSocket();
        socket.ConnectAsync(new Uri("ws://localhost:" + Port), CancellationToken.None).Wait();
        return socket;
    }

    public string Request(ClientWebSocket socket, string route, string args)
    {
        string request = $"{{\"id\":\"{route}\",\"route\":\"{route}\",\"args\":{args}}}";
        socket.SendAsync(Encoding.UTF8.GetBytes(request), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        var buffer = new byte[8192];
        // Only the first frame received is read, up to 8192 bytes, and it is returned as the
        // reply.
        return Encoding.UTF8.GetString(buffer, 0, socket.ReceiveAsync(buffer, CancellationToken.None).Result.Count);
    }

    // Plays the given state, then opens the Match through the server's start push.
    public void ToMatch(string state)
    {
        UntilScene(ENV.SCENE_LOGIN);
        Push("state", state);
        Push("start", "{\"job\":\"cook\"}");
        UntilScene(ENV.SCENE_MATCH);
        Run(0.2f);
    }

    /// <summary>
    /// The $$$ raw string turns {{{name}}} into a value and leaves single braces literal. custom
    /// goes before "info" and must end with a comma, and genotype is raw JSON, either null or a
    /// quoted name. The defaults are a day phase, an idle cook named alice in the cafeteria with
    /// health 10, stamina 8 and nutrition 7, confused set, and a base with energy 40, food 30,
    /// remedy 20 and generator 8 on day 2.
    /// </summary>
    public static string State(string phase = "day", string state = "idle", string location = "cafeteria", string job = "cook",
        string players = "[]", string genotype = "null", int stamina = 8, string custom = "") =>
        $$$"""
        {"phase":"{{{phase}}}",{{{custom}}}"info":{"player":{"id":"p1","name":"alice","job":"{{{job}}}","genotype":{{{genotype}}},"state":"{{{state}}}",
        "resources":{"health":10,"stamina":{{{stamina}}},"nutrition":7},"conditions":{"confused":true,"hidden":false,"sick":false}},
        "location":{"name":"{{{location}}}","players":{{{players}}}},"resources":{"energy":40,"food":30,"remedy":20,"generator":8},"days":2}}
        """;

    public void Dispose()
    {
        // Server is null when World was built without one, and a server started by a test disposes
        // itself through its own using.
        Server?.Dispose();
        SynchronizationContext.SetSynchronizationContext(testContext);
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
    }
}
