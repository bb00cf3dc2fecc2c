/// <summary>
/// Shared static configuration: the server host and socket URL template, scene names, JSON field
/// names, push topics, request routes, tutorial alpha values and game content lists read by the
/// controllers.
/// </summary>
public static class ENV {
  // IP
  public static string DNS_IP = "game-host.example";
  /// <summary>
  /// ConnectionController fills {0} with DNS_IP through String.Format.
  /// </summary>
  public static string WS_IP = "ws://{0}:80";

  // System object
  public static string GAME_SYSTEM_OBJ = "GameSystem";

  // Client ID for OAuth
  public static string GOOGLE_CLIENT_ID = "YOUR_GOOGLE_CLIENT_ID";

  // API-VERSION
  public static string API_VERSION = "7.4.0";

  // Scenes
  public static string SCENE_CONNECTION = "Connection";
  public static string SCENE_OUTDATED = "Outdated";
  public static string SCENE_LOGIN = "Login";
  public static string SCENE_ROOM = "Room";
  public static string SCENE_JOINROOM = "JoinRoom";
  public static string SCENE_CREATEROOM = "CreateRoom";
  public static string SCENE_MATCH = "Match";
  public static string SCENE_SETTINGS = "Settings";
  public static string SCENE_TUTORIAL = "Tutorial";
  public static string SCENE_END = "End";
  public static string SCENE_LOADER = "Loader";

  // Parameters
  public static string PARAM_ID = "id";
  /// <summary>
  /// route picks the server handler; id is echoed back in the response and GameController
  /// dispatches on it, so Move sends id move on route execute.
  /// </summary>
  public static string PARAM_ROUTE = "route";
  public static string PARAM_DATA = "data";
  public static string PARAM_ERROR = "error";
  public static string PARAM_ARGS = "args";
  public static string PARAM_PLAYERID = "playerID";
  public static string PARAM_TOKEN = "token";
  public static string PARAM_GAMEID = "gameID";
  public static string PARAM_ROSTER = "roster";
  public static string PARAM_TOPIC = "topic";
  public static string PARAM_STATE = "state";
  public static string PARAM_PLAYERS = "players";
  public static string PARAM_NICKNAME = "nickname";
  public static string PARAM_NAME = "name";
  public static string PARAM_WS_IP = "wsIP";
  public static string PARAM_JOB = "job";
  public static string PARAM_JOBS = "jobs";
  /// <summary>
  /// Read from the info reply; ConnectionController compares its major and minor parts with
  /// API_VERSION.
  /// </summary>
  public static string PARAM_VERSION = "version";
  public static string PARAM_INFO = "info";
  public static string PARAM_PACKS = "packs";
  public static string PARAM_PACK = "pack";

  // Pushes
  public static string PUSH_STATE = "state";
  /// <summary>
  /// HandlePush switches on the literal strings state, kick and start, so these values must match
  /// those cases.
  /// </summary>
  public static string PUSH_KICK = "kick";
  public static string PUSH_START = "start";

  // Requests
  public static string REQ_INFO = "info";
  /// <summary>
  /// GameController's reply switch matches these values as literals, so changing a value means
  /// changing the matching case too.
  /// </summary>
  public static string REQ_LOGIN = "login";
  public static string REQ_OAUTH = "oauth";
  public static string REQ_LOGOUT = "logout";
  public static string REQ_JOIN_ROOM = "joinGame";
  public static string REQ_CREATE_ROOM = "createGame";
  public static string REQ_LEAVE_ROOM = "leaveGame";
  public static string REQ_UPDATE_ACCOUNT = "updateAccount";
  public static string REQ_EXECUTE = "execute";
  public static string REQ_READY = "ready";
  public static string REQ_MOVE = "move";
  public static string REQ_BUY = "buy";

  // Tutorial Pagination
  public static float FULL_ALPHA = 1f;
  public static float DISABLED_ALPHA = 0.25f;

  // Jobs
  public static string[] JOBS = new string[] {
    "cook",
    "electricist",
    "guard",
    "medic",
    "scientist",
    "janitor",
    "manager",
    "mechanic"
  };
  /// <summary>
  /// CreateRoomController makes one card per entry here and in JOBS, in array order.
  /// </summary>
  public static string[] GENOTYPES = new string[] {
    "brute",
    "leech",
    "swapper",
    "illusionist"
  };
  public static string[] PLAYER_STATUS = new string[] {
    "health",
    "stamina",
    "nutrition"
  };
  public static string[] BASE_STATUS = new string[] {
    "energy",
    "food",
    "remedy",
    "generator"
  };
  /// <summary>
  /// Holds names drawn from both JOBS and GENOTYPES.
  /// </summary>
  public static string[] MADNESS_LOCKS = new string[] {
    "scientist",
    "janitor",
    "manager",
    "swapper",
    "illusionist",
    "mechanic"
  };
  /// <summary>
  /// {0} is a String.Format slot for the invite.
  /// </summary>
  public static string MESSAGE_INVITE = "Join me in Parasite Game! This is your invite: {0}";
  public static string DEFAULT_TOKEN = "YOUR_DEFAULT_TOKEN";

}
