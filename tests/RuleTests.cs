/*
 * Checks the finer rules under the JobTests journeys: the create-room selection limits, version
 * matching, sign-in failures, each action requirement, target lists, voting, the loading modal and
 * stored deep links. Each test starts its own World and drives it with commands and server pushes,
 * as the journeys do, then reads the screen dump, the log, PlayerPrefs and the recorded requests.
 */
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using UnityEngine;
using Xunit;

// The rules, branches and error paths that the jobs rest on.
public class RuleTests
{
    [Fact]
    public void CreateRoomNamesWhatTheSelectionLacks()
    {
        using var world = new World();
        world.SignIn();
        world.Do("CreateRoom");
        world.UntilScene(ENV.SCENE_CREATEROOM);
        world.Run(0.1f);
        (string taps, string message)[] cases =
        {
            ("Decrease", "Select at least 2 jobs"),
            ("Increase@1 Increase@2", "You must select 1 genotype"),
            ("ToggleTab:false Increase@1 Increase@2", "You must select just 1 genotype"),
            ("ToggleTab:true Increase@3 ToggleTab:false Decrease@1 Decrease@2", "Select between 1 and 2 genotypes"),
            ("Increase@1 Increase@2 Increase@3", "You must select between 1 and 2 genotypes"),
        };
        // The cases run in order on the same selection, so each one starts from the counts the
        // earlier ones left.
        foreach (var (taps, message) in cases)
        {
            // Taps are separated by spaces, and a colon stands for the space inside a command, so
            // "ToggleTab:false" is run as "ToggleTab false".
            foreach (string tap in taps.Split(' ')) world.Do(tap.Replace(':', ' '));
            world.Do("CreateRoom");
            EngineLoop.Frame();
            // Only one alert may be on screen at a time, so a new alert must replace the previous
            // one instead of stacking under it.
            Assert.Single(world.Screen.Split("\n  Alert ").Skip(1));
            Assert.Contains("Alert \"" + message + "\"", world.Screen);
        }
        // None of the invalid selections may reach the server.
        Assert.Empty(world.Requests("createGame"));
    }

    [Fact]
    public void OnlyMajorAndMinorVersionsMustMatch()
    {
        using (var world = new World())
        {
            // 7.4.9 differs only in the patch part and still reaches login, while 8.4.0 differs in
            // the major part and is reported as outdated.
            world.Server.Version = "7.4.9";
            world.UntilScene(ENV.SCENE_LOGIN);
        }
        using (var world = new World())
        {
            world.Server.Version = "8.4.0";
            world.UntilShown("alertText \"Game is outdated\"");
        }
    }

    [Fact]
    public void FailedSignInIsLoggedAndARefusedLoginDropsTheToken()
    {
        // A null account makes the Google sign-in fail, and the error is only logged.
        using var world = new World(account: null);
        world.UntilScene(ENV.SCENE_LOGIN);
        world.Do("GoogleLogin");
        world.Until(() => world.Log.Contains("Got Error: SignInRequired No account on this device"));
        PlayerPrefs.SetString("parasite-google-token", "expired");
        // The server refuses the expired token with a session alert, and the app deletes the
        // stored token and stays on login.
        world.Do("Login expired");
        world.UntilShown("Alert \"Session expired, sign in again\"");
        Assert.False(PlayerPrefs.HasKey("parasite-google-token"));
        Assert.Equal(ENV.SCENE_LOGIN, world.Scene);
    }

    [Fact]
    public void ActionsNeedEveryRequirement()
    {
        using var world = new World();
        world.ToMatch(World.State());
        (string from, string to, string action)[] cases =
        {
            ("\"cafeteria\"", "\"storage\"", "cook"), ("\"job\":\"cook\"", "\"job\":\"guard\"", "cook"),
            ("\"stamina\":8", "\"stamina\":1", "cook"), ("\"food\":30", "\"food\":4", "cook"),
            ("\"remedy\":20", "\"remedy\":0", "heal"), ("\"health\":10", "\"health\":2", "repair"),
            ("\"energy\":40", "\"energy\":9", "repair"),
        };
        // The actions are configured when the phase or the player's state changes, so each state follows a night.
        void Play(string state, string shown)
        {
            world.Push("state", World.State("night"));
            world.UntilShown("meetingContainer");
            world.Push("state", state);
            world.UntilShown(shown);
        }
        // Each case changes one value of a state in which the action is allowed. For example,
        // stamina 8 becomes 1 for cook, and health 10 becomes 2 for repair. The action must be
        // enabled before the change and disabled, with its icon dimmed to 0.25, after it.
        foreach (var (from, to, action) in cases)
        {
            // Heal is checked as a medic in the infirmary and repair as a mechanic in the control
            // room, while cook uses World.State's cook in the cafeteria.
            string state = action == "cook" ? World.State() : World.State(location: action == "heal" ? "infirmary" : "control-room",
                job: action == "heal" ? "medic" : "mechanic");
            Play(state, "\n      " + action + "\n        icon [] fill 1\n");
            Play(state.Replace(from, to), "\n      " + action + " (not interactable)\n        icon [] fill 1 alpha 0.25");
        }
    }

