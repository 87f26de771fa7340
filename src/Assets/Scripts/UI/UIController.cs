/*
 * Handles keyboard input each frame once the app reports ready: it toggles cursor lock, closes
 * open panels on Escape, and drives the player's speed, camera and vehicle actions through
 * PlayerMovement. Cursor lock state works as a mode switch: unlocked means panels get input,
 * locked means player controls are live. Enter locks the cursor, and only the first time it also
 * starts the move to the mayor's point of view.
 */
using UnityEngine;

public class UIController : MonoBehaviour
{
    public PlayerMovement playerMovement;
    public GameObject settingsButton;
    public GameObject settingsPanel;
    public GameObject robotsPanel;
    public GameObject rendererPanel;

    public bool entered;
    private readonly bool initialized;

    private void Setup() 
    {
        
    }

    private void Update() 
    {
        // No key is handled until App.status is READY, so input during startup is ignored.
        if (App.status != App.AppStatus.READY)
            return;

        if (!initialized) 
            Setup();

        if (Cursor.lockState == CursorLockMode.None && Input.GetKeyUp(KeyCode.Return)) 
        {
            Cursor.lockState = CursorLockMode.Locked;

            if (!entered) 
            {
                this.StartCoroutine(playerMovement.ToMayorView(App.Mayor.pointOfView));
                entered = true;
            }
        }

        // Each Escape press undoes one layer, in this order: cursor lock first, then the settings
        // panel, then the robots panel, then the renderer panel.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (Cursor.lockState == CursorLockMode.Locked)
                Cursor.lockState = CursorLockMode.None;
            else if (settingsPanel.activeSelf) 
            {
                settingsPanel.SetActive(false);
                settingsButton.GetComponent<SettingsPanelUI>().Reset();
            }
            else if (robotsPanel.activeSelf)
                robotsPanel.SetActive(false);
            else if (rendererPanel.activeSelf)
                rendererPanel.SetActive(false);
        }

        // While the cursor is unlocked, the speed, view and vehicle keys below are skipped.
        if (Cursor.lockState == CursorLockMode.None)
            return;

        // Recomputed every frame: 0.5 while Left Shift is held, otherwise 0.3.
        App.Mayor.walkingSpeed = Input.GetKey(KeyCode.LeftShift) ? 0.5f : 0.3f;

        if (Input.GetKeyUp(App.Settings.Keys.changePointOfView)) 
        {
            if (App.Settings.currentView == App.View.MAYOR || App.Settings.currentView == App.View.DRIVER)
                playerMovement.ChangePointOfView();
        }
        
        if (Input.GetKeyUp(App.Settings.Keys.changeCameraView)) 
        {
            // Toggles the camera: from mayor or driver view it goes to bird view, and from any
            // other view it returns to the mayor view.
            if (App.Settings.currentView == App.View.MAYOR || App.Settings.currentView == App.View.DRIVER)
                this.StartCoroutine(playerMovement.ToBirdView());
            else
                this.StartCoroutine(playerMovement.ToMayorView(App.Mayor.pointOfView));
        }

        if (Input.GetKeyUp(App.Settings.Keys.mountDismountVehicle)) 
        {
            if (App.Settings.currentView == App.View.MAYOR)
                playerMovement.MountClosestVehicle();
            else if (App.Settings.currentView == App.View.DRIVER)
                playerMovement.DismountVehicle();
        }
    }

    public static void Exit() 
    {
        App.Shutdown();
    }
}
