/*
 * Lists the players at the current location as cards cloned from a template. Each frame it checks
 * for a new player list and, when it finds one, destroys the old clones and builds a card per
 * player. Clones are retagged Untagged, and that tag is what RemoveCurrentPlayerList deletes by.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerListController : GeneralController
{
    public GameObject playersList;
    public GameObject playerCard;
    private List<JSONObject> players;

    private void Update() {
        if (game.state == null || !game.state.HasField("info"))
        {
            return;
        }

        List<JSONObject> currentPlayers = game.state["info"]["location"]["players"].list;

        // The lists are compared by reference, not by content. Cards are rebuilt only when the
        // state supplies a different list object.
        if (players != currentPlayers) {
            players = currentPlayers;
            RemoveCurrentPlayerList();
            UpdatePlayerCards();
        }
    }

    private void RemoveCurrentPlayerList() {
        foreach (Transform child in playersList.transform) {
            // Only children tagged Untagged are destroyed, so any child with another tag is kept.
            if (child.gameObject.tag == "Untagged") {
                Destroy(child.gameObject);
            }
        }
    }

    private void UpdatePlayerCards() {
        // The template is switched on so its clones start active, then hidden again once they are
        // made.
        playerCard.SetActive(true);
        Vector3 position = playerCard.transform.position;
        
        foreach( JSONObject player in players) {
            GameObject card = Instantiate(playerCard, position, Quaternion.identity);
            card.transform.SetParent(playersList.transform, false);

            LocationPlayerCard script = card.GetComponent<LocationPlayerCard>();
            script.UpdateCard(player);
            card.tag = "Untagged";
        }

        playerCard.SetActive(false);
    }
}
