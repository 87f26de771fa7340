/*
 * Once the app is ready, looks up the robot by key, shows its name, type and configuration, and
 * creates one SensorPanel child for each direct sensor of that robot. While the panel is open it
 * is hidden when the cursor locks, and its height follows the screen height. Toggling keeps it
 * exclusive with the settings and renderer panels.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RobotsPanelUI : MonoBehaviour
{
    public GameObject robotsPanel;
    public GameObject settingsPanel;
    public GameObject rendererPanel;
    public RectTransform rectTransform;

    public string key;
    public Text robotName;
    public Text robotType;
    public Text robotConfiguration;

    private RobotAbs robot;

    private int previousScreenHeight;

    private bool initialized;

    private void Setup()
    {
        robot = App.Settings.map._robots.Get(key);

        // Without a robot, initialized stays false, so Update retries the lookup every frame.
        if (robot == null)
        {
            return;
        }

        robotName.text = key;
        robotType.text = robot.RobotType();
        robotConfiguration.text = robot.RobotConfiguration();

        var sensorPanel = Resources.Load("UI/SensorPanel", typeof(GameObject));
        foreach (var sensor in App.Settings.map._sensors.Keys)
        {
            // Only direct children match: with key "arm", "arm/cam" splits into 2 parts against 1
            // and is taken, while "arm/cam/left" gives 3 parts and is skipped.
            if (sensor.StartsWith(key + "/") && sensor.Trim('/').Split('/').Length == key.Trim('/').Split('/').Length + 1)
            {
                var panel = Instantiate(sensorPanel, transform) as GameObject;
                panel.GetComponent<SensorPanelUI>().key = sensor;
            }
        }

        previousScreenHeight = Screen.height;
        initialized = true;
    }

    public void TogglePanel()
    {
        if (robotsPanel.activeSelf)
        {
            robotsPanel.SetActive(false);
            return;
        }

        if (settingsPanel.activeSelf)
        {
            settingsPanel.SetActive(false);
        }
        else if (rendererPanel.activeSelf)
        {
            rendererPanel.SetActive(false);
        }

        robotsPanel.SetActive(true);
    }

    void Update()
    {
        if (App.status == App.AppStatus.READY && !initialized)
        {
            Setup();
        }

        if (robotsPanel != null && robotsPanel.activeSelf)
        {
            if (Cursor.lockState == CursorLockMode.Locked)
            {
                robotsPanel.SetActive(false);

                return;
            }

            if (Screen.height != previousScreenHeight)
            {
                // Height tracks the screen height minus 47 pixels, and the width is kept.
                rectTransform.sizeDelta = new Vector2(
                    rectTransform.sizeDelta.x,
                    Screen.height - 47);
                previousScreenHeight = Screen.height;
            }
        }
    }
}
