using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One player action. The public fields are its settings, as the requirements card reads them; empty
/// strings and zeros mean no requirement.
/// </summary>
public class ExecuteAction : GeneralController
{
    public string actionName = "";
    public string actionRealName = "";
    public string actionDescription = "";
    public bool hasTarget;
    public bool targetGlobal;
    public string requiredLocation = "";
    public string requiredJob = "";
    public int requiredHealth;
    public int requiredNutrition;
    public int requiredStamina;
    public int requiredEnergy;
    public int requiredFood;
    public int requiredMedicine;

    private bool tooltipOpen = false;

    /// <summary>
    /// Interactable only where the state meets every requirement; faded otherwise.
    /// </summary>
    public void ConfigureAction(JSONObject state)
    {
        JSONObject player = state["info"]["player"];
        JSONObject resources = player["resources"];
        JSONObject baseStatus = state["info"]["resources"];

        bool available =
            (requiredLocation.Length == 0 || requiredLocation == state["info"]["location"]["name"].str) &&
            (requiredJob.Length == 0 || requiredJob == player["job"].str) &&
            resources["health"].n >= requiredHealth &&
            resources["nutrition"].n >= requiredNutrition &&
            resources["stamina"].n >= requiredStamina &&
            baseStatus["energy"].n >= requiredEnergy &&
            baseStatus["food"].n >= requiredFood &&
            baseStatus["remedy"].n >= requiredMedicine;

        GetComponent<Button>().interactable = available;

        for (int i = 0; i < transform.childCount; i++)
        {
            Image image = transform.GetChild(i).GetComponent<Image>();
            Color color = image.color;

            color.a = available ? ENV.FULL_ALPHA : ENV.DISABLED_ALPHA;
            image.color = color;
        }
    }

    /// <summary>
    /// A targeted action opens the scene's target selector; any other is sent at once.
    /// </summary>
    public void Click()
    {
        if (hasTarget)
        {
            FindObjectOfType<SelectTarget>().ConfigureSelector(this, game.state);
        }
        else
        {
            DoAction(null);
        }
    }

    public void DoAction(string target)
    {
        game.Execute(actionName, target);
    }

    /// <summary>
    /// Opens the requirements card; when one is open, marks it closed, as RequirementsCard.Return
    /// destroys it.
    /// </summary>
    public void ToggleTooltip()
    {
        if (tooltipOpen)
        {
            tooltipOpen = false;
            return;
        }

        GameObject cardPrefab = (GameObject) Resources.Load("Prefabs/RequirementsCard");
        GameObject card = Instantiate(cardPrefab, Vector3.zero, Quaternion.identity);
        Transform body = GameObject.FindGameObjectsWithTag("Canvas")[0].transform;
        card.transform.SetParent(body, false);
        card.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, 0);

        card.GetComponent<RequirementsCard>().ConfigureRequirements(this);
        tooltipOpen = true;
    }
}
