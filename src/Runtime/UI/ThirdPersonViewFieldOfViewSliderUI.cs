/*
 * Loads the saved third person field of view into the slider at start and mirrors the slider value
 * as its text label.
 */
using UnityEngine;

public class ThirdPersonViewFieldOfViewSliderUI : ValueSliderUI
{
    public GameObject mayor;

    public void Start()
    {
        previousValue = App.Settings.thirdPersonViewFieldOfView;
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
