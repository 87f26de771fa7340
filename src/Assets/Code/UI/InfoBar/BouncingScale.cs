/*
 * Pulses the object's scale uniformly between 0.9 and 1.1 over time. When bounce is false the sine
 * argument is zero, so the scale stays at 1.
 */
using UnityEngine;

public class BouncingScale : MonoBehaviour {
    public bool bounce = true;
    public float speed = 1f;
    private void Update() {
        transform.localScale = new Vector3(
            1f + 0.1f * Mathf.Sin((bounce ? speed : 0f) * Time.time), 
            1f + 0.1f * Mathf.Sin((bounce ? speed : 0f) * Time.time), 
            1f + 0.1f * Mathf.Sin((bounce ? speed : 0f) * Time.time)
        );
    }
}
