using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// One alert at a time under the object tagged Canvas; a new one replaces the last.
/// </summary>
public static class AlertsService
{
    private static GameObject alert;

    public static void CreateLoading(string message)
    {
        CreateAlert(message, null, "loading");
    }

    public static void Alert(string message)
    {
        CreateAlert(message, "OK", "alert");
    }

    public static void CreateToast(string message)
    {
        CreateAlert(message, null, "toast");
    }

    public static void AlertSuccess(string message)
    {
        CreateAlert(message, "OK", "success");
    }

    /// <summary>
    /// The server stopped answering; the button goes back to the connection scene.
    /// </summary>
    public static void AlertDisconnect()
    {
        Button button = CreateAlert("Disconnected from server", "Reconnect", "error");
        button.onClick.AddListener(() => SceneManager.LoadScene(ENV.SCENE_CONNECTION));
    }

    /// <summary>
    /// Shows the message with a button labelled <paramref name="button"/> that removes the alert, or
    /// none when it is null.
    /// </summary>
    public static Button CreateAlert(string message, string button, string type)
    {
        RemoveAlert();

        alert = new GameObject("Alert");
        alert.transform.SetParent(GameObject.FindGameObjectsWithTag("Canvas")[0].transform, false);

        Text text = alert.AddComponent<Text>();
        text.text = message;

        if (type == "error")
        {
            text.color = COLORS.RED;
        }
        else if (type == "success")
        {
            text.color = COLORS.GREEN;
        }

        if (button == null)
        {
            return null;
        }

        GameObject buttonObj = new GameObject(button);
        buttonObj.transform.SetParent(alert.transform, false);
        buttonObj.AddComponent<Text>().text = button;
        Button alertButton = buttonObj.AddComponent<Button>();
        alertButton.onClick.AddListener(RemoveAlert);

        return alertButton;
    }

    public static void RemoveAlert()
    {
        if (alert != null)
        {
            Object.Destroy(alert);
            alert = null;
        }
    }
}
