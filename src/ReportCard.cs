using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Daily report modal: one text per ENV.PLAYER_STATUS and per ENV.BASE_STATUS, in their order.
/// </summary>
public class ReportCard : MonoBehaviour
{
    public Text[] playerTexts;
    public Text[] baseTexts;

    public void UpdateCard(JSONObject player, JSONObject baseStatus)
    {
        for (int i = 0; i < ENV.PLAYER_STATUS.Length; i++)
        {
            playerTexts[i].text = player[ENV.PLAYER_STATUS[i]].n.ToString();
        }

        for (int i = 0; i < ENV.BASE_STATUS.Length; i++)
        {
            baseTexts[i].text = baseStatus[ENV.BASE_STATUS[i]].n.ToString();
        }
    }

    public void Close()
    {
        Destroy(this.gameObject);
    }
}
