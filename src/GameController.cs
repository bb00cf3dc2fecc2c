/*
 * Owns the client's WebSocket session and the shared game state, and survives scene loads. Each
 * public command starts a coroutine that builds a JSON request with an id, a route and optional
 * args, then passes it to Send, which restarts a 5-second timeout. WsListening, started after the
 * socket connects, polls once per frame and cancels the timeout on each message. It dispatches
 * replies on the echoed id and treats messages without an id as pushes. Values that must outlive a
 * new server state live in staticData and are copied into state at the end of every HandleState
 * call.
 */
using System;
using System.Text;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameController: GeneralController {

  /*
    System variables
  */
  public JSONObject state;
  /// <summary>
  /// A new socket is created by each WsConnect; every command and the listener read it, so Connect
  /// must run before any of them.
  /// </summary>
  WebSocket ws;

  /// <summary>
  /// Keys here are written into state after every HandleState, so they persist when a server state
  /// replaces state.
  /// </summary>
  JSONObject staticData;

  /// <summary>
  /// Holds the single pending Timeout coroutine; WsSend replaces it and any incoming message stops
  /// it.
  /// </summary>
  IEnumerator checkTimeout;
  
  /*
    Engine methods
  */
  void Start()
  {
    // Keeps this object, with its socket and state, alive when controllers call LoadScene.
    DontDestroyOnLoad(this);
  }

  /// <summary>
  /// state gets packs from staticData after a login or buy reply; without that field the result is
  /// false.
  /// </summary>
  public bool HasPack(string name)
  {
    bool hasPack = false;

    if(state.HasField("packs"))
    {
      foreach (JSONObject pack in state["packs"].list)
      {
        if(pack.str == name)
        {
          hasPack = true;
        }
      }
    }

    return hasPack;
  }

  /// <summary>
  /// Client to server commands
  /// </summary>

  // System
  public bool ConnectionStatus()
  {
    return ws.IsConnected();
  }

  public bool IsConnected()
  {
    return ws.IsConnected();
  }

  public void CheckVersion()
  {
    StartCoroutine(WsCheckVersion());
  }

  IEnumerator WsCheckVersion()
  {

    // The info request is sent only on a live socket; its reply reaches HandleInfo, which stores
    // the server version.
    if (!ws.IsConnected()) {
      yield break;
    }

    AddLog("Checking game version...");

    JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
    request.SetField(ENV.PARAM_ID,ENV.REQ_INFO);
    request.SetField(ENV.PARAM_ROUTE,ENV.REQ_INFO);
    Send(request.Print());
  }

  public void Connect(string ip)
  {
    StartCoroutine(WsConnect(ip));
  }

  IEnumerator WsConnect(string ip)
  {
    // A fresh socket and staticData are made on every connect, so a saved token, packs and game id
    // from an earlier session are dropped; only the socket URL is seeded.
    ws = new WebSocket(new Uri(ip));
    staticData = new JSONObject(JSONObject.Type.OBJECT);
    staticData.SetField(ENV.PARAM_WS_IP,ws.mUrl.ToString());

    AddLog("Connecting " + ip );

    // Waits for the socket's own connect coroutine to finish. If it failed, WsListening's loop
    // ends at once and closes the socket, leaving retries to the caller.
    yield return StartCoroutine(ws.Connect());
    StartCoroutine(WsListening());
    StartCoroutine(WsCheckVersion());

  }

  // Account
  public void Auth(string name, string token)
  {
    // The name is kept in prefs and staticData; the oauth reply's token then drives Login through
    // HandleAuth.
    PlayerPrefs.SetString("parasite-google-name",name);
    staticData.SetField("parasite-google-name",name);
    StartCoroutine(WsAuth(token));
  }
  IEnumerator WsAuth(string token)
  {
    AddLog("OAuth...");

    JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
    JSONObject args = new JSONObject(JSONObject.Type.OBJECT);
    request.SetField(ENV.PARAM_ID,ENV.REQ_OAUTH);
    request.SetField(ENV.PARAM_ROUTE,ENV.REQ_OAUTH);
    args.SetField(ENV.PARAM_TOKEN,token);
    request.SetField(ENV.PARAM_ARGS,args);
    Send(request.Print());
    yield return null;
  }

  public void Login(string token)
  {
    StartCoroutine(WsLogin(token));
  }

  IEnumerator WsLogin(string token)
  {
    AddLog("Authenticating...");
    // Login is sent only after a fixed two-second wait, whether it was started by HandleAuth or
    // called directly.
    yield return new WaitForSeconds(2);

    JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
    JSONObject args = new JSONObject(JSONObject.Type.OBJECT);

    request.SetField(ENV.PARAM_ID,ENV.REQ_LOGIN);
    request.SetField(ENV.PARAM_ROUTE,ENV.REQ_LOGIN);
    args.SetField(ENV.PARAM_TOKEN,token);
    request.SetField(ENV.PARAM_ARGS,args);
    Send(request.Print());
  }

  public void Logout()
  {
    StartCoroutine(WsLogout());
  }

  IEnumerator WsLogout()
  {
    AddLog("Logging out...");

    JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
    request.SetField(ENV.PARAM_ID,ENV.REQ_LOGOUT);
    request.SetField(ENV.PARAM_ROUTE,ENV.REQ_LOGOUT);
    Send(request.Print());

    yield return null;
  }

  public void UpdateSettings(string username)
  {
    StartCoroutine(WsUpdateSettings(username));
  }

  IEnumerator WsUpdateSettings(string username)
  {
    // Like WsCheckVersion and WsBuy, this drops the request silently when the socket is down.
    if (!ws.IsConnected()) {
      yield break;
    }

    AddLog("Updating settings...");

    JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
    JSONObject args = new JSONObject(JSONObject.Type.OBJECT);

    request.SetField(ENV.PARAM_ID,ENV.REQ_UPDATE_ACCOUNT);
    request.SetField(ENV.PARAM_ROUTE,ENV.REQ_UPDATE_ACCOUNT);
    args.SetField(ENV.PARAM_NAME,username);
    request.SetField(ENV.PARAM_ARGS,args);

    Send(request.Print());
  }

  public void Buy(string name)
  {
    StartCoroutine(WsBuy(name));
  }

  IEnumerator WsBuy(string name)
  {
    if (!ws.IsConnected()) {
      yield break;
    }

    AddLog("Buying " + name + "...");

    JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
    JSONObject args = new JSONObject(JSONObject.Type.OBJECT);

    request.SetField(ENV.PARAM_ID,ENV.REQ_BUY);
    request.SetField(ENV.PARAM_ROUTE,ENV.REQ_BUY);
    args.SetField(ENV.PARAM_PACK,name);
    request.SetField(ENV.PARAM_ARGS,args);

    Send(request.Print());
  }

  // Room
  public void JoinRoom(string id)
  {
    StartCoroutine(WsJoinRoom(id));
  }

  IEnumerator WsJoinRoom(string id)
  {
    AddLog("Entering room " + id + "...");

    JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
    JSONObject args = new JSONObject(JSONObject.Type.OBJECT);

    request.SetField(ENV.PARAM_ID,ENV.REQ_JOIN_ROOM);
    request.SetField(ENV.PARAM_ROUTE,ENV.REQ_JOIN_ROOM);
    args.SetField(ENV.PARAM_GAMEID,id);
    // Uses the alias saved by HandleUserInfo; PlayerPrefs returns an empty string if none was
    // saved.
    args.SetField(ENV.PARAM_NICKNAME, PlayerPrefs.GetString("parasite-alias"));
    request.SetField(ENV.PARAM_ARGS,args);
    // Recorded before the reply so HandleState copies gameID into state, which HandleJoinRoom then
    // saves.
    staticData.SetField(ENV.PARAM_GAMEID,id);

    Send(request.Print());
    yield return null;

  }

  public void LeaveRoom()
  {
    StartCoroutine(WsLeaveRoom());
  }

  IEnumerator WsLeaveRoom()
  {
    AddLog("Leaving room...");

    JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
    request.SetField(ENV.PARAM_ID,ENV.REQ_LEAVE_ROOM);
    request.SetField(ENV.PARAM_ROUTE,ENV.REQ_LEAVE_ROOM);

    Send(request.Print());
    yield return null;
  }

  public void CreateRoom(string[] jobs, string[] genotypes)
  {
    StartCoroutine(WsCreateRoom(jobs,genotypes));
  }

  IEnumerator WsCreateRoom(string[] jobsList, string[] genotypesList)
  {
    AddLog("Creating room...");

    JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
    JSONObject args = new JSONObject(JSONObject.Type.OBJECT);
    JSONObject jobs = new JSONObject(JSONObject.Type.ARRAY);
    JSONObject genotypes = new JSONObject(JSONObject.Type.ARRAY);

    // Duplicates are kept, one array entry per selected copy, for example cook, cook, medic.
    foreach (string job in jobsList)
    {
      jobs.Add(job);
    }

    foreach (string genotype in genotypesList)
    {
      genotypes.Add(genotype);
    }

    request.SetField(ENV.PARAM_ID,ENV.REQ_CREATE_ROOM);
    request.SetField(ENV.PARAM_ROUTE,ENV.REQ_CREATE_ROOM);
    args.SetField("jobs",jobs);
    args.SetField("genotypes",genotypes);
    request.SetField(ENV.PARAM_ARGS,args);

    // A successful reply carries the new gameID, and the listener joins that room automatically.
    Send(request.Print());
    yield return null;
  }

  // Match
  public void Move(string place)
  {
    StartCoroutine(WsMove(place));
  }

  IEnumerator WsMove(string place)
  {
    AddLog("Moving to " + place + "...");

    JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
    JSONObject args = new JSONObject(JSONObject.Type.OBJECT);
    args.SetField("action","move");
    args.SetField("target",place);
    // Moves use the execute route, but id move makes the reply hit the move case; Ready does the
    // same with id ready.
    request.SetField("id",ENV.REQ_MOVE);
    request.SetField("route",ENV.REQ_EXECUTE);
    request.SetField("args",args);

    Send(request.Print());
    yield return null;
  }

  public void Ready()
  {
    StartCoroutine(WsReady());
  }

  IEnumerator WsReady()
  {
    AddLog("Sending 'ready' information...");

    JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
    JSONObject args = new JSONObject(JSONObject.Type.OBJECT);
    args.SetField("action","ready");
    request.SetField("id","ready");
    request.SetField("route",ENV.REQ_EXECUTE);
    request.SetField("args",args);
    Send(request.Print());
    yield return null;
  }

  public void Execute(string action)
  {
    Execute(action,null);
  }

  public void Execute(string action, string target)
  {
    StartCoroutine(WsExecute(action,target));
  }

  IEnumerator WsExecute(string action, string target)
  {
    if(target == null)
    {
      AddLog("Doing " + action + "...");
    }
    else
    {
      AddLog("Doing " + action + " in " + target + "...");
    }

    JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
    JSONObject args = new JSONObject(JSONObject.Type.OBJECT);
    args.SetField("action",action);

    // With a null target the args hold only the action field.
    if(target != null)
    {
      args.SetField("target",target);
    }

    request.SetField("id",ENV.REQ_EXECUTE);
    request.SetField("route",ENV.REQ_EXECUTE);
    request.SetField("args",args);

    Send(request.Print());
    yield return null;
  }

  public void CloseConnection()
  {
    StartCoroutine(WsCloseConnection());
  }

  IEnumerator WsCloseConnection()
  {
    ws.Close();
    yield return null;
  }

  /*
    Listening & response handlers
  */
  protected IEnumerator WsListening()
  {
    // Polls once per frame; RecvString yields null when nothing has arrived. The loop ends when
    // the socket closes or reports an error.
    while (ws.IsConnected())
    {
      string reply = ws.RecvString();

      if (reply != null)
      {
        if(checkTimeout != null)
        {
          // Any message, push or reply, counts as an answer and cancels the pending timeout.
          StopCoroutine(checkTimeout);
        }

        JSONObject res = new JSONObject(reply);
        AddDebug("Response: " + res.Print(), false);

        JSONObject req = res.GetField(ENV.PARAM_ID);

        JSONObject body = res.GetField("body");
        // Every message must carry a body object; data and error may each be missing.
        JSONObject dataset = body.GetField(ENV.PARAM_DATA);
        JSONObject error = body.GetField(ENV.PARAM_ERROR);

        // A message without an id is a server push rather than a reply to a request.
        if(req == null || req.IsNull)
        {
          HandlePush(body);
        }
        else if(error == null || error.IsNull)
        {
          switch(req.str)
          {
            case "info": HandleInfo(dataset); break;
            case "oauth": HandleAuth(dataset); break;
            // A login reply stores packs and alias into state before CheckTutorial runs.
            case "login":
              HandlePacks(dataset,false);
              HandleUserInfo(dataset);
              CheckTutorial();
              break;
            case "buy":
              HandlePacks(dataset,true);
              break;
            case "createGame":
              JSONObject id = dataset.GetField(ENV.PARAM_GAMEID);
              JoinRoom(id.str);
              break;
            case "joinGame":
              HandleJoinRoom(dataset);
              break;
            case "move":
            case "execute":
            case "ready":
              // These three replies all carry a fresh state under data.state.
              HandleState(dataset.GetField("state"));
              break;
            case "leaveGame":
              LoadScene(ENV.SCENE_JOINROOM);
              break;
            case "updateAccount":
              AlertsService.AlertSuccess("Account updated successfully");
              HandleUserInfo(dataset);
              break;
            default: break;
          }
        }
        else
        {
          // Clears any loading alert before showing the server's message; the id then decides
          // which saved data to discard.
          AlertsService.RemoveAlert();
          string message = error.GetField("message").str;
          AlertsService.CreateAlert(message,"OK","error");

          switch(req.str)
          {
            case "login":
              // A failed login forgets the saved Google token.
              PlayerPrefs.DeleteKey("parasite-google-token");
              break;
            case "joinGame":
              PlayerPrefs.DeleteKey(ENV.PARAM_GAMEID);
              break;
            default:
              break;
          }
        }

      }
      if ( ws.error != null )
      {
        // A socket error starts a fresh timeout, so outside the connection scene a disconnect
        // alert follows in 5 seconds.
        checkTimeout = Timeout();
        StartCoroutine(checkTimeout);
        AddDebug("Error from WS: " + ws.error, true);
        break;
      }

      yield return 0;
    }

    // Reached after a socket error or a dropped connection.
    CloseConnection();
  }

  // Sends any command to the server
  public void Send (string message)
  {
    StartCoroutine(WsSend(message));
  }

  IEnumerator WsSend(string message)
  {
    if(checkTimeout != null)
    {
      StopCoroutine(checkTimeout);
    }
    // Each send restarts the 5-second timer, so only the latest request is timed.
    checkTimeout = Timeout();
    StartCoroutine(checkTimeout);
    AddLog("Sent: " + message);
    ws.SendString(message);
    yield return null;
  }

  IEnumerator Timeout()
  {
    AddLog("Starting timeout thread...");
    
    // In the connection scene the timer ends at once, since ConnectionController runs its own
    // retries. The scene is checked only when the timer starts.
    if(IsScene(ENV.SCENE_CONNECTION))
    {
      yield break;
    }

    yield return new WaitForSeconds(5);
    AddLog("System timed out. Disconnecting...");
    AlertsService.AlertDisconnect();
  }

  // Handles push notifications from the server
  protected void HandlePush(JSONObject body)
  {
    string topic = body.GetField(ENV.PARAM_TOPIC).str;

    // Absent topics return here; unknown ones fall through the switch with no effect.
    if(topic == null)
    {
      return;
    }

    Debug.Log("Received push about " + topic + "...");

    switch(topic)
    {
      case "state":
        JSONObject dataset = body.GetField(ENV.PARAM_DATA);
        HandleState(dataset);
      break;
      case "kick":
        // A kick sends leaveGame; its reply then loads the JoinRoom scene.
        LeaveRoom();
      break;
      case "start":
        dataset = body.GetField(ENV.PARAM_DATA);
        // The assigned job is stored before the Match scene loads.
        HandleMatch(dataset);
        LoadScene(ENV.SCENE_MATCH);
      break;
    }
  }

  /*
    Backup handlers
  */
  void HandleState()
  {
    // Reapplies staticData to the current state without a new server dataset.
    HandleState(null);
  }

  /*
    State handler
  */
  void HandleState(JSONObject dataset)
  {
    AddLog("Updating state");

    if(state == null)
    {
      // Created lazily so staticData can be merged before any server state arrives.
      state = new JSONObject(JSONObject.Type.OBJECT);
    }

    if(dataset != null)
    {
      // An end state is merged into the current state rather than replacing it. This adds phase,
      // win and the info block that EndController reads as winDetails.
      if(dataset.HasField("phase") && dataset.GetField("phase").str == "end")
      {
        state.SetField("phase","end");
        state.SetField("win",dataset.GetField("info").GetField("win").b);
        state.SetField("winDetails",dataset.GetField("info"));
      }
      else
      {
        // Other states replace state wholesale; old fields survive only if staticData reapplies
        // them below.
        state = dataset;
      }
    }

    // For example, after an info reply the version goes from staticData into state here, where
    // ConnectionController reads it.
    for (int i = 0; i < staticData.list.Count; i++) {
      string key =  staticData.keys[i];
      JSONObject value = staticData.list[i];
      state.SetField(key,value);
    }
  }

  // Another handlers
  void HandleJoinRoom(JSONObject dataset)
  {
    // Jobs and genotypes are stored in staticData first, so the state call below merges them in.
    HandleJobs(dataset.GetField("jobs"));
    HandleGenotypes(dataset.GetField("genotypes"));
    HandleState(dataset.GetField("state"));

    // Without a phase nothing is saved or loaded. Otherwise the room id and local time are saved,
    // and a lobby phase leads to Room while any other phase leads to Match.
    if(state.HasField("phase"))
    {
      string now = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
      string phase = state.GetField("phase").str;
      string id = state.GetField("gameID").str;

      PlayerPrefs.SetString("parasite-room-id",id);
      PlayerPrefs.SetString("parasite-room-date",now);

      if(phase == "lobby")
      {
        LoadScene(ENV.SCENE_ROOM);
      }
      else
      {
        LoadScene(ENV.SCENE_MATCH);
      }
    }

  }

  void HandleAuth(JSONObject dataset)
  {
    if(dataset == null)
    {
      return;
    }

    if(dataset.HasField("token"))
    {
      string token = dataset.GetField("token").str;

      // The token is kept in prefs and staticData, then used at once to log in.
      PlayerPrefs.SetString("parasite-google-token",token);
      staticData.SetField("parasite-google-token",token);

      Login(token);
    }
  }

  void HandlePacks(JSONObject dataset, bool newPurchase)
  {

    if(dataset.HasField("packs"))
    {
      staticData.SetField("packs",dataset.GetField("packs"));

      AddLog("Packs updated");

      // newPurchase is true only for buy replies, so a login does not show the purchase alert.
      if(newPurchase)
      {
        AlertsService.AlertSuccess("Purchase completed");
      }

      HandleState();
    }
  }

  void HandleUserInfo(JSONObject dataset)
  {
    if(dataset == null)
    {
      return;
    }

    if(dataset.HasField("name"))
    {
      string alias = dataset.GetField("name").str;
      // The saved alias is later sent as the nickname in joinGame requests.
      PlayerPrefs.SetString("parasite-alias",alias);
      AddLog("Alias " + alias + " saved");
    }

    HandleState();
  }

  void HandleInfo(JSONObject dataset)
  {
    // Replies without a version leave staticData and state unchanged.
    if( dataset == null || dataset.GetField(ENV.PARAM_VERSION) == null )
    {
      return;
    }

    staticData.SetField(ENV.PARAM_VERSION,dataset.GetField(ENV.PARAM_VERSION));
    HandleState();
  }

  void HandleJobs(JSONObject jobs)
  {
    if(jobs == null)
    {
      return;
    }

    staticData.SetField(ENV.PARAM_JOBS,jobs);

    AddLog("Updated jobs list with " + jobs.list.Count + " jobs");
    HandleState();
  }

  void HandleGenotypes(JSONObject genotypes)
  {
    if(genotypes == null)
    {
      return;
    }

    staticData.SetField("genotypes",genotypes);

    AddLog("Updated genotypes list with " + genotypes.list.Count + " genotypes");
    HandleState();
  }

  void HandleMatch(JSONObject dataset)
  {
    // The job from the start push goes into staticData, so it persists in every later state.
    string job = dataset.GetField(ENV.PARAM_JOB).str;
    staticData.SetField(ENV.PARAM_JOB,job);

    AddLog("Match started as " + job);
    HandleState();
  }

}
