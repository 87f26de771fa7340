/*
 * Text marker that applies base refreshes, then each frame turns toward the main camera.
 */
using UnityEngine;

public class MarkerTextBehavior : MarkerBehavior {
    private Camera mainCamera;

    private void Start() {
        this.type = MarkerEntity.MarkerType.TEXT;
        this.mainCamera = Camera.main;
    }

    protected override void Update() {
        base.Update();
        if (this.mainCamera == null) return;
        this.transform.LookAt(this.mainCamera.transform);
        // Flips the facing 180 degrees about Y, so forward points away from the camera.
        this.transform.localRotation *= Quaternion.Euler(0, 180, 0);
    }
}
