/*
 * Shows one job or genotype choice: its name with only the first letter capitalised, an icon
 * loaded from Classes/ under the unchanged name, and a count that Increase and Decrease step. Each
 * UpdateCard call resets the count to zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvailableJobCard : MonoBehaviour
{
    public Text nameText;
    public Text countText;
    public Image icon;

    private string jobName;
    private int count;

    public void UpdateCard(string name)
    {
        jobName = name;
        // "mINER" becomes "Miner", as on the selected cards.
        nameText.text = char.ToUpper(name[0]) + name.Substring(1).ToLower();
        icon.sprite = Resources.Load<Sprite>("Classes/" + name);
        SetCount(0);
    }

    public string GetName()
    {
        return jobName;
    }

    public int GetCount()
    {
        return count;
    }

    public void Increase()
    {
        SetCount(count + 1);
    }

    // Never goes below zero.
    public void Decrease()
    {
        if (count > 0)
        {
            SetCount(count - 1);
        }
    }

    private void SetCount(int newCount)
    {
        count = newCount;
        countText.text = count.ToString();
    }
}
