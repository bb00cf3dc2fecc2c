/*
 * Opens an in-game debug console on the tenth Click only, loading the IngameDebugConsole prefab
 * from Resources and centering it on screen, unless a Debug-tagged object already exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class DEBUGGER : MonoBehaviour {

  private int clicks = 0;

  public void Click()
  {
    clicks++;

    if( clicks == 10 )
    {
        GameObject[] debuggerObjects = GameObject.FindGameObjectsWithTag("Debug");
        if(debuggerObjects.Length > 0) {
          return;
        }

        GameObject consoleFab = (GameObject)Resources.Load("Prefabs/IngameDebugConsole");
        GameObject console = Instantiate(consoleFab,Vector3.zero,Quaternion.identity);
        console.transform.position = new Vector3(Screen.width/2,Screen.height/2,0);
    }
  }

}
