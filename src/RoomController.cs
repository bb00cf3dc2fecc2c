/*
 * Runs the lobby. Start shows the room id and builds one role card per distinct job or genotype
 * with its count. Each frame the player names are refreshed and the player count is compared with
 * the job count. When the counts match, a five-second countdown shows the loading modal; when they
 * drift apart, the countdown is cancelled. The match scene loads once the state phase is something
 * other than "lobby". Sharing offers the invite text, a QR card or the stored token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using NatShareU;

public class RoomController : GeneralController
{    
    public Text roomID;
    public Text players;
    public Button leaveRoom;
    public GameObject jobCard;
    public GameObject loadingModal;
    public GameObject loadingGear;
    public Image demo;

    private List<JSONObject> playersList;
    private List<JSONObject> jobsList;
    private List<JSONObject> genotypesList;
    /// <summary>
    /// Keeps the countdown from being restarted on every frame while the counts stay equal.
    /// </summary>
    private bool matchStarting = false;
    /// <summary>
    /// The same IEnumerator instance must be passed to StopCoroutine to cancel the running
    /// countdown.
    /// </summary>
    private IEnumerator loadingModalCountdown;

    public void CopyInviteLink() {
        string message = string.Format(ENV.MESSAGE_INVITE, GetRoomUrl());
        AddLog("Creating invite link...");

        NatShare.ShareText(message);
    }

    public void GenerateQR() {
        GameObject cardPrefab = (GameObject) Resources.Load("Prefabs/QRCard");
        GameObject card = Instantiate(cardPrefab, Vector3.zero, Quaternion.identity);
        Transform body = GameObject.FindGameObjectsWithTag("Canvas")[0].transform;
        card.transform.SetParent(body, false);
        card.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, 0);

        AddLog("Generating QR to: " + GetRoomUrl());
        QRCard script = card.GetComponent<QRCard>();
        script.UpdateCard(GetRoomUrl());
    }

    public void CopyMyToken() {
        string userToken = PlayerPrefs.GetString("parasite-google-token");
        AddLog("Creating invite link...");
        NatShare.ShareText(userToken);
    }

    public void LeaveRoom() {
        leaveRoom.interactable = false;
        game.LeaveRoom();
    }

    private string GetRoomUrl() {
        // The room URL combines ENV.DNS_IP with the game id from the state. Both the invite and
        // the QR use it.
        return string.Format("http://{0}/game/{1}", ENV.DNS_IP, game.state[ENV.PARAM_GAMEID].str);
    }

    private void Start() {
        roomID.text = "Room\n" + game.state[ENV.PARAM_GAMEID].str;
        UpdateJobsList();
    }

    private void Update() {
        UpdatePlayerList();
        CheckMatchCountdown();
        CheckGameStart();
    }

    private void UpdatePlayerList() {
        if (game.state == null || !game.state.HasField("info") || !game.state["info"].HasField("players")) {
            return;
        }

        string newList = string.Empty;
        playersList = game.state["info"]["players"].list;
        
        for (int i=0; i < playersList.Count; i++) {
            // Each name is prefixed with a newline, so ["A","B"] becomes "\nA\nB" and the text
            // starts on a blank line.
            newList = $"{newList}\n{playersList[i].str}";
        }

        players.text = newList;
    }

    private void UpdateJobsList() {
        Vector3 position = new Vector3(0f, 0f, 0f);

        jobsList = game.state["jobs"].list;
        genotypesList = game.state["genotypes"].list;
        
        List<JSONObject> roles = new List<JSONObject>();
        roles.AddRange(jobsList);
        roles.AddRange(genotypesList);

        List<string> included = new List<string>();

        // Jobs and genotypes are pooled, and the included list keeps one card per name. For jobs
        // [A, A, B] and genotypes [C], the cards are A×2, B×1 and C×1.
        foreach (JSONObject role in roles) {
            if (included.Contains(role.str)) {
                continue;
            }

            int quantity = roles.FindAll(x => x.str == role.str).Count;

            position = jobCard.transform.position;

            GameObject instance = Instantiate(jobCard, position, Quaternion.identity);
            // The parent is found by the object name "Jobs List".
            instance.transform.SetParent(GameObject.Find("Jobs List").transform, false);

            SelectedJobCard script = instance.GetComponent<SelectedJobCard>();
            script.UpdateCard(role.str, quantity);
            included.Add(role.str);
        }

        // The template is hidden after cloning, so only the clones show.
        jobCard.SetActive(false);
    }

    private void CheckMatchCountdown() {
        if (playersList == null || jobsList == null) {
            return;
        }

        // Only the player count and the job count are compared. The genotype count plays no part.
        if (playersList.Count == jobsList.Count) {
            if (!matchStarting) {
                loadingModalCountdown = ShowLoadingModal();
                StartCoroutine(loadingModalCountdown);
            }

            matchStarting = true;
        }
        else {
            // While the counts differ, this branch runs every frame: it cancels any countdown and
            // hides both the modal and the gear.
            matchStarting = false;
            if (loadingModalCountdown != null) {
                StopCoroutine(loadingModalCountdown);
            }
            loadingModal.SetActive(false);
            loadingGear.SetActive(false);
        }
    }

    private IEnumerator ShowLoadingModal() {
        // Delay before the modal appears. The coroutine is stopped if a player leaves during it.
        yield return new WaitForSeconds(5);
        Handheld.Vibrate();
        loadingModal.SetActive(true);
    }

    private void CheckGameStart() {
        // Any phase other than "lobby" sends every lobby client to the match scene.
        if (game.state.HasField("phase") && game.state["phase"].str != "lobby") {
            LoadScene(ENV.SCENE_MATCH);
        }
    }
}
