/*
 * Shows a smoothed frame rate. Frames and elapsed time accumulate until the interval passes; then
 * the rounded-up rate is blended 30% new with 70% previous.
 */
using UnityEngine;
using UnityEngine.UI;

public class FrameRatePanelUI : MonoBehaviour {
    public Text fpsText;

    float deltaT;
    float counter;
    readonly float updateEverySec;
    const float alpha = 0.7f;
    float lastFrameRate;

    private void Update() {
        deltaT += Time.deltaTime;
        counter++;

        if (deltaT > updateEverySec) {
            float rate = Mathf.Ceil(counter / deltaT);
            // For example, a previous value of 60 and a measured 50 give 0.7*60 + 0.3*50 = 57.
            rate = (lastFrameRate * alpha) + (rate * (1.0f - alpha));

            fpsText.text = "Frame Rate: " + $"{(int) rate}".PadLeft(2, '0') + " Hz";
            lastFrameRate = rate;

            counter = 0.0f;
            deltaT = 0.0f;
        }
    }
}
