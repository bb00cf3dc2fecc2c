/*
 * Bobs the object vertically each physics step along a sine of real time while keeping x and z.
 * For example, an amplitude of 0.5 gives a y between 1001.85 and 1002.85.
 */
using UnityEngine;

public class ScrollHand : MonoBehaviour
{
    public float horizontalSpeed;
    public float verticalSpeed;
    public float finalPosition;
    public float amplitude;

    private Vector3 tempPosition;

    public void FixedUpdate()
    {
        tempPosition = this.transform.position;
        tempPosition.y = Mathf.Sin (Time.realtimeSinceStartup * verticalSpeed) * amplitude + 2.35f;
        tempPosition.y += 1000f;
        this.transform.position = tempPosition;
    }
}
