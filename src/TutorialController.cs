using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tutorial pages with one pagination dot each; past the last page the tutorial is marked as seen
/// for this Google name, as CheckTutorial reads it.
/// </summary>
public class TutorialController : GeneralController
{
    public GameObject[] pages;
    public Image[] dots;

    private int page = 0;

    public void Start()
    {
        ShowPage();
    }

    public void Next()
    {
        page++;

        if (page >= pages.Length)
        {
            string username = PlayerPrefs.GetString("parasite-google-name");
            PlayerPrefs.SetString($"tutorial-{username}", "viewed");
            LoadScene(ENV.SCENE_JOINROOM);
            return;
        }

        ShowPage();
    }

    private void ShowPage()
    {
        for (int i = 0; i < pages.Length; i++)
        {
            pages[i].SetActive(i == page);

            Color color = dots[i].color;
            color.a = i == page ? ENV.FULL_ALPHA : ENV.DISABLED_ALPHA;
            dots[i].color = color;
        }
    }
}
