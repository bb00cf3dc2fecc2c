using UnityEngine;

public class RotateGear: MonoBehaviour {

  public bool inverseRotation = false;

  private float rotationsPerMinute = 10f;

  void Update()
  {
      float s = 1;

      if( inverseRotation )
          s = -1;

      gameObject.transform.Rotate(0,0,s*6*rotationsPerMinute*Time.deltaTime);
      
  }

}
