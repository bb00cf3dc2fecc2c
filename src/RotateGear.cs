/*
 * Spins the object about Z at 10 RPM: 6 × 10 degrees per second, scaled by deltaTime;
 * inverseRotation reverses the direction.
 */
using UnityEngine;

public class RotateGear: MonoBehaviour {

  public bool inverseRotation = false;

  private float rotationsPerMinute = 10f;

  void Update()
  {
      float direction = 1;

      if( inverseRotation )
          direction = -1;

      gameObject.transform.Rotate(0,0,direction*6*rotationsPerMinute*Time.deltaTime);
      
  }

}
