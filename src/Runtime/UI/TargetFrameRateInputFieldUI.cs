/*
 * Loads the saved target frame rate into the input field at start and applies it to
 * Application.targetFrameRate.
 */
using UnityEngine;

public class TargetFrameRateInputFieldUI : ValueInputFieldUI
{
    public void Start()
    {
        previousValue = App.Settings.targetFrameRate;
        SetState(previousValue);
        Application.targetFrameRate = (int)previousValue;
    }

    public void SetState(float state)
    {
        inputField.text = state.ToString();
    }
}
