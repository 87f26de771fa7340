/*
 * A field-of-view slider for the bird's-eye view. It starts from the stored setting and mirrors
 * the slider value into its text label.
 */
using UnityEngine;

public class BirdViewFieldOfViewSliderUI :  ValueSliderUI {
    public GameObject birdView;

    public void Start() {
        this.previousValue = App.Settings.birdViewFieldOfView;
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