    [Fact]
    public void RequirementsCardListsOnlyWhatApplies()
    {
        using var world = new World();
        world.ToMatch(World.State());
        world.Do("ToggleTooltip@2");
        // Index 1 is the text after the card's name, so only the card's own rows are checked.
        string card = world.Screen.Split("RequirementsCard(Clone)")[1];
        // Heal needs a target, is not global, and needs 1 stamina and 1 medicine, and the card has
        // no health row.
        Assert.Contains("targetReq\n      label \"target\"\n      value \"Yes\"", card);
        Assert.Contains("globalReq\n      label \"global\"\n      value \"No\"", card);
        Assert.Contains("staminaReq\n      label \"stamina\"\n      value \"1\"", card);
        Assert.Contains("medicineReq\n      label \"medicine\"\n      value \"1\"", card);
        Assert.DoesNotContain("healthReq", card);
        Assert.Contains("actionName \"Heal\"", card);
        world.Do("Return");
        // Action 5 needs no target, and the card omits the global, job and stamina rows instead of
        // showing them empty.
        world.Do("ToggleTooltip@5");
        world.Run(0.1f);
        card = world.Screen.Split("RequirementsCard(Clone)")[1];
        Assert.Contains("targetReq\n      label \"target\"\n      value \"No\"", card);
        Assert.DoesNotContain("globalReq", card);
        Assert.DoesNotContain("jobReq", card);
        Assert.DoesNotContain("staminaReq", card);
    }

    [Fact]
    public void TargetsAreTheLivingOrNobody()
    {
        using var world = new World();
        string players = "[{\"id\":\"p2\",\"name\":\"bob\",\"state\":\"idle\"},{\"id\":\"p3\",\"name\":\"carol\",\"state\":\"dead\"}]";
        world.ToMatch(World.State(location: "infirmary", job: "medic", players: players));
        world.Do("Click@2");
        // Only the living bob is offered, not the dead carol.
        Assert.Contains("options [Pick a target, bob] value 0", world.Screen);
        // With nobody else at the location, the dropdown reads "You are alone" and both the
        // dropdown and the complete button are disabled.
        world.Push("state", World.State(location: "infirmary", job: "medic", players: "[]", stamina: 7));
        world.Run(0.2f);
        world.Do("Click@2");
        Assert.Contains("playerDropdown options [You are alone] value 0 (not interactable)\n    completeButton (not interactable)", world.Screen);
    }

    [Fact]
    public void OnlyAnIdlePlayerVotesOnce()
    {
        using var world = new World();
        world.ToMatch(World.State("night", "busy"));
        // A busy player cannot vote at night, and the button becomes interactable only once the
        // state is idle.
        Assert.Contains("readyButton (not interactable)", world.Screen);
        world.Push("state", World.State("night"));
        world.UntilShown("readyButton\n");
        // A double press must give a single execute. The 0.3 run lets a late second send arrive
        // before the exact request text is compared.
        world.Do("press readyButton");
        world.Do("press readyButton");
        world.Until(() => world.Requests("execute").Length == 1);
        world.Run(0.3f);
        Assert.Equal("{\"id\":\"ready\",\"route\":\"execute\",\"args\":{\"action\":\"ready\"}}", world.Sent("execute"));
    }

    [Fact]
    public void TheLoadingModalHidesWhenAPlayerLeaves()
    {
        using var world = new World();
        // The long start delay keeps the match from opening, so the modal closes only because bob
        // leaves and the app stays in Room.
        world.Server.StartDelay = 60000;
        string id = world.CreateRoom();
        using ClientWebSocket bob = world.Phone();
        world.Request(bob, "joinGame", $"{{\"gameID\":\"{id}\",\"nickname\":\"bob\"}}");
        world.UntilShown("loadingModal");
        world.Request(bob, "leaveGame", "{}");
        world.Until(() => !world.Screen.Contains("loadingModal"));
        world.Run(0.5f);
        Assert.DoesNotContain("loadingModal", world.Screen);
        Assert.Equal(ENV.SCENE_ROOM, world.Scene);
    }

    [Fact]
    public void ADeepLinkWaitsForSignInAndKeepsTheFirstRoom()
    {
        using var world = new World();
        using ClientWebSocket bob = world.Phone();
        string id = world.Request(bob, "createGame", "{\"jobs\":[\"cook\",\"guard\"],\"genotypes\":[\"brute\"]}").Split("\"gameID\":\"")[1].Substring(0, 6);
        world.UntilScene(ENV.SCENE_LOGIN);
        // A link without an id stores nothing.
        world.Do("link parasite://join");
        world.Run(0.5f);
        Assert.False(PlayerPrefs.HasKey("parasite-deep-link"));
        world.Do("link parasite://join?id=" + id);
        // A second link does not replace the first room id that was stored.
        world.Do("link parasite://join?id=OTHER1");
        Assert.Equal(id, PlayerPrefs.GetString("parasite-deep-link"));
        // The stored link sends the app back to Connection. After sign-in it passes through the
        // Loader and joins the first room.
        world.UntilScene(ENV.SCENE_CONNECTION);
        world.SignIn();
        world.UntilScene(ENV.SCENE_LOADER);
        world.UntilScene(ENV.SCENE_ROOM);
        Assert.Contains(id, world.Sent("joinGame"));
    }
}
