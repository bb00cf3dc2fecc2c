/*
 * Fills a tooltip card that describes an action and the requirements it needs before it can run.
 * ConfigureRequirements must be called first. It stores the ExecuteAction, sets the icon, title
 * and description, then writes each requirement row's value text and hides rows that do not apply.
 * Return later hands control back to that same action and destroys the card.
 */
using UnityEngine;
using UnityEngine.UI;

public class RequirementsCard : MonoBehaviour
{
    public Image actionIcon;
    public Text actionName;
    public Text actionDescription;
    public GameObject targetReq;
    public GameObject globalReq;
    public GameObject locationReq;
    public GameObject jobReq;
    public GameObject healthReq;
    public GameObject nutritionReq;
    public GameObject staminaReq;
    public GameObject energyReq;
    public GameObject foodReq;
    public GameObject medicineReq;
    /// <summary>
    /// Set only by ConfigureRequirements and null until then, which turns Return into a no-op.
    /// </summary>
    ExecuteAction action;
    
    public void Return()
    {
        if (action == null)
        {
            return;
        }
        // The stored action's ToggleTooltip is called before this card's GameObject is destroyed,
        // so one configured card serves a single return.
        action.ToggleTooltip();
        Destroy(this.gameObject);
    }

    public void ConfigureRequirements(ExecuteAction action)
    {
        this.action = action;
        // The sprite path uses the internal actionName, while the visible title uses
        // actionRealName. For example, an actionName of "cleanup" loads Actions/cleanup.
        actionIcon.sprite = Resources.Load<Sprite>("Actions/" + action.actionName);
        actionName.text = action.actionRealName;
        actionDescription.text = action.actionDescription;

        // Each requirement row must have at least two children, with its value Text at index 1, or
        // GetChild throws.
        Text target = targetReq.transform.GetChild(1).gameObject.GetComponent<Text>();
        Text global = globalReq.transform.GetChild(1).gameObject.GetComponent<Text>();
        Text location = locationReq.transform.GetChild(1).gameObject.GetComponent<Text>();
        Text job = jobReq.transform.GetChild(1).gameObject.GetComponent<Text>();
        Text health = healthReq.transform.GetChild(1).gameObject.GetComponent<Text>();
        Text stamina = staminaReq.transform.GetChild(1).gameObject.GetComponent<Text>();
        Text nutrition = nutritionReq.transform.GetChild(1).gameObject.GetComponent<Text>();
        Text energy = energyReq.transform.GetChild(1).gameObject.GetComponent<Text>();
        Text food = foodReq.transform.GetChild(1).gameObject.GetComponent<Text>();
        Text medicine = medicineReq.transform.GetChild(1).gameObject.GetComponent<Text>();

        // The target row is always left visible and shows Yes or No. The global row is shown only
        // for targeted actions and is hidden otherwise.
        if (action.hasTarget)
        {
            SetText (target, "Yes", COLORS.GREEN);

            globalReq.SetActive(true);
            if (action.targetGlobal)
            {
                SetText(global, "Yes", COLORS.GREEN);
            } else 
            {
                SetText(global, "No", COLORS.RED);
            }
        } else 
        {
            SetText (target, "No", COLORS.RED);
            globalReq.SetActive(false);
        }

        // A text requirement counts as present when it is non-empty and is displayed through
        // Utils.Sanitize. The numeric requirements below are shown only when greater than zero, so
        // 0 or a negative value hides the row.
        if (action.requiredLocation.Length > 0)
        {
            location.text = Utils.Sanitize(action.requiredLocation);
            locationReq.SetActive(true);
        } else 
        {
            locationReq.SetActive(false);
        }

        if (action.requiredJob.Length > 0)
        {
            job.text = Utils.Sanitize(action.requiredJob);
            jobReq.SetActive(true);
        } else 
        {
            jobReq.SetActive(false);
        }

        if (action.requiredHealth > 0)
        {
            health.text = action.requiredHealth.ToString();
            healthReq.SetActive(true);
        } else 
        {
            healthReq.SetActive(false);
        }

        if (action.requiredNutrition > 0)
        {
            nutrition.text = action.requiredNutrition.ToString();
            nutritionReq.SetActive(true);
        } else 
        {
            nutritionReq.SetActive(false);
        }

        if (action.requiredStamina > 0)
        {
            stamina.text = action.requiredStamina.ToString();
            staminaReq.SetActive(true);
        } else 
        {
            staminaReq.SetActive(false);
        }

        if (action.requiredEnergy > 0)
        {
            energy.text = action.requiredEnergy.ToString();
            energyReq.SetActive(true);
        } else 
        {
            energyReq.SetActive(false);
        }

        if (action.requiredFood > 0)
        {
            food.text = action.requiredFood.ToString();
            foodReq.SetActive(true);
        } else 
        {
            foodReq.SetActive(false);
        }

        if (action.requiredMedicine > 0)
        {
            medicine.text = action.requiredMedicine.ToString();
            medicineReq.SetActive(true);
        } else 
        {
            medicineReq.SetActive(false);
        }
    }

    /// <summary>
    /// Sets the text and its colour together, as the Yes/No rows use with the COLORS constants.
    /// </summary>
    void SetText(Text textObj, string text, Color color)
    {
        textObj.text = text;
        textObj.color = color;
    }

}
