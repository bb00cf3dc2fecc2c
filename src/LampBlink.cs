/*
 * Toggles the assigned light on and off every 2 seconds, each coroutine starting the next with the
 * opposite state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LampBlink: MonoBehaviour {

  public Light light;

  void Start () {
    StartCoroutine(UpdateBlink(true));
  }

  IEnumerator UpdateBlink (bool state) {
    light.enabled = state;
    yield return new WaitForSeconds(2);
    StartCoroutine(UpdateBlink(!state));
  }

}
