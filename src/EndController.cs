/*
 * Fills the end-of-match screen from state winDetails, which HandleState stores when an end-phase
 * state arrives. It shows the winner icon and label, the day count, the resource gauges and one
 * card per player. Start also deletes the room id and date that HandleJoinRoom saved.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndController: GeneralController {

  public Image winnerIcon;
  public Image energyFill,foodFill,remedyFill,generatorFill;
  public Text energyText, foodText, remedyText;
  public Text winnerText, daysText;
  public GameObject playersList, playerCard;

  private JSONObject details;
  /// <summary>
  /// These are gauge denominators: fill is quantity over total, so food 25 gives 0.5 and generator
  /// 4 gives 0.4. The float quantity keeps the division fractional.
  /// </summary>
  private int totalResourcePoints = 50;
  private int totalGeneratorPoints = 10;
  private int totalEnergyPoints = 50;

  public void Start()
  {
    details = game.state["winDetails"];

    ShowMatchDetails();
    ShowResourcesDetails();
    ShowPlayerCards();

    PlayerPrefs.DeleteKey("parasite-room-id");
    PlayerPrefs.DeleteKey("parasite-room-date");
  }

  private void ShowMatchDetails()
  {
    string winnerSide = details["winner"].str;
    string describedWinner;

    // Any side other than survivors is labeled parasite, while the icon path uses the raw side
    // name.
    if(winnerSide == "survivors")
    {
      describedWinner = "mankind";
    }
    else
    {
      describedWinner = "parasite";
    }
    
    winnerIcon.sprite = Resources.Load <Sprite> ("Ends/icon_end_" + winnerSide);
    // Sanitize capitalizes the label, so the text reads The Mankind or The Parasite.
    winnerText.text = "The " + Utils.Sanitize(describedWinner);
    daysText.text = details["days"].n.ToString();
  }

  private void ShowResourcesDetails()
  {
    float energyQuantity =  details["resources"]["energy"].n;
    float foodQuantity = details["resources"]["food"].n;
    float remedyQuantity = details["resources"]["remedy"].n;
    float generatorQuantity = details["resources"]["generator"].n;

    energyFill.fillAmount = energyQuantity / totalEnergyPoints;

    generatorFill.fillAmount = generatorQuantity / totalGeneratorPoints;

    foodFill.fillAmount = foodQuantity / totalResourcePoints;

    remedyFill.fillAmount = remedyQuantity / totalResourcePoints;

    // The generator shows only its gauge, with no number.
    energyText.text = details["resources"]["energy"].n.ToString();
    foodText.text = details["resources"]["food"].n.ToString();
    remedyText.text = details["resources"]["remedy"].n.ToString();
  }

  private void ShowPlayerCards()
  {
    // The template is shown while it is cloned so the copies start active, then it is hidden
    // again.
    playerCard.SetActive(true);
    Vector3 currentPosition = playerCard.transform.position;
    foreach (JSONObject player in details["players"].list)
    {
      GameObject newCard = Instantiate(playerCard, currentPosition, Quaternion.identity);
      newCard.transform.SetParent(playersList.transform, false);
      EndPlayerCard UICard = newCard.GetComponent<EndPlayerCard>();
      UICard.UpdateCard(player);

    }
    playerCard.SetActive(false);
  }

}
