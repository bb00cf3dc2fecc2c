/*
 * Lets the player choose another player in the current location as the target of an action.
 * ConfigureSelector takes the list from state info.location.players, shows the container and
 * rebuilds the dropdown. CompleteAction then sends the chosen player's id to the action's
 * DoAction. The dropdown's first entry is a placeholder, so dropdown index i maps to
 * shownPlayers[i - 1].
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SelectTarget : GeneralController {
    private ExecuteAction action;

    private List<JSONObject> players;
    /// <summary>
    /// Holds the players actually listed, in the same order as the options after the placeholder,
    /// and is rebuilt on every ConfigureDropdown.
    /// </summary>
    private List<JSONObject> shownPlayers = new List<JSONObject>();
    public Dropdown playerDropdown;
    public Button completeButton;
    public GameObject selectTargetContainer;

    public void ConfigureSelector(ExecuteAction action, JSONObject state)
    {
        this.action = action;
        this.players = state["info"]["location"]["players"].list;
        selectTargetContainer.SetActive(true);
        ConfigureDropdown();
    }

    public void CompleteAction()
    {
        if (players == null || players.Count < 1)
        {
            return;
        }

        int playerOption = playerDropdown.value;
        // Index 0 is the placeholder and is ignored, as is any index beyond the shown list.
        if (playerOption == 0 || playerOption > shownPlayers.Count)
        {
            return;
        }

        // The button stays disabled after submitting until ConfigureDropdown enables it again.
        completeButton.interactable = false;
        JSONObject p = this.shownPlayers [playerOption - 1];
        action.DoAction(p["id"].str);
    }

    private void ConfigureDropdown()
    {
        playerDropdown.ClearOptions();
        shownPlayers.Clear();

        if (this.players != null)
        {
            string option;
            if (this.players.Count > 0)
            {
                option = "Pick a target";
                playerDropdown.interactable = true;
                completeButton.interactable = true;
            } else 
            {
                option = "You are alone";
                playerDropdown.interactable = false;
                completeButton.interactable = false;
            }
            playerDropdown.options.Add(new Dropdown.OptionData() { text = option });
        }   
        
        // For the cleanup action only dead players are listed; for every other action only players
        // not in the dead state are listed.
        bool dead = action.actionName == "cleanup";

        foreach (JSONObject p in this.players ?? new List<JSONObject>())
        {
            if (dead)
            {
                if (p["state"].str == STATES.DEAD)
                {
                    playerDropdown.options.Add(new Dropdown.OptionData() { text = p["name"].str});
                    shownPlayers.Add(p);
                }
            } else 
            {
                if (p["state"].str != STATES.DEAD)
                {
                    playerDropdown.options.Add(new Dropdown.OptionData() { text = p["name"].str});
                    shownPlayers.Add(p);
                }
            }
        }
        
        // Resets the selection to the placeholder, and RefreshShownValue updates the caption after
        // the options were edited directly.
        playerDropdown.value = 0;

        playerDropdown.RefreshShownValue();
    }
}
