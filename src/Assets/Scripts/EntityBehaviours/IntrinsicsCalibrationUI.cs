/*
 * Calibration tool whose five slider callbacks move and rotate the tool object relative to its
 * starting pose. The UI is shown on pick-up; on store it is hidden and every slider is re-applied
 * as zero, which restores originalPosition and originalOrientation. Each callback updates one
 * component of the stored position or orientation, then applies both to the tool's local
 * transform.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntrinsicsCalibrationUI : LaboratoryTool
{
    public GameObject ui;
    public GameObject tool;

    public Vector3 originalPosition = new Vector3(0.25f, 0.10f, 0.00f);
    public Vector3 originalOrientation = new Vector3(0, 90, 90);

    private Vector3 position;
    private Vector3 orientation;

    private readonly float scale = 100;
    private readonly float rangeX = 0.3f;
    private readonly float rangeY = 0.2f;
    private readonly float rangeZ = 0.5f;
    private readonly float rangePan = 65;
    private readonly float rangeTilt = 65;

    private void Start()
    {
        usageScale = 0.3f;
        position = originalPosition.Copy();
        orientation = originalOrientation.Copy();
    }

    protected override void OnToolPickUp()
    {
        ui.SetActive(true);
    }

    protected override void OnToolStore()
    {
        ui.SetActive(false);
        Reset();
    }

    private void Apply()
    {
        tool.transform.SetLocalPositionAndRotation(position, Quaternion.Euler(orientation));
    }

    private void Reset()
    {
        OnSliderX(0);
        OnSliderY(0);
        OnSliderZ(0);
        OnSliderPan(0);
        OnSliderTilt(0);
    }

    /// <summary>
    /// Maps a slider value to an offset around origin: value 50 with range 0.3 and origin 0.10
    /// gives 50/100*0.3+0.10 = 0.25.
    /// </summary>
    public float ComputeValue(float value, float origin, float range)
    {
        return ((value / scale) * range + origin);
    }

    public void OnSliderX(float value)
    {
        // Slider X drives the local y axis, with the value negated.
        position.y = ComputeValue(-value, originalPosition.y, rangeX);
        Apply();
    }

    public void OnSliderY(float value)
    {
        position.z = ComputeValue(-value, originalPosition.z, rangeY);
        Apply();
    }

    public void OnSliderZ(float value)
    {
        position.x = ComputeValue(value, originalPosition.x, rangeZ);
        Apply();
    }

    public void OnSliderPan(float value)
    {
        orientation.x = ComputeValue(-value, originalOrientation.x, rangePan);
        Apply();
    }

    public void OnSliderTilt(float value)
    {
        orientation.y = ComputeValue(value, originalOrientation.y, rangeTilt);
        Apply();
    }
}
