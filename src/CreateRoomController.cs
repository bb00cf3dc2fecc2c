/*
 * Builds the create-room screen and submits it. Start clones the job and genotype template cards
 * once per ENV entry into their lists, destroys the templates and shows the jobs tab. CreateRoom
 * expands each card's count into repeated names and validates the totals. It then either shows the
 * error as a toast or shows a loading alert and sends both lists through game.CreateRoom.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CreateRoomController: GeneralController {

  public GameObject jobCard, jobsList, jobsTab;
  public GameObject genotypeCard, genotypesList, genotypesTab;
  public Button createButton;

  public void Start()
  {
    CreateAvailableJobCards();
    CreateAvailableGenotypesCards();
    ToggleTab(true);
  }

  public void ToggleTab(bool isJobTab)
  {
    if(isJobTab)
    {
      genotypesTab.SetActive(false);
      jobsTab.SetActive(true);
    }
    else
    {
      genotypesTab.SetActive(true);
      jobsTab.SetActive(false);
    }
  }

  public void CreateRoom()
  {
    List<String> selectedJobs = GetSelectedItems(jobsList);
    List<String> selectedGenotypes = GetSelectedItems(genotypesList);
    string itemsRequirementsError = CheckItemsRequirements(selectedJobs,selectedGenotypes);

    if(itemsRequirementsError != null)
    {
      AlertsService.CreateToast(itemsRequirementsError);
      return;
    }

    AlertsService.CreateLoading("Creating room");
    game.CreateRoom(selectedJobs.ToArray(),selectedGenotypes.ToArray());
  }

  /// <summary>
  /// Every child must carry an AvailableJobCard, genotype cards included; a count of 2 adds the
  /// name twice, so cook×2 and medic×1 give cook, cook, medic.
  /// </summary>
  public List<String> GetSelectedItems(GameObject list)
  {
    List<String> selectedItems = new List<string>();

    for (int i = 0; i < list.transform.childCount; i++)
    {
      AvailableJobCard job = list.transform.GetChild(i).transform.GetComponent<AvailableJobCard>();
      int quantity = job.GetCount();

      if(quantity > 0)
      {
        for (int j = 0; j < quantity; j++)
        {
          selectedItems.Add(job.GetName());
        }
      }
    }
    return selectedItems;
  }

  /// <summary>
  /// Returns an error message, or null when valid. Genotypes may number from 1 to jobs minus one: 4
  /// jobs allow 1–3, and 0 or 4 genotypes get the plural messages. With 2 jobs exactly 1 is allowed
  /// and the singular wording is used.
  /// </summary>
  string CheckItemsRequirements(List<String> selectedJobs, List<String> selectedGenotypes)
  {
    if (selectedJobs.Count < 2)
    {
      return "Select at least 2 jobs";
    }

    int maxPlayers = selectedJobs.Count - 1;

    if (selectedGenotypes.Count < 1 )
    {

      if (maxPlayers == 1)
      {
        return "You must select 1 genotype";
      }

      return string.Format("Select between 1 and {0} genotypes", maxPlayers);

    }

    if (selectedGenotypes.Count > maxPlayers)
    {

      if (maxPlayers == 1)
      {
        return "You must select just 1 genotype";
      }

      return string.Format("You must select between 1 and {0} genotypes", maxPlayers);
    }

    return null;

  }

  private void CreateAvailableJobCards()
  {
    Vector3 currentPosition = jobCard.transform.position;
    foreach (string jobItem in ENV.JOBS)
    {
      GameObject newCard = Instantiate(jobCard, currentPosition, Quaternion.identity);
      // With false, the clone keeps its local transform values rather than its world position
      // under the new parent.
      newCard.transform.SetParent(jobsList.transform, false);
      AvailableJobCard UICard = newCard.GetComponent<AvailableJobCard>();
      UICard.UpdateCard(jobItem);

    }
    // Only the clones remain afterwards, so these builders can run just once per screen.
    Destroy(jobCard);
  }

  private void CreateAvailableGenotypesCards()
  {
    Vector3 currentPosition = genotypeCard.transform.position;
    foreach (string genotypeItem in ENV.GENOTYPES){
      GameObject newCard = Instantiate(genotypeCard, currentPosition, Quaternion.identity);
      newCard.transform.SetParent(genotypesList.transform, false);
      AvailableJobCard UICard = newCard.GetComponent<AvailableJobCard>();
      UICard.UpdateCard(genotypeItem);

    }
    Destroy(genotypeCard);
  }

}
