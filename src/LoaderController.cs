/*
 * Consumes the pending deep-link room id, deleting its key so new links are accepted again, and
 * joins that room after two seconds; with no pending id it returns to the join-room scene.
 */
using UnityEngine;
using System.Collections;

public class LoaderController : GeneralController
{
    public void Start() {        
        if (PlayerPrefs.HasKey("parasite-deep-link")) {
            string roomID = PlayerPrefs.GetString("parasite-deep-link");
            PlayerPrefs.DeleteKey("parasite-deep-link");
            StartCoroutine(JoinRoom(roomID));
        }
        else {
            LoadScene(ENV.SCENE_JOINROOM);
        }
    }

    private IEnumerator JoinRoom(string id) {
        yield return new WaitForSeconds(2);
        game.JoinRoom(id);
    }
}
