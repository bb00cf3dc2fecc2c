/*
 * Sanitize needs a non-empty string; it swaps dashes for spaces and capitalizes only the first
 * letter, so big-MEAL becomes Big meal. Vibrate pulses ceil(time) times, 0.2 s apart.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class Utils {

  public static string Sanitize(string text){
    text = text.Replace('-',' ');
    text = char.ToUpper(text[0]) + text.Substring(1).ToLower();

    return text;
  }

  public static IEnumerator Vibrate(float time){
    float t = 0;

    for(t = 0; t < time; t++){
      Handheld.Vibrate();
      yield return new WaitForSeconds(0.2f);
    }
  }

}
