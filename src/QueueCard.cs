using UnityEngine;

/// <summary>
/// One place in the day turn queue.
/// </summary>
public class QueueCard : MonoBehaviour
{
    public GameObject playerMark;
    public GameObject turnMark;
    public GameObject nextLink;

    public void UpdateCard(bool playing, bool isTurn, bool last)
    {
        playerMark.SetActive(playing);
        turnMark.SetActive(isTurn);
        // The last card links to no next one.
        nextLink.SetActive(!last);
    }
}
