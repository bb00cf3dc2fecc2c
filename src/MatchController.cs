/*
 * Drives the in-match screen by polling game.state every frame. When the phase or the player state
 * changes, all view containers are hidden and exactly one is chosen. An end card goes first if the
 * state has a win field; then come the dead view, dawn moves for idle players, day actions for
 * idle players, the day queue for busy players, the night meeting, and idle otherwise. Action
 * buttons are faded and locked together through SetActionsVisibility. The report and end cards are
 * spawned from Resources under the first Canvas-tagged object.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchController : GeneralController
{
    public GameObject exitModal;
    public GameObject movesContainer;
    public GameObject movesActions;
    public GameObject playerActionsContainer;
    public GameObject playerActions;
    public GameObject idleContainer;
    public GameObject meetingContainer;
    public GameObject deadContainer;
    public GameObject targetSelectorContainer;
    public GameObject queueContainer;

    /// <summary>
    /// The last phase and player state seen, so Update rebuilds the views only when either changes.
    /// </summary>
    private string phase;
    private string playerState;

    public void Start() {
        exitModal.SetActive(false);
    }

    public void LeaveRoom() {
        exitModal.SetActive(true);
    }

    public void Move(string place) {
        game.Move(place);
    }

    /// <summary>
    /// The report sits under state custom.report, which holds player and base parts.
    /// </summary>
    public void ShowReport() {
        JSONObject reports = game.state["custom"]["report"];
        ShowDailyReport(reports);
    }

    /// <summary>
    /// Walks every child of both action groups. It sets the alpha of each grandchild's Image, so
    /// every grandchild must carry an Image, and it sets interactable on the child's Button when
    /// there is one.
    /// </summary>
    public void SetActionsVisibility(bool status) {
        GameObject[] parents = new GameObject[]{playerActions, movesActions};

        foreach (GameObject parent in parents) {
            for(int i=0; i < parent.transform.childCount; i++){
                GameObject actionObj = parent.transform.GetChild(i).gameObject;
                Button button = actionObj.GetComponent<Button>();

                for(int j=0; j < actionObj.transform.childCount; j++){
                    GameObject imgObj = actionObj.transform.GetChild(j).gameObject;
                    Image image = imgObj.GetComponent<Image>();
                    Color color = image.color;

                    color.a = status ? ENV.FULL_ALPHA : ENV.DISABLED_ALPHA;
                    image.color = color;
                }

                if (button != null) {
                    button.interactable = status;
                }
            }
        }
    }

    private void Update()
    {
        string currentPhase = game.state["phase"].str;
        string currentPlayerState = game.state["info"]["player"]["state"].str;
        
        // For example, going from DAY/IDLE to DAY/BUSY hides the player actions and shows the
        // queue. Unchanged values return early, so no views are touched on that frame.
        if (phase != currentPhase || playerState != currentPlayerState) {
            phase = currentPhase;
            playerState = currentPlayerState;
            AddLog($"Updating phase: {currentPhase} and player state: {currentPlayerState}");
        }
        else {
            return;
        }

        // Every container is hidden before one is chosen, so views never stack.
        ResetShow();

        // A win field overrides everything else, and every container stays hidden. A new end card
        // is spawned on each later phase or state change while win is present.
        if (game.state.HasField("win")) {
            ShowEnd();
            return;
        }

        // A dead player gets the dead view in every phase.
        if (currentPlayerState == STATES.DEAD) {
            ShowDead();
        }
        else if (currentPhase == PERIODS.DAWN && currentPlayerState == STATES.IDLE) {
            ShowMoveActions();
        }
        else if (currentPhase == PERIODS.DAY && currentPlayerState == STATES.IDLE) {
            ShowPlayerActions();
        }
        else if (currentPhase == PERIODS.DAY && currentPlayerState == STATES.BUSY) {
            ShowQueue();
        }
        else if (currentPhase == PERIODS.NIGHT) {
            ShowMeetingActions(currentPlayerState);
        }
        else {
            ShowIdle();
        }
    }

    private void ShowMoveActions() {
        AddLog("Showing move actions");
        movesContainer.SetActive(true);
        movesActions.SetActive(true);

        SetActionsVisibility(true);
    }

    private void ShowPlayerActions() {
        AddLog("Showing player actions");
        playerActionsContainer.SetActive(true);
        playerActions.SetActive(true);
        SetActionsVisibility(true);

        JSONObject state = game.state;

        // Each child of playerActions must carry ExecuteAction. Each one is given the whole state
        // to configure itself.
        for (int i=0; i < playerActions.transform.childCount; i++){
            Transform action = playerActions.transform.GetChild(i);
            ExecuteAction script = action.transform.GetComponent<ExecuteAction>();
            script.ConfigureAction(state);
        }
    }

    private void ShowMeetingActions(string playerState) {
        AddLog("Showing meeting actions");
        bool vote;

        // Only idle players vote, and only they get the vibration.
        if (playerState == STATES.IDLE) {
            Handheld.Vibrate();
            vote = true;
        }
        else {
            vote = false;
        }
        
        meetingContainer.SetActive(true);
        MeetingReady meetingObj = meetingContainer.GetComponentInChildren<MeetingReady>();
        meetingObj.ConfigureContainer(vote);
    }

    private void ShowIdle() {
        AddLog("Showing idle view");
        idleContainer.SetActive(true);
    }

    private void ShowQueue() {
        AddLog("Showing queue view");
        queueContainer.SetActive(true);
    }

    private void ShowDead() {
        AddLog("Showing dead view");
        deadContainer.SetActive(true);
    }

    private void ShowDailyReport(JSONObject reports) {
        GameObject cardPrefab = (GameObject) Resources.Load("Prefabs/ReportCard");
        GameObject card = Instantiate(cardPrefab, Vector3.zero, Quaternion.identity);
        // The card is attached to the first object tagged Canvas, keeping its local values, and
        // then moved to the screen centre.
        Transform body = GameObject.FindGameObjectsWithTag("Canvas")[0].transform;
        card.transform.SetParent(body, false);
        card.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, 0);

        ReportCard script = card.GetComponent<ReportCard>();
        script.UpdateCard(reports["player"], reports["base"]);
    }

    private void ShowEnd() {
        Handheld.Vibrate();
        AddLog("Showing end view");
        GameObject endCardPrefab = (GameObject) Resources.Load("Prefabs/EndCard");
        GameObject endCard = Instantiate(endCardPrefab, Vector3.zero, Quaternion.identity);
        Transform body = GameObject.FindGameObjectsWithTag("Canvas")[0].transform;
        endCard.transform.SetParent(body, false);
        endCard.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, 0);
    }

    /// <summary>
    /// Only the containers are hidden here. The inner action groups and exitModal keep their active
    /// state.
    /// </summary>
    private void ResetShow() {
        AddLog("Clearing views");
        idleContainer.SetActive(false);
        playerActionsContainer.SetActive(false);
        movesContainer.SetActive(false);
        deadContainer.SetActive(false);
        meetingContainer.SetActive(false);
        targetSelectorContainer.SetActive(false);
        queueContainer.SetActive(false);
    }
}
