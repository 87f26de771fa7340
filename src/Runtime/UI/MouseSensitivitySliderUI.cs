/*
 * Loads the saved mouse sensitivity into the slider at start and mirrors the slider value as text,
 * with previousValue holding the committed value.
 */
using UnityEngine;

public class MouseSensitivitySliderUI : ValueSliderUI
{
    public GameObject mayor;

    public void Start()
    {
        previousValue = App.Settings.mouseSensitivity;
        SetState(previousValue);
    }

    public void OnChange()
    {
        value.text = slider.value.ToString();
    }

    public void SetState(float state)
    {
        slider.value = state;
        value.text = state.ToString();
    }
}
