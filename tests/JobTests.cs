/*
 * Walks the app's user journeys end to end. Each test builds a fresh World, drives it with text
 * commands through Do, waits for a scene or for text in the screen dump, and then checks the dump,
 * the console log, PlayerPrefs and the requests the in-process server recorded. Some tests also
 * act as a second phone over a raw ClientWebSocket, or push server messages with Push, and
 * World.State builds the match states they play. All tests share one engine and one PlayerPrefs
 * store, so World's constructor resets both and the assembly runs tests one at a time.
 */
using System.Linq;
using System.Net.WebSockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

// One test a job, from the example's start.
public class JobTests
{
    [Fact]
    public void ConnectsWhenTheApiVersionMatches()
    {
        using var world = new World();
        world.UntilScene(ENV.SCENE_LOGIN);
        // Exactly one info request is expected on the way to login, so the version check must pass
        // on the first try without any repeat.
        Assert.Single(world.Requests("info"));
    }

    [Fact]
    public void AnotherApiVersionIsOutdated()
    {
        using var world = new World();
        // 7.5.0 differs from the client in the minor part; RuleTests shows that a difference in
        // the patch part alone still connects.
        world.Server.Version = "7.5.0";
        world.UntilShown("alertText \"Game is outdated\"");
        // The app stays in the Connection scene behind the alert and does not move on to login.
        Assert.Equal(ENV.SCENE_CONNECTION, world.Scene);
    }

    [Fact]
    public void OfflineAfterTenRetriesThenMakeConnectionRetries()
    {
        // With no server at all, the client keeps retrying and shows the offline alert only after
        // the tenth attempt, which the log must record as Retry #10.
        using var world = new World(server: false);
        world.UntilShown("alertText \"Server is offline\"");
        Assert.Contains("Retry #10", world.Log);
        // The server starts on the same port only after the alert, so reaching login proves that
        // MakeConnection starts a new attempt by itself.
        using var server = new GameServer(world.Port);
        world.Do("MakeConnection");
        world.UntilScene(ENV.SCENE_LOGIN);
    }

    [Fact]
    public void SignInStoresTheTokenAndOpensTheTutorialTheFirstTime()
    {
        // tutorialSeen false leaves no tutorial-alice key, so the first sign-in leads to the
        // tutorial instead of JoinRoom.
        using var world = new World(tutorialSeen: false);
        world.UntilScene(ENV.SCENE_LOGIN);
        world.Do("GoogleLogin");
        world.UntilScene(ENV.SCENE_TUTORIAL);
        // The alias is the account name World passed to Host.Start, and the stored token must
        // appear inside the login request text.
        Assert.Equal("alice", PlayerPrefs.GetString("parasite-alias"));
        Assert.Contains(PlayerPrefs.GetString("parasite-google-token"), world.Sent("login"));
        // A fresh account starts with an empty packs list in the game state.
        Assert.Equal(0, world.Game.state["packs"].list.Count);
    }

    [Fact]
    public void AStoredTokenSignsInOnStart()
    {
        using var world = new World();
        // The token is stored before the login scene appears, so the app signs in with one oauth
        // request and reaches JoinRoom without a GoogleLogin tap.
        PlayerPrefs.SetString("parasite-google-token", "earlier");
        world.UntilScene(ENV.SCENE_JOINROOM);
        Assert.Single(world.Requests("oauth"));
    }

    [Fact]
    public void TheTutorialEndsInJoinRoomAndIsSeenOnce()
    {
        using var world = new World(tutorialSeen: false);
        world.UntilScene(ENV.SCENE_LOGIN);
        world.Do("GoogleLogin");
        world.UntilScene(ENV.SCENE_TUTORIAL);
        // Two Next taps make page 3 current: the dump shows dot2 dimmed to alpha 0.25 and dot3 at
        // full alpha.
        world.Do("Next");
        world.Do("Next");
        Assert.Contains("dot2 [] fill 1 alpha 0.25\n  page3 \"Tutorial page 3\"\n  dot3 [] fill 1\n", world.Screen);
        // The seen flag is written only when the last page is left, not while the pages are being
        // shown.
        Assert.False(PlayerPrefs.HasKey("tutorial-alice"));
        world.Do("Next");
        world.UntilScene(ENV.SCENE_JOINROOM);
        Assert.True(PlayerPrefs.HasKey("tutorial-alice"));
    }

