/*
 * At start, fills a static info panel with the renderer ID, app version, graphics device, async
 * readback support, audio support and OS details. Toggling opens or closes that panel while
 * keeping it exclusive with the settings and robots panels.
 */
using UnityEngine;
using UnityEngine.UI;

public class RendererPanelUI : MonoBehaviour
{
    public GameObject rendererPanel;
    public GameObject settingsPanel;
    public GameObject robotsPanel;

    public Text rendererIDText;
    public Text rendererVersionText;
    public Text graphicsAPIText;
    public Text graphicsDeviceText;
    public Text graphicsDeviceVendorText;
    public Text graphicsSupportsAsyncText;
    public Text audioSupportText;
    public Text operatingSystemText;

    private void Start()
    {
        rendererIDText.text = App.Settings.rendererID;
        rendererVersionText.text = Application.version;
        graphicsAPIText.text = SystemInfo.graphicsDeviceVersion;
        graphicsDeviceText.text = SystemInfo.graphicsDeviceName;
        graphicsDeviceVendorText.text = SystemInfo.graphicsDeviceVendor;
        // Boolean capabilities are shown as Yes or No.
        graphicsSupportsAsyncText.text = SystemInfo.supportsAsyncGPUReadback ? "Yes" : "No";
        audioSupportText.text = SystemInfo.supportsAudio ? "Yes" : "No";
        operatingSystemText.text = SystemInfo.operatingSystem;
    }

    public void TogglePanel()
    {
        // A second toggle just closes the panel; opening it first hides whichever sibling panel is
        // shown.
        if (rendererPanel.activeSelf)
        {
            rendererPanel.SetActive(false);
            return;
        }

        if (settingsPanel.activeSelf)
        {
            settingsPanel.SetActive(false);
        }
        else if (robotsPanel.activeSelf)
        {
            robotsPanel.SetActive(false);
        }

        rendererPanel.SetActive(true);
    }

    void Update()
    {
        // Checked every frame: the panel is hidden whenever the cursor is locked.
        if (rendererPanel != null && rendererPanel.activeSelf && Cursor.lockState == CursorLockMode.Locked)
        {
            rendererPanel.SetActive(false);
        }
    }
}
