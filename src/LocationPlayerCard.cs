using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Card for one player: the name, and the job, genotype and state when the player JSON holds them.
/// </summary>
public class LocationPlayerCard : MonoBehaviour
{
    public Text nameText;
    public Text jobText;
    public Text genotypeText;
    public Text stateText;

    public void UpdateCard(JSONObject player)
    {
        nameText.text = player["name"].str;
        SetField(jobText, player, "job");
        SetField(genotypeText, player, "genotype");
        SetField(stateText, player, "state");
    }

    private void SetField(Text text, JSONObject player, string field)
    {
        bool shown = player.HasField(field) && !player[field].IsNull;

        text.gameObject.SetActive(shown);
        if (shown)
        {
            text.text = Utils.Sanitize(player[field].str);
        }
    }
}
