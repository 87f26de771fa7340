/*
 * Finds the saved quality level name in QualitySettings.names, uses its index as the slider value,
 * applies that level at start and shows the level name as text.
 */
using UnityEngine;

public class QualitySliderUI : ValueSliderUI
{
    public void Start()
    {
        for (int i = 0; i < QualitySettings.names.Length; i++)
        {
            if (QualitySettings.names[i] == App.Settings.quality)
            {
                previousValue = i;
                break;
            }
        }

        SetState(previousValue);
        QualitySettings.SetQualityLevel((int)previousValue);
    }

    public void OnChange()
    {
        value.text = QualitySettings.names[(int)slider.value];
    }

    public void SetState(float state)
    {
        slider.value = state;
        value.text = QualitySettings.names[(int)state];
    }
}
