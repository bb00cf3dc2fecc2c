/*
 * Fills the match status panels from game.state on every frame. It shows the location, the day
 * count, the player's health, stamina and nutrition bars, and the base's energy, food, remedy and
 * generator bars. Base values are shown only while the player is idle; otherwise they read "-",
 * with full bars and faded alpha. A changed base value animates its bar from zero. Infection, the
 * condition icons and the phase picture follow the state. Name, job and their sprites reload only
 * when the player name or job changes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StatusPanelsController : GeneralController
{
    public GameObject infectedIcon;
    public GameObject genotypeBar;
    public GameObject hiddenIcon;
    public GameObject confusedIcon;
    public GameObject sickIcon;

    public Text username;
    public Text job;
    public Text genotype;
    public Text location;
    public Text dayCounter;
    public Text energyPerc;
    public Text foodPerc;
    public Text remedyPerc;
    public Text healthPerc;
    public Text staminaPerc;
    public Text nutritionPerc;

    public Image avatarCircle;
    public Image phasePicture;
    public Image jobPicture;

    public Image healthFill;
    public Image staminaFill;
    public Image nutritionFill;

    public Image energyIcon;
    public Image energyFill;
    public Image foodIcon;
    public Image foodFill;
    public Image remedyIcon;
    public Image remedyFill;
    public Image generatorFill;

    public Text[] fadableTexts;
    public Image[] fadableImages;

    private string phaseName;
    private string playerJob;
    private string playerName;
    /// <summary>
    /// Avatar tints for the normal and the infected player.
    /// </summary>
    private Color normalColor = new Color32(255, 255, 225, 255);
    private Color infectedColor = new Color32(255, 71, 71, 255);

    /// <summary>
    /// Divisors for the bar fills. Health 7 fills 0.7 of the bar, food 25 fills 0.5 and generator 4
    /// fills 0.4.
    /// </summary>
    private int totalPlayerPoints = 10;
    private int totalResourcePoints = 50;
    private int totalGeneratorPoints = 10;
    private int totalEnergyPoints = 50;

    private void Start() {
        UpdateRoleData();
    }

    private void UpdateRoleData() {
        JSONObject player = game.state["info"]["player"];
        string jobName = player["job"].str;
        // This local shadows the field until the assignment below.
        string playerName = player["name"].str;

        username.text = playerName;
        job.text = $"The {Utils.Sanitize(jobName)}";
        // Storing the phase here keeps SetPhaseStatus from reloading the same sprite.
        phaseName = game.state["phase"].str;
        
        this.playerName = playerName;
        playerJob = jobName;

        // Sprites are loaded from Resources by the raw job and phase names. A missing sprite
        // leaves the Image without one.
        jobPicture.sprite = Resources.Load<Sprite>($"Classes/{jobName}");
        phasePicture.sprite = Resources.Load<Sprite>($"Periods/{phaseName}");
    }

    private void Update()
    {
        JSONObject state = game.state;
        JSONObject baseStatus = state["info"]["resources"];
        JSONObject locationData = state["info"]["location"];
        JSONObject playerInfo = state["info"]["player"];
        JSONObject days = state["info"]["days"];
        
        string locationName = locationData["name"].str;
        string phaseName = state["phase"].str;
        string playerState = playerInfo["state"].str;
        string currentPlayerName = playerInfo["name"].str;
        string currentPlayerJob = playerInfo["job"].str;

        float energy = baseStatus["energy"].n;
        float food = baseStatus["food"].n;
        float remedy = baseStatus["remedy"].n;
        float generator = baseStatus["generator"].n;

        float health = playerInfo["resources"]["health"].n;
        float stamina = playerInfo["resources"]["stamina"].n;
        float nutrition = playerInfo["resources"]["nutrition"].n;

        // The player counts as infected when a genotype field exists and is not JSON null.
        bool isInfected = playerInfo.HasField("genotype") && !playerInfo["genotype"].IsNull;

        location.text = Utils.Sanitize(locationName);
        dayCounter.text = days.n.ToString();

        FillPlayerStatus(health, stamina, nutrition);
        FillBaseStatus(playerState, energy, food, remedy, generator);
        SetInfectedStatus(isInfected, playerInfo);
        SetPhaseStatus(phaseName);
        SetConditionsStatus(playerInfo);

        // Null fields force a first load. After that, only a change of name or job reloads the
        // role data.
        if (playerName == null || playerJob == null || playerJob != currentPlayerJob || playerName != currentPlayerName) {
            UpdateRoleData();
        }
    }

    private void FillPlayerStatus(float health, float stamina, float nutrition) {
        healthPerc.text = health.ToString();
        staminaPerc.text = stamina.ToString();
        nutritionPerc.text = nutrition.ToString();

        healthFill.fillAmount = health / totalPlayerPoints;
        staminaFill.fillAmount = stamina / totalPlayerPoints;
        nutritionFill.fillAmount = nutrition / totalPlayerPoints;
    }

    /// <summary>
    /// The float values are widened to double here. That is why they are cast back when the fills
    /// are computed.
    /// </summary>
    private void FillBaseStatus(string playerState, double energy, double food, double remedy, double generator) {
        bool isVisible;

        if (playerState != STATES.IDLE) {
            energyPerc.text = "-";
            foodPerc.text = "-";
            remedyPerc.text = "-";

            // Writing 1 here also stops any fill animation still running, because its check sees a
            // value it did not write.
            energyFill.fillAmount = 1f;
            foodFill.fillAmount = 1f;
            remedyFill.fillAmount = 1f;
            generatorFill.fillAmount = 1f;
            isVisible = false;
        }
        else {
            // The change check compares the displayed text. After a non-idle spell the texts read
            // "-", so returning to idle animates all the bars again. The generator bar restarts
            // only when energy changes.
            if (energyPerc.text != energy.ToString()) {
                energyPerc.text = energy.ToString();
                // Energy 30 fills 30/50 = 0.6, and generator 5 fills 5/10 = 0.5.
                float percToFill = (float) energy / totalEnergyPoints;
                float generatorToFill = (float) generator / totalGeneratorPoints;
                StartCoroutine(AnimateFill(energyFill, percToFill));
                StartCoroutine(AnimateFill(generatorFill, generatorToFill));
            }

            if (foodPerc.text != food.ToString()) {
                foodPerc.text = food.ToString();
                float percToFill = (float) food / totalResourcePoints;
                StartCoroutine(AnimateFill(foodFill, percToFill));
            }

            if (remedyPerc.text != remedy.ToString()) {
                remedyPerc.text = remedy.ToString();
                float percToFill = (float) remedy / totalResourcePoints;
                StartCoroutine(AnimateFill(remedyFill, percToFill));
            }

            isVisible = true;
        }

        SetBaseStatusVisibility(isVisible);
    }

    /// <summary>
    /// Raises the fill from 0 in steps of 0.02, one step per wait of at least 0.01 seconds. The
    /// last value written is the last step not above total, so a target of 0.6 takes about thirty
    /// steps.
    /// </summary>
    private IEnumerator AnimateFill(Image fillImage, float total) {
        float currentFill = 0;

        while (currentFill <= total) {
            fillImage.fillAmount = currentFill;
            yield return new WaitForSeconds(0.01f);
            // A newer fill of the same bar has written since; that one goes on alone.
            if (fillImage.fillAmount != currentFill) {
                yield break;
            }
            currentFill += 0.02f;
        }
    }

    private void SetPhaseStatus(string phaseName) {
        // The sprite is reloaded only when the phase differs from the one last seen.
        if (this.phaseName != phaseName) {
            AddLog($"Updating phase to {phaseName}");
            this.phaseName = phaseName;
            phasePicture.sprite = Resources.Load<Sprite>($"Periods/{this.phaseName}");
        }
    }

    /// <summary>
    /// The icons follow the player's confused, hidden and sick flags.
    /// </summary>
    private void SetConditionsStatus(JSONObject player) {
        if (player["conditions"]["confused"].b) {
            confusedIcon.SetActive(true);
        }
        else {
            confusedIcon.SetActive(false);
        }

        if (player["conditions"]["hidden"].b) {
            hiddenIcon.SetActive(true);
        }
        else {
            hiddenIcon.SetActive(false);
        }

        if (player["conditions"]["sick"].b) {
            sickIcon.SetActive(true);
        }
        else {
            sickIcon.SetActive(false);
        }
    }

    private void SetInfectedStatus(bool isInfected, JSONObject player) {
        if (isInfected) {
            avatarCircle.color = infectedColor;
            infectedIcon.SetActive(true);
            genotypeBar.SetActive(true);

            // The genotype text is set only when infected. Otherwise the whole bar is hidden.
            genotype.text = Utils.Sanitize(player["genotype"].str);
        }
        else {
            avatarCircle.color = normalColor;
            infectedIcon.SetActive(false);
            genotypeBar.SetActive(false);
        }
    }

    /// <summary>
    /// Alpha is applied to every configured fadable Image and Text, leaving their RGB unchanged.
    /// </summary>
    private void SetBaseStatusVisibility(bool statusVisibility) {
        float alpha = ENV.FULL_ALPHA;

        if (!statusVisibility) {
            alpha = ENV.DISABLED_ALPHA;
        }

        foreach (Image image in fadableImages) {
            Color color = image.color;
            color.a = alpha;
            image.color = color;
        }

        foreach (Text text in fadableTexts) {
            Color color = text.color;
            color.a = alpha;
            text.color = color;
        }
    }
}
