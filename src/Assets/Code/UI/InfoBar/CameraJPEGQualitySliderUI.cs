/// <summary>
/// A slider for the camera JPEG quality setting. It is initialized from App.Settings and echoes the
/// slider value in its label.
/// </summary>
public class CameraJPEGQualitySliderUI :  ValueSliderUI {
    public void Start() {
        this.previousValue = App.Settings.cameraJPEGQuality;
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