    [Fact]
    public void JoinByIdChecksTheIdAndShowsTheServersError()
    {
        using var world = new World();
        world.SignIn();
        // "abcd" is rejected on the device itself: the single joinGame request in the end is the
        // one for ZZZZZZ, and that error text comes from the server.
        world.Do("type abcd");
        world.Do("JoinRoom");
        Assert.Contains("\"Invalid room ID\"", world.Screen);
        world.Do("JoinRoom ZZZZZZ");
        world.UntilShown("\"Room ZZZZZZ does not exist\"");
        Assert.Single(world.Requests("joinGame"));
    }

    [Fact]
    public void CreateRoomJoinsTheNewRoom()
    {
        using var world = new World();
        string id = world.CreateRoom();
        Assert.Equal(6, id.Length);
        Assert.Contains("\"jobs\":[\"cook\",\"guard\"],\"genotypes\":[\"brute\"]", world.Sent("createGame"));
        // The room screen shows the id on a second line under "Room".
        Assert.Contains("roomID \"Room\\n" + id + "\"", world.Screen);
    }

    [Fact]
    public void TheLobbyFollowsThePlayersAndOpensTheMatch()
    {
        using var world = new World();
        // A start delay longer than World's 2000 keeps the lobby open long enough to see both
        // players and then the loading modal.
        world.Server.StartDelay = 3000;
        string id = world.CreateRoom();
        string screen = world.Screen;
        // Each chosen job and genotype is listed with a count of 1.
        Assert.Contains("nameText \"Cook\"\n      countText \"1\"", screen);
        Assert.Contains("nameText \"Brute\"\n      countText \"1\"", screen);
        using ClientWebSocket bob = world.Phone();
        // bob joins from a second socket. The list then reads alice and bob on new lines, the
        // loading modal appears, a vibration is logged, and the Match opens after the delay.
        world.Request(bob, "joinGame", $"{{\"gameID\":\"{id}\",\"nickname\":\"bob\"}}");
        world.UntilShown("players \"\\nalice\\nbob\"");
        world.UntilShown("loadingModal");
        Assert.Contains("Vibrate", world.Log);
        world.UntilScene(ENV.SCENE_MATCH);
    }

