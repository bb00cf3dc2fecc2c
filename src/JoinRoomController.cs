/*
 * Joins a room by an id that is either passed in or typed into the input field. Start forwards to
 * the loader scene when a deep link is pending.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class JoinRoomController : GeneralController
{
    public InputField roomIdInput;

    public void Start() {
        previousScene = ENV.SCENE_LOGIN;

        if (PlayerPrefs.HasKey("parasite-deep-link")) {
            LoadScene(ENV.SCENE_LOADER);
        }
    }

    public void CreateRoom() {
        LoadScene(ENV.SCENE_CREATEROOM);
    }

    public void JoinRoom(string id) {
        // A null or empty argument falls back to the input field. Ids shorter than five characters
        // are rejected with an alert.
        if (id == null || id.Length < 1) {
            id = roomIdInput.text;
        }

        if (id.Length < 5) {
            AlertsService.Alert("Invalid room ID");
        }
        else {
            AlertsService.CreateLoading("Entering room");
            StartCoroutine(_JoinRoom(id));
        }
    }

    private IEnumerator _JoinRoom(string id) {
        // The two-second wait lets the loading alert appear before the join starts.
        yield return new WaitForSeconds(2);
        game.JoinRoom(id);
    }
}
