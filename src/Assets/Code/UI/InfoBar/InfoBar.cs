/*
 * Fills the info bar once the app reports READY. It sets static labels for the host and map, a
 * robot count, and one robot panel per key in App.Settings.map._robots, with separators between
 * panels. After that it rewrites the elapsed time every frame. Any Text or content reference left
 * unassigned is skipped.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InfoBar : MonoBehaviour {
    public Text settingsText;
    public Text connectorText;
    public Text mapText;
    public Text timeText;
    public Text robotsPanelText;
    public GameObject robotsPanelContent;

    /// <summary>
    /// Set by Setup so the bar is built only once; it also gates the clock display.
    /// </summary>
    private bool initialized;

    private void Setup() {
        int robotCount = App.Settings.map._robots.Count;

        if (settingsText != null) {
            settingsText.text = "Settings";
        }

        if (connectorText != null) {
            connectorText.text = "Host: " + App.Settings.engineHostname;
        }

        if (mapText != null) {
            mapText.text = "Map: " + App.Settings.mapName;
        }

        if (robotsPanelText != null) {
            robotsPanelText.text = $"Robots: {robotCount}";
        }

        if (robotsPanelContent != null) {
            UnityEngine.Object robotPanelPrefab = Resources.Load("UI/RobotPanel", typeof(GameObject));
            UnityEngine.Object robotPanelSeparatorPrefab = Resources.Load("UI/RobotPanelSeparator", typeof(GameObject));

            int i = 0;
            foreach (var robot in App.Settings.map._robots.Keys) {
                var go = GameObject.Instantiate(robotPanelPrefab, robotsPanelContent.transform) as GameObject;
                var button = go.GetComponent<RobotsPanelUI>();
                button.key = robot;
                i++;

                // Separators go only between panels: with 3 robots, one follows the first and one
                // the second, but none follows the third.
                if (i < robotCount) {
                    GameObject.Instantiate(robotPanelSeparatorPrefab, robotsPanelContent.transform);
                }
            }
        }

        initialized = true;
    }

	private void Update() {
        /**
         * initialize robot panel
        */
        if (App.status == App.AppStatus.READY && !initialized) {
            Setup();
        }

        /**
         * update time
        */
        if (timeText != null && initialized) {
            // For example, 3725.5 seconds shows as 01:02:05.500. Past 23 hours the hours roll into
            // TimeSpan days, which are not shown.
            TimeSpan time = TimeSpan.FromSeconds(Time.timeSinceLevelLoad);
            timeText.text = "Time: " + 
                $"{time.Hours}".PadLeft(2, '0') + ":" + 
                $"{time.Minutes}".PadLeft(2, '0') + ":" + 
                $"{time.Seconds}".PadLeft(2, '0') + "." +
                $"{time.Milliseconds}".PadLeft(3, '0') + " h:m:s";
        }
    }
}
