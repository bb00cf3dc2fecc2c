using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Night meeting panel; only a voting player can press ready, once.
/// </summary>
public class MeetingReady : GeneralController
{
    public Button readyButton;

    public void ConfigureContainer(bool vote)
    {
        readyButton.interactable = vote;
    }

    public void Ready()
    {
        if (!readyButton.interactable)
        {
            return;
        }

        readyButton.interactable = false;
        game.Ready();
    }
}
