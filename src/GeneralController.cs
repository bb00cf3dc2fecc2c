/*
 * Base behaviour for the scene controllers. On Awake it caches the GameController found under the
 * ENV.GAME_SYSTEM_OBJ name and subscribes to deep-link activations. A link's room id is saved
 * under the deep-link PlayerPrefs key, which LoaderController later reads and deletes. After one
 * second the handler loads the loader scene when the game is connected outside the connection and
 * login scenes, and the connection scene otherwise. Subclasses share helpers for logging, scene
 * changes and tutorial routing, and they set previousScene for BackScene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

using ImaginationOverflow.UniversalDeepLinking;

public class GeneralController : MonoBehaviour
{
    protected GameController game;
    protected string previousScene;

    public virtual void Awake()
    {
        // If no object has this name, game stays null.
        GameObject gameObj = GameObject.Find(ENV.GAME_SYSTEM_OBJ);

        if (gameObj != null)
        {
            game = gameObj.GetComponent<GameController>();
        }

        // Subscribed on every Awake and removed in OnDestroy, so only live controllers handle a link.
        DeepLinkManager.Instance.LinkActivated += DeepLinkHandler;
    }

    private void OnDestroy()
    {
        DeepLinkManager.Instance.LinkActivated -= DeepLinkHandler;
    }
    
    public void LoadScene(string scene)
    {
        SceneManager.LoadScene(scene);
    }

    private void DeepLinkHandler(LinkActivation activation)
    {
        AddLog("Handling deep link: " + activation.QueryString["id"]);
        string roomID = activation.QueryString["id"];

        // The stored key also marks a link as pending, so links are ignored until LoaderController
        // deletes it. StartCoroutine runs the coroutine body up to its first yield at once, so the
        // key is already set before the next subscribed controller's handler checks it.
        if (roomID != null && !PlayerPrefs.HasKey("parasite-deep-link"))
        {
            StartCoroutine(_DeepLinkHandler(roomID));
        }
    }

    private IEnumerator _DeepLinkHandler(string roomID)
    {
        PlayerPrefs.SetString("parasite-deep-link", roomID);

        yield return new WaitForSeconds(1);

        // The loader scene is chosen only when all three conditions hold. Otherwise the connection
        // scene is loaded, and the pending key stays for later.
        if (!IsScene(ENV.SCENE_CONNECTION) && !IsScene(ENV.SCENE_LOGIN) && game.IsConnected())
        {
            LoadScene(ENV.SCENE_LOADER);
        }
        else
        {
            LoadScene(ENV.SCENE_CONNECTION);
        }
    }

    protected void AddLog(string newLog) {
        AddDebug("Log: " + newLog, false);
    }

    protected void AddDebug(string newLog, bool isError) {
        if (isError)
        {
            Debug.LogError(newLog);
        }
        else
        {
            Debug.Log(newLog);
        }
    }

    /// <summary>
    /// Nothing happens when the subclass never set previousScene.
    /// </summary>
    protected void BackScene() {
        if (previousScene != null) {
            LoadScene(previousScene);
        }
    }

    protected bool IsScene(string scene)
    {
        return SceneManager.GetActiveScene().name == scene;
    }

    protected void ReloadScene() {
        LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// The tutorial flag is kept per stored Google name, for example "tutorial-Ann". If no name is
    /// stored, no scene is loaded.
    /// </summary>
    protected void CheckTutorial() {
        if (PlayerPrefs.HasKey("parasite-google-name")) {
            string username = PlayerPrefs.GetString("parasite-google-name");
            string tutorialViewed = $"tutorial-{username}";
            
            if (!PlayerPrefs.HasKey(tutorialViewed)) {
                LoadScene(ENV.SCENE_TUTORIAL);
            }
            else {
                LoadScene(ENV.SCENE_JOINROOM);
            }
        }
    }
}
