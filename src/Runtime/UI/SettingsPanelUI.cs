/*
 * Drives the settings panel, where each control has a companion component whose previousValue
 * holds the last committed value. Opening the panel commits the current control values. Closing it
 * without saving, or locking the cursor, restores the controls from those values. SaveState
 * commits, writes everything to PlayerPrefs and applies it at once to the frame rate, quality
 * level, camera JPEG quality, player mouse and field of view settings and the live camera. The
 * panel is exclusive with the robots and renderer panels.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanelUI : MonoBehaviour
{
    public GameObject settingsPanel;
    public GameObject robotsPanel;
    public GameObject rendererPanel;
    public GameObject mayor;
    public GameObject birdView;

    public TMP_InputField targetFrameRateInputField;
    public Slider qualitySlider;
    public Slider cameraJPEGQualitySlider;
    public Slider mouseSensitivitySlider;
    public Slider firstPersonViewFieldOfViewSlider;
    public Slider thirdPersonViewFieldOfViewSlider;
    public Slider birdViewFieldOfViewSlider;

    TargetFrameRateInputFieldUI targetFrameRateInputFieldUI;
    QualitySliderUI qualitySliderUI;
    CameraJPEGQualitySliderUI cameraJPEGQualitySliderUI;
    MouseSensitivitySliderUI mouseSensitivitySliderUI;
    FirstPersonViewFieldOfViewSliderUI firstPersonViewFieldOfViewSliderUI;
    ThirdPersonViewFieldOfViewSliderUI thirdPersonViewFieldOfViewSliderUI;
    BirdViewFieldOfViewSliderUI birdViewFieldOfViewSliderUI;

    public Text enterText;
    public Text escapeText;
    public Text walkText;
    public Text runText;
    public Text jumpText;
    public Text changePointOfViewText;
    public Text changeCameraViewText;
    public Text MountDismountText;
    public Text DriveText;
    public Text ResetVehiclePoseText;

    /// <summary>
    /// Only moves the controls to the defaults; nothing is committed, stored or applied until
    /// SaveState, and closing without saving reverts them.
    /// </summary>
    public void ResetToFactorySettings()
    {
        targetFrameRateInputFieldUI.SetState(App.Settings.DefaultTargetFrameRate);

        // Quality is stored by level name, so the default name is turned into a slider index; if
        // no name matches, the quality slider is left unchanged.
        for(int i = 0; i < QualitySettings.names.Length; i++)
        {
            if (QualitySettings.names[i] == App.Settings.DefaultQuality)
            {
                qualitySliderUI.SetState(i);
                break;
            }
        }
        cameraJPEGQualitySliderUI.SetState(App.Settings.DefaultCameraJPEGQuality);
        mouseSensitivitySliderUI.SetState(App.Settings.DefaultMouseSensitivity);
        firstPersonViewFieldOfViewSliderUI.SetState(App.Settings.DefaultFirstPersonViewFieldOfView);
        thirdPersonViewFieldOfViewSliderUI.SetState(App.Settings.DefaultThirdPersonViewFieldOfView);
        birdViewFieldOfViewSliderUI.SetState(App.Settings.DefaultBirdViewFieldOfView);
    }

    public void SaveState()
    {
        // Capture must run first because it rewrites the frame rate text into an integer of at
        // least 10, or into the last committed value, and the int.Parse calls below and in
        // SavePlayerPreferences rely on that.
        CaptureState();

        SavePlayerPreferences();


        // Apply settings right away
        Application.targetFrameRate = int.Parse(targetFrameRateInputField.text);
        QualitySettings.SetQualityLevel((int)qualitySlider.value);

        App.Settings.cameraJPEGQuality = (int)cameraJPEGQualitySlider.value;

        // Sensitivity and fields of view are written as whole numbers, truncating the slider
        // values.
        var mouseController = mayor.GetComponent<PlayerMovement>();
        mouseController.mouseSensitivity = (int)mouseSensitivitySlider.value;

        mouseController.firstPersonViewFieldOfView = (int)firstPersonViewFieldOfViewSlider.value;
        mouseController.thirdPersonViewFieldOfView = (int)thirdPersonViewFieldOfViewSlider.value;

        var bvc = birdView.GetComponent<BirdViewBehavior>();
        bvc.birdViewFieldOfView = (int)birdViewFieldOfViewSlider.value;

        // Only the live camera's field of view for the current view is updated: aviator view takes
        // the bird view value, first person takes the first person value, and third person applies
        // only while uic.entered is true. With view NONE the camera is left alone.
        if (App.Settings.currentView == App.View.AVIATOR)
        {
            Camera.main.fieldOfView = bvc.birdViewFieldOfView;
        }
        else if (App.Settings.currentView != App.View.NONE)
        {
            var uic = mayor.GetComponent<UIController>();

            if (App.Mayor.pointOfView == App.PointOfView.FIRST_PERSON)
            {
                Camera.main.fieldOfView = mouseController.firstPersonViewFieldOfView;
            }
            else
            {
                if (uic.entered)
                {
                    Camera.main.fieldOfView = mouseController.thirdPersonViewFieldOfView;
                }
            }
        }
    }

    /// <summary>
    /// Commits the control values as each companion's new previousValue, which Reset later restores
    /// from.
    /// </summary>
    void CaptureState()
    {
        if (int.TryParse(targetFrameRateInputField.text, out int newValue))
        {
            // Example: "5" becomes 10, while "abc" reverts to the previous value.
            if (newValue < 10)
            {
                newValue = 10;
            }

            targetFrameRateInputField.text = newValue.ToString();
            targetFrameRateInputFieldUI.previousValue = newValue;
        }
        else
        {
            targetFrameRateInputField.text = targetFrameRateInputFieldUI.previousValue.ToString();
        }

        qualitySliderUI.previousValue = qualitySlider.value;
        cameraJPEGQualitySliderUI.previousValue = cameraJPEGQualitySlider.value;
        mouseSensitivitySliderUI.previousValue = mouseSensitivitySlider.value;
        firstPersonViewFieldOfViewSliderUI.previousValue = firstPersonViewFieldOfViewSlider.value;
        thirdPersonViewFieldOfViewSliderUI.previousValue = thirdPersonViewFieldOfViewSlider.value;
        birdViewFieldOfViewSliderUI.previousValue = birdViewFieldOfViewSlider.value;
    }

    public void Reset()
    {
        // Reverts every control to its committed value, discarding unsaved edits.
        targetFrameRateInputField.text = targetFrameRateInputFieldUI.previousValue.ToString();
        qualitySlider.value = qualitySliderUI.previousValue;
        cameraJPEGQualitySlider.value = cameraJPEGQualitySliderUI.previousValue;
        mouseSensitivitySlider.value = mouseSensitivitySliderUI.previousValue;
        firstPersonViewFieldOfViewSlider.value = firstPersonViewFieldOfViewSliderUI.previousValue;
        thirdPersonViewFieldOfViewSlider.value = thirdPersonViewFieldOfViewSliderUI.previousValue;
        birdViewFieldOfViewSlider.value = birdViewFieldOfViewSliderUI.previousValue;
    }

    private void SavePlayerPreferences()
    {
        // Quality is saved as its level name and the others as integers; PlayerPrefs.Save then
        // persists them.
        PlayerPrefs.SetInt("targetFrameRate", int.Parse(targetFrameRateInputField.text));
       
        string qualityName = QualitySettings.names[(int)qualitySlider.value];
        PlayerPrefs.SetString("quality", qualityName);

        PlayerPrefs.SetInt("cameraJPEGQuality", (int)cameraJPEGQualitySlider.value);
        PlayerPrefs.SetInt("mouseSensitivity", (int)mouseSensitivitySlider.value);

        PlayerPrefs.SetInt("firstPersonViewFieldOfView", (int)firstPersonViewFieldOfViewSlider.value);
        PlayerPrefs.SetInt("thirdPersonViewFieldOfView", (int)thirdPersonViewFieldOfViewSlider.value);
        PlayerPrefs.SetInt("birdViewFieldOfView", (int)birdViewFieldOfViewSlider.value);

        PlayerPrefs.Save();
    }

    void Start()
    {
        // Caches the companion components that hold each control's committed value; the other
        // methods assume these exist.
        targetFrameRateInputFieldUI = targetFrameRateInputField.GetComponent<TargetFrameRateInputFieldUI>();
        qualitySliderUI = qualitySlider.GetComponent<QualitySliderUI>();
        cameraJPEGQualitySliderUI = cameraJPEGQualitySlider.GetComponent<CameraJPEGQualitySliderUI>();
        mouseSensitivitySliderUI = mouseSensitivitySlider.GetComponent<MouseSensitivitySliderUI>();
        firstPersonViewFieldOfViewSliderUI = firstPersonViewFieldOfViewSlider.GetComponent<FirstPersonViewFieldOfViewSliderUI>();
        thirdPersonViewFieldOfViewSliderUI = thirdPersonViewFieldOfViewSlider.GetComponent<ThirdPersonViewFieldOfViewSliderUI>();
        birdViewFieldOfViewSliderUI = birdViewFieldOfViewSlider.GetComponent<BirdViewFieldOfViewSliderUI>();

        // Writes the fixed key bindings into their labels.
        enterText.text = "Enter";
        escapeText.text = "Escape";
        walkText.text = "W, A, S, D";
        runText.text = "LeftShift";
        jumpText.text = "Space";
        changePointOfViewText.text = "C";
        changeCameraViewText.text = "V";
        MountDismountText.text = "E";
        DriveText.text = "W, A, S, D";
        ResetVehiclePoseText.text = "R";
    }

    public void TogglePanel()
    {
        // Closing by toggle discards unsaved edits through Reset.
        if (settingsPanel.activeSelf)
        {
            settingsPanel.SetActive(false);
            Reset();
            return;
        }

        // Opening hides whichever sibling panel is shown.
        if (robotsPanel.activeSelf)
        {
            robotsPanel.SetActive(false);
        } 
        else if (rendererPanel.activeSelf)
        {
            rendererPanel.SetActive(false);
        }

        // Opening commits the current values so later edits can be reverted.
        CaptureState();
        settingsPanel.SetActive(true);
    }

    void Update()
    {
        // A locked cursor closes the panel and discards unsaved edits, checked every frame.
        if (settingsPanel != null && settingsPanel.activeSelf && Cursor.lockState == CursorLockMode.Locked)
        {
            settingsPanel.SetActive(false);
            Reset();
        }
    }
}
