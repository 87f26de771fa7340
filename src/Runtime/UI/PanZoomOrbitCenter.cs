/*
 * Camera rig controller: holding the right mouse button orbits the rig, holding the middle button
 * pans it, and the scroll wheel zooms by changing the camera field of view. Pan and zoom both
 * anchor on GetPerspectivePos, the point where the mouse ray meets a plane through the world
 * origin facing the rig, so the point under the cursor stays put.
 */
using UnityEngine;

public class PanZoomOrbitCenter : MonoBehaviour {

    private readonly float rotationSpeed = 500;
    private readonly float zoomScale = 10.0f;
    private readonly float panScale = 1.0f;
    private readonly float zoomMin = 0.5f;
    private readonly float zoomMax = 100.0f;

    private Vector3 mouseWorldPosStart;

    public Camera mainCamera;

    private void Update()
    {
        if(Input.GetKey(KeyCode.Mouse1))
        {
            CamOrbit();
        }

        if (Input.GetMouseButtonDown(2))
        {
            mouseWorldPosStart = GetPerspectivePos();
        }
        
        if (Input.GetMouseButton(2))
        {
            Pan();
        }

        Zoom(Input.GetAxis("Mouse ScrollWheel"));
    }

    private void CamOrbit()
    {
        float deltaTime = Time.smoothDeltaTime;

        if ((Input.GetAxis("Mouse Y") != 0) || (Input.GetAxis("Mouse X") != 0)) // mouse moved
        { 
            // Example: a Mouse X of 0.1 at 0.02 s frame time gives 0.1 * 500 * 0.02 = 1 degree of
            // yaw.
            float mouseDY = Input.GetAxis("Mouse Y") * rotationSpeed * deltaTime;
            float mouseDX = Input.GetAxis("Mouse X") * rotationSpeed * deltaTime;

            // Pitch turns about the rig's local right axis and yaw about world up.
            transform.Rotate(Vector3.right, - mouseDY);
            transform.Rotate(Vector3.up, mouseDX, Space.World);
        }
    }

    private void Pan()
    {
        if ((Input.GetAxis("Mouse Y") != 0) || (Input.GetAxis("Mouse X") != 0)) // mouse moved
        { 
            Vector3 offset = mouseWorldPosStart - GetPerspectivePos();
            transform.position += offset * panScale;
        }
    }

    private void Zoom(float zoomDiff) {
        if(zoomDiff != 0)
        {
            mouseWorldPosStart = GetPerspectivePos();

            // Scrolling up narrows the view: 60 with a wheel delta of 0.1 becomes 59, and the
            // result is clamped to the range 0.5 to 100.
            mainCamera.fieldOfView = Mathf.Clamp (mainCamera.fieldOfView-zoomDiff*zoomScale, zoomMin, zoomMax);

            Vector3 offset = mouseWorldPosStart - GetPerspectivePos();
            transform.position += offset;
        }
    }

    public Vector3 GetPerspectivePos()
    {
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        Plane xy = new Plane(transform.forward, 0);
        float distance;
        xy.Raycast(ray, out distance);
        return ray.GetPoint(distance);
    }
}
