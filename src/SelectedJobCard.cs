/*
 * Shows a job's name capitalized (for example, "FARMER" becomes "Farmer"), its count, and an icon
 * loaded from Classes/ using the unformatted name, with null treated as empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectedJobCard : MonoBehaviour
{
    public Text nameText;
    public Text countText;
    public Image icon;

    public void UpdateCard(string name, int count)
    {
        if (string.IsNullOrEmpty(name))
        {
            name = string.Empty;
        }
        nameText.text = name.Length > 0 ? char.ToUpper(name[0]) + name.Substring(1).ToLower() : name;
        countText.text = count.ToString();
        icon.sprite = Resources.Load<Sprite>("Classes/" + name);
    }
}
