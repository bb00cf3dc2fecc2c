/*
 * Drives the startup connection screen: MakeConnection hides the alert card, asks game to open the
 * socket and shows a loading alert, then polling begins. Each poll waits one retry delay and,
 * while the socket is down, reconnects and schedules the next poll with a higher count. At
 * maxRetries it shows "Server is offline"; once connected it checks the server version and either
 * loads login or shows "Game is outdated".
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ConnectionController: GeneralController {

  public GameObject alertCard;
  public Text alertText;

  private float retryDelay = 1f;
  private int maxRetries = 10;

  public void Start()
  {
    MakeConnection();
  }

  public void MakeConnection()
  {
    alertCard.SetActive(false);
    StartCoroutine(StartConnection());
  }

  private void TryConnect()
  {
    // Fills the {0} slot of ENV.WS_IP with ENV.DNS_IP to form the socket URL.
    string ip = String.Format(ENV.WS_IP,ENV.DNS_IP);
    game.Connect(ip);
  }

  IEnumerator StartConnection()
  {
    TryConnect();

    AlertsService.CreateLoading("Connecting");
    yield return new WaitForSeconds(retryDelay*2);
    StartCoroutine(CheckInfo());
  }

  IEnumerator CheckInfo(int retries = 0)
  {
    yield return new WaitForSeconds(retryDelay);

    Debug.Log("Retry #" + retries + " ...");
    // With a 1 s delay the first poll runs about 3 s after start, and retry 10 arrives near 13 s,
    // after ten further reconnect attempts.
    if (retries >= maxRetries)
    {
      AlertsService.RemoveAlert();
      alertCard.SetActive(true);
      alertText.text = "Server is offline";
      yield break;
    }

    if(!game.ConnectionStatus())
    {     
      TryConnect();
      StartCoroutine(CheckInfo(retries+1));
    }
    else if(game.IsConnected())
    {
      string apiVersion = game.state[ENV.PARAM_VERSION].str;
      string currentVersion = Application.version;
      string supportedVersion = ENV.API_VERSION;
      string[] apiVersionNumbers = apiVersion.Split('.');
      string[] supportedNumbers = supportedVersion.Split('.');

      // Only the major and minor parts must match: server 7.4.2 passes against 7.4.0, while 7.5.0
      // fails.
      if ( apiVersionNumbers[0] == supportedNumbers[0] &&
           apiVersionNumbers[1] == supportedNumbers[1])
      {
        AddLog("App v" + currentVersion + " / Api v" + apiVersion);
        LoadScene(ENV.SCENE_LOGIN);        
      }
      else
      {
        AlertsService.RemoveAlert();
        AddLog("Game is outdated in v" + currentVersion);
        alertCard.SetActive(true);
        alertText.text = "Game is outdated";
      }
    }

    yield return null;
  }

}