    [Fact]
    public void InvitesShareTheRoomUrl()
    {
        using var world = new World();
        string id = world.CreateRoom();
        // The URL is made from localhost, the host World starts the app with, followed by the room
        // id.
        string url = "http://localhost/game/" + id;
        world.Do("CopyInviteLink");
        world.Do("CopyMyToken");
        world.Do("GenerateQR");
        // Each share is logged with the "Shared: " prefix, so the log holds both the invite text
        // and the raw token.
        Assert.Contains("Shared: Join me in Parasite Game! This is your invite: " + url, world.Log);
        Assert.Contains("Shared: " + PlayerPrefs.GetString("parasite-google-token"), world.Log);
        Texture2D texture = GameObject.Find("QRCard(Clone)").GetComponentInChildren<QRCard>().qrImage.sprite.texture;
        // The QR sprite is read back pixel by pixel in row order: index i gives column i % width
        // and row i / width (width 100, i 205 gives x 5, y 2). Each pixel's red channel is scaled
        // to a gray byte from 0 to 255, and ZXing must decode exactly the invite URL.
        var pixels = new byte[texture.width * texture.height];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = (byte)(texture.GetPixel(i % texture.width, i / texture.width).r * 255);
        var source = new RGBLuminanceSource(pixels, texture.width, texture.height, RGBLuminanceSource.BitmapFormat.Gray8);
        Assert.Equal(url, new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(source))).Text);
    }

    [Fact]
    public void LeavingOrAKickGoesBackToJoinRoom()
    {
        using var world = new World();
        world.CreateRoom();
        world.Do("press leaveRoom");
        // Right after the press, the leave button is no longer interactable.
        Assert.Contains("leaveRoom (not interactable)", world.Screen);
        world.UntilScene(ENV.SCENE_JOINROOM);
        // The player rejoins the same room by the id kept in the game state.
        world.Do("JoinRoom " + world.Game.state[ENV.PARAM_GAMEID].str);
        world.UntilScene(ENV.SCENE_ROOM);
        // A kick pushed by the server also returns to JoinRoom, and it sends a leaveGame request
        // of its own, which makes two in total.
        world.Push("kick", "{}");
        world.UntilScene(ENV.SCENE_JOINROOM);
        Assert.Equal(2, world.Requests("leaveGame").Length);
    }

    [Fact]
    public void ADeepLinkJoinsThroughTheLoader()
    {
        using var world = new World();
        string id = world.CreateRoom();
        world.Do("LeaveRoom");
        world.UntilScene(ENV.SCENE_JOINROOM);
        world.Do("link parasite://join?id=" + id);
        // Only the live GameController and JoinRoomController take it, not the scenes left before.
        Assert.Equal(2, world.Log.Split("Handling deep link").Length - 1);
        // The joining path passes through the Loader scene before Room, and the stored link key is
        // cleared once it has been used.
        world.UntilScene(ENV.SCENE_LOADER);
        world.UntilScene(ENV.SCENE_ROOM);
        Assert.False(PlayerPrefs.HasKey("parasite-deep-link"));
    }

    [Fact]
    public void TheMatchShowsOneViewForEachPhaseAndState()
    {
        using var world = new World();
        // The match starts at dawn, where the moves list is the view shown.
        world.ToMatch(World.State("dawn"));
        Assert.Contains("movesContainer", world.Screen);
        world.Do("press infirmary");
        // Pressing a location sends a move execute with that location as its target.
        world.Until(() => world.Sent("execute").Contains("\"id\":\"move\",\"route\":\"execute\",\"args\":{\"action\":\"move\",\"target\":\"infirmary\"}"));
        (string phase, string state, string view)[] views =
        {
            ("day", "idle", "playerActionsContainer"), ("day", "busy", "queueContainer"), ("night", "busy", "meetingContainer"),
            ("night", "dead", "deadContainer"), ("dawn", "busy", "idleContainer"),
        };
        foreach (var (phase, state, view) in views)
        {
            // The queue block is sent with every state so that the busy-day queue view has data to
            // show.
            world.Push("state", World.State(phase, state, custom: "\"custom\":{\"queue\":{\"size\":1,\"turn\":1,\"position\":1}},"));
            world.UntilShown("\n  " + view);
            // Exactly one of the six views may appear at the first indent level of the dump, so
            // each pair (day and busy, for example) must replace the previous view rather than add
            // to it.
            Assert.Single(new[] { "movesContainer", "playerActionsContainer", "queueContainer", "meetingContainer", "deadContainer", "idleContainer" },
                container => world.Screen.Contains("\n  " + container));
        }
        // Leaving mid-match only opens the exit modal to confirm. An end-phase push made meanwhile
        // still brings up the end card.
        world.Do("LeaveRoom");
        Assert.Contains("exitModal", world.Screen);
        world.Push("state", "{\"phase\":\"end\",\"info\":{\"win\":true}}");
        world.UntilShown("EndCard(Clone)");
    }

    [Fact]
    public void ActionsFollowTheirRequirements()
    {
        using var world = new World();
        // A cook in the cafeteria with an idle bob present can cook but not heal, and rest shows
        // at full fill.
        world.ToMatch(World.State(players: "[{\"id\":\"p2\",\"name\":\"bob\",\"state\":\"idle\"}]"));
        string screen = world.Screen;
        Assert.DoesNotContain("cook (not interactable)", screen);
        Assert.Contains("heal (not interactable)", screen);
        Assert.Contains("rest\n        icon [] fill 1\n", screen);
        // Button 1 is cook, which is sent as an execute with no target.
        world.Do("Click@1");
        world.Until(() => world.Sent("execute").Contains("{\"action\":\"cook\"}"));
        // Tooltip 2 belongs to heal: its card names the Infirmary as the location and has no food
        // row.
        world.Do("ToggleTooltip@2");
        screen = world.Screen;
        Assert.Contains("locationReq\n      label \"location\"\n      value \"Infirmary\"", screen);
        Assert.DoesNotContain("foodReq", screen);
        world.Do("Return");
        world.Run(0.1f);
        // After Return, a short run removes the card from the scene.
        Assert.DoesNotContain("RequirementsCard", world.Screen);
    }

    [Fact]
    public void SelectTargetSendsTheChosenPlayerOnce()
    {
        using var world = new World();
        string players = "[{\"id\":\"p2\",\"name\":\"bob\",\"state\":\"idle\"},{\"id\":\"p3\",\"name\":\"carol\",\"state\":\"dead\"}]";
        world.ToMatch(World.State(job: "janitor", players: players));
        // The janitor's third action is cleanup, and its list offers only the dead carol.
        // RuleTests shows that the medic's list offers only the living.
        world.Do("Click@3");
        Assert.Contains("options [Pick a target, carol] value 0", world.Screen);
        // Completing with the placeholder at index 0 sends nothing. After picking 1, two presses
        // in a row still send a single execute for p3, and the 0.3 run gives a late duplicate time
        // to show up.
        world.Do("press completeButton");
        world.Do("pick 1");
        world.Do("press completeButton");
        world.Do("press completeButton");
        world.Until(() => world.Sent("execute").Contains("{\"action\":\"cleanup\",\"target\":\"p3\"}"));
        world.Run(0.3f);
        Assert.Single(world.Requests("execute"));
    }

    [Fact]
    public void StatusPanelsShowThePlayerAndTheBase()
    {
        using var world = new World();
        // genotype is raw JSON here, so the name carries its own quotes, and stamina is lowered to
        // 5.
        world.ToMatch(World.State(genotype: "\"brute\"", stamina: 5));
        world.Run(1f);
        string screen = world.Screen;
        Assert.Contains("job \"The Cook\"", screen);
        Assert.Contains("genotype \"Brute\"", screen);
        Assert.Contains("location \"Cafeteria\"", screen);
        // Stamina 5 shows as a fill of 0.5 and the base energy of 40 as the text 40. World.State
        // sets confused to true and sick to false, so only the confused icon shows.
        Assert.Contains("staminaFill [] fill 0.5", screen);
        Assert.Contains("energyPerc \"40\"", screen);
        Assert.Contains("confusedIcon", screen);
        Assert.DoesNotContain("sickIcon", screen);
        // Once busy, energy reads "-" dimmed to 0.25 and the genotype bar is gone.
        world.Push("state", World.State(state: "busy"));
        world.UntilShown("energyPerc \"-\" alpha 0.25");
        Assert.DoesNotContain("genotypeBar", world.Screen);
    }

    [Fact]
    public void LocationPlayersAreListed()
    {
        using var world = new World();
        world.ToMatch(World.State(players: "[{\"id\":\"p2\",\"name\":\"bob\",\"state\":\"busy\"}]"));
        // Each player at the location gets a card with the name and the state in capitals, so busy
        // reads Busy.
        Assert.Contains("playerCard(Clone)\n      nameText \"bob\"\n      stateText \"Busy\"", world.Screen);
        // A new state replaces the list instead of adding to it, so bob disappears when carol
        // arrives.
        world.Push("state", World.State(players: "[{\"id\":\"p3\",\"name\":\"carol\",\"state\":\"idle\"}]"));
        world.UntilShown("\"carol\"");
        Assert.DoesNotContain("\"bob\"", world.Screen);
    }

    [Fact]
    public void TheQueueMarksThePlayerTheTurnAndTheLast()
    {
        using var world = new World();
        // Size 3, turn 1 and position 2 give three cards. The first carries the turn mark, the
        // second the player mark, and the second links onward while the last does not.
        world.ToMatch(World.State(state: "busy", custom: "\"custom\":{\"queue\":{\"size\":3,\"turn\":1,\"position\":2}},"));
        // Splitting on the card name leaves the text before the first card as piece 0, so Skip(1)
        // keeps one piece per card.
        string[] cards = world.Screen.Split("turnCard(Clone)").Skip(1).ToArray();
        Assert.Equal(3, cards.Length);
        Assert.Contains("turnMark", cards[0]);
        Assert.Contains("playerMark", cards[1]);
        Assert.DoesNotContain("nextLink", cards[2]);
        Assert.Contains("nextLink", cards[1]);
    }

    [Fact]
    public void TheDailyReportShowsThePlayerAndTheBase()
    {
        using var world = new World();
        string report = "\"custom\":{\"report\":{\"player\":{\"health\":-2,\"stamina\":1,\"nutrition\":0},\"base\":{\"energy\":-5,\"food\":3,\"remedy\":0,\"generator\":1}}},";
        world.ToMatch(World.State(custom: report));
        world.Do("ShowReport");
        // Report values are shown as given, including -2 and 0, and the open card sits at y 960.
        Assert.Contains("ReportCard(Clone) y 960\n    health \"-2\"\n    stamina \"1\"\n    nutrition \"0\"\n    energy \"-5\"\n    food \"3\"", world.Screen);
        world.Do("Close");
        world.Run(0.1f);
        Assert.DoesNotContain("ReportCard", world.Screen);
    }

    [Fact]
    public void TheEndScreenShowsTheWinnerAndForgetsTheRoom()
    {
        using var world = new World();
        // A saved room id must be deleted by the time the end scene is reached.
        PlayerPrefs.SetString("parasite-room-id", "ABCDEF");
        world.ToMatch(World.State());
        world.Push("state", """
            {"phase":"end","info":{"win":false,"winner":"parasites","days":4,"resources":{"energy":25,"food":10,"remedy":5,"generator":2},
            "players":[{"name":"alice","job":"cook","genotype":null},{"name":"bob","job":"guard","genotype":"brute"}]}}
            """);
        world.UntilShown("EndCard(Clone)");
        world.Do("press End");
        world.UntilScene(ENV.SCENE_END);
        world.Run(0.1f);
        string screen = world.Screen;
        // The winner "parasites" is shown as The Parasite, energy 25 as a fill of 0.5, and bob's
        // job and genotype in capitals.
        Assert.Contains("winnerText \"The Parasite\"", screen);
        Assert.Contains("energyFill [] fill 0.5", screen);
        Assert.Contains("nameText \"bob\"\n      jobText \"Guard\"\n      genotypeText \"Brute\"", screen);
        Assert.False(PlayerPrefs.HasKey("parasite-room-id"));
    }

    [Fact]
    public void AccountRequests()
    {
        using var world = new World();
        world.SignIn();
        world.Do("UpdateSettings Alicia");
        world.UntilShown("\"Account updated successfully\"");
        Assert.Equal("Alicia", PlayerPrefs.GetString("parasite-alias"));
        // The first purchase fails because the server holds no payment for Alicia. Once MarkPaid
        // records one under the new alias, the same Buy completes. Do returns the command's text
        // reply, which is why HasPack is compared with "False" and "True".
        world.Do("Buy expansion");
        world.UntilShown("\"Payment not completed\"");
        Assert.Equal("False", world.Do("HasPack expansion"));
        world.Server.MarkPaid("Alicia", "expansion");
        world.Do("Buy expansion");
        world.UntilShown("\"Purchase completed\"");
        Assert.Equal("True", world.Do("HasPack expansion"));
        world.Server.Version = "7.4.2";
        // CheckVersion stores the server's version in the game state, so the changed 7.4.2 shows
        // up there.
        world.Do("CheckVersion");
        world.Until(() => world.Game.state[ENV.PARAM_VERSION].str == "7.4.2");
        world.Do("Logout");
        world.Until(() => world.Requests("logout").Length == 1);
    }

    [Fact]
    public void NoAnswerAfterTheServerStopsAlertsAndReconnects()
    {
        using var world = new World();
        world.SignIn();
        // Two checks and 2.5 seconds with a live server must not raise the disconnect alert. Only
        // after the server is disposed, leaving requests unanswered, does the alert appear.
        world.Do("CheckVersion");
        world.Do("CheckVersion");
        world.Run(2.5f);
        Assert.DoesNotContain("Disconnected from server", world.Screen);
        world.Server.Dispose();
        world.UntilShown("\"Disconnected from server\"");
        // A new server on the same port lets Reconnect go through Connection back to Login.
        using var server = new GameServer(world.Port);
        world.Do("press Reconnect");
        world.UntilScene(ENV.SCENE_CONNECTION);
        world.UntilScene(ENV.SCENE_LOGIN);
    }

    [Fact]
    public void TenTapsOpenOneDebugConsole()
    {
        using var world = new World(server: false);
        world.UntilScene(ENV.SCENE_CONNECTION);
        // Nine taps open nothing. Three more go past ten, yet only one Debug-tagged console
        // exists.
        for (int i = 0; i < 9; i++) world.Do("Click");
        Assert.Empty(GameObject.FindGameObjectsWithTag("Debug"));
        for (int i = 0; i < 3; i++) world.Do("Click");
        Assert.Single(GameObject.FindGameObjectsWithTag("Debug"));
    }

    [Fact]
    public void Effects()
    {
        using var world = new World(server: false);
        world.UntilScene(ENV.SCENE_CONNECTION);
        world.Run(0.1f);
        Light lamp = GameObject.Find("light").GetComponent<Light>();
        // With no server, the light must go off and then come back on, each within 2 seconds.
        world.Until(() => !lamp.enabled, 2);
        world.Until(() => lamp.enabled, 2);
        // World was built without a server, so this one is started here, and bob creates and fills
        // a room that alice then joins by id.
        using var server = new GameServer(world.Port) { StartDelay = 2000 };
        world.SignIn();
        using ClientWebSocket bob = world.Phone();
        string created = world.Request(bob, "createGame", "{\"jobs\":[\"cook\",\"guard\"],\"genotypes\":[\"brute\"]}");
        string id = created.Split("\"gameID\":\"")[1].Substring(0, 6);
        world.Request(bob, "joinGame", $"{{\"gameID\":\"{id}\",\"nickname\":\"bob\"}}");
        world.Do("JoinRoom " + id);
        world.UntilScene(ENV.SCENE_ROOM);
        // The loading gear must turn past 1 degree.
        world.Until(() => GameObject.Find("loadingGear")?.transform.eulerAngles.z > 1);
        UnityEngine.SceneManagement.SceneManager.LoadScene(ENV.SCENE_TUTORIAL);
        world.Run(0.2f);
        // The tutorial scene is loaded directly, and after 0.2 seconds the hand must lie within
        // this y band.
        Assert.InRange(GameObject.Find("hand").transform.position.y, 1001.85f, 1002.85f);
        // Splitting the log gives one more piece than there are occurrences, so the difference in
        // counts is the number of new vibrations, and Vibrate(3) must add exactly three.
        int before = world.Log.Split("Vibrate").Length;
        world.Game.StartCoroutine(Utils.Vibrate(3));
        world.Run(0.5f);
        Assert.Equal(before + 3, world.Log.Split("Vibrate").Length);
    }
}
