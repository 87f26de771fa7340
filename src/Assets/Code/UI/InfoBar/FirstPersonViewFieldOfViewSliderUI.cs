/*
 * A field-of-view slider for the first-person view. It starts from the stored setting and mirrors
 * the slider value into its text label.
 */
using UnityEngine;

public class FirstPersonViewFieldOfViewSliderUI :  ValueSliderUI {
    public GameObject mayor;

    public void Start() {
        this.previousValue = App.Settings.firstPersonViewFieldOfView;
	    this.SetState(this.previousValue);
    }

	public void OnChange() {
		value.text = slider.value.ToString();
	}

    public void SetState(float state) {
        slider.value = state;
        value.text = state.ToString();
    }
}
