/*
 * Draws the turn queue as a row of cards cloned from a template, one per slot. Update compares the
 * printed queue JSON with the last one and rebuilds only when it differs. Each card is told
 * whether it is the player's slot, the current turn and the last slot.
 */
using UnityEngine;

public class QueueController : GeneralController
{
    public GameObject queueList;
    public GameObject turnCard;

    private JSONObject queue;

    public void Update()
    {
        if (game.state == null || !game.state.HasField("custom"))
        {
            return;
        }

        JSONObject currentQueue = game.state["custom"]["queue"];
        

        // Compact printed JSON is compared, so a new object with the same content causes no
        // rebuild.
        if (queue == null || queue.Print(false) != currentQueue.Print(false)) {
            queue = currentQueue;
            RemoveCurrentQueue();
            UpdateQueueList();
        }
    }

    private void RemoveCurrentQueue() {
        foreach (Transform child in queueList.transform) {
            if (child.gameObject.tag == "Untagged") {
                Destroy(child.gameObject);
            }
        }
    }

    private void UpdateQueueList() {
        turnCard.SetActive(true);
        Vector3 position = turnCard.transform.position;
        // The values are JSON numbers. Slots run from 1 to size inclusive.
        float size = queue["size"].n;
        float turn = queue["turn"].n;
        float playerPosition = queue["position"].n;
        
        for (int i = 1; i <= size; i++) {
            GameObject card = Instantiate(turnCard, position, Quaternion.identity);
            card.transform.SetParent(queueList.transform, false);

            // For size 3, turn 2 and position 3, the cards get (false,false,false),
            // (false,true,false) and (true,false,true).
            bool playing = i == playerPosition;
            bool isTurn = i == turn;
            bool last = i == size;

            QueueCard script = card.GetComponent<QueueCard>();
            script.UpdateCard(playing, isTurn, last);
            card.tag = "Untagged";
        }

        turnCard.SetActive(false);
    }
}
