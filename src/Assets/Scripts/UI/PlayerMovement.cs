/*
 * Controls the player's avatar, held in App.Mayor: walking, jumping, mouse look in first or third
 * person, moving the main camera between bird view, the walking pose and a vehicle seat, and
 * sending keyboard drive commands to a mounted robot vehicle. Update waits for READY, runs Setup
 * once, then each frame settles grounding and gravity, reads mouse and keyboard only while the
 * cursor is locked, moves the CharacterController and drags the camera along in MAYOR view.
 * Trigger callbacks keep a set of nearby vehicles that MountClosestVehicle picks from, and
 * mounting or dismounting reparents both the avatar and the camera. The view-change methods set
 * currentView to PASSIVE and return an animation whose callback sets the target view.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    public GameObject firstPersonView;
    public GameObject thirdPersonView;
    public GameObject birdView;

    public CharacterController controller;
    /// <summary>
    /// Several probe points: the avatar counts as grounded if a sphere at any one of them touches
    /// layerMask.
    /// </summary>
    public Transform[] groundChecks;
    public float groundDistance;
    public LayerMask layerMask;
    public Vector3 input;
    public Vector3 velocity;

    private bool isGrounded;
    private bool initialized;
    /// <summary>
    /// These flags keep each set of tutorial hints to at most one showing per component lifetime.
    /// </summary>
    private bool mayorMessagesShown;
    private bool driverMessagesShown;

    public GameObject mayorHead;
    public GameObject mayorBody;

    /// <summary>
    /// Position at the end of the last Update; in MAYOR view the camera is shifted by the
    /// difference between this and the current position.
    /// </summary>
    private Vector3 previousPosition;
    /// <summary>
    /// The transform the camera is reparented to when ToMayorView animates back from bird view.
    /// </summary>
    private Transform previousCameraParent;

    private float verticalInput;
    private float horizontalInput;

    private Vector3 forward;
    private Vector3 right;

    // mouse control
    private float mouseX;
    private float mouseY;

    // vertical rotation angles
    private float rotationXMinimum;
    private float rotationXMaximum;
    private float rotationX;

    // horizontal rotation angles
    private float rotationY;
    /// <summary>
    /// Used as a per-second Slerp factor when turning toward the walking direction in third person.
    /// </summary>
    private readonly float rotationSpeed = 10.0f;

    // walking motion
    private int step;

    // jumping motion
    private bool squashed;
    /// <summary>
    /// squashed and stretched record which jump pose is showing, so CheckIfJumping can restore the
    /// normal pose afterwards.
    /// </summary>
    private bool stretched;

    // keyboard control
    private float timeSinceLastCommand;
    /// <summary>
    /// Latches a release of the reset key between sends, so a release in a frame without a send
    /// still reaches the next command.
    /// </summary>
    private bool resetReleased;
    /// <summary>
    /// The last drive message actually sent; it is compared with new messages so that repeated
    /// all-zero messages are not re-sent.
    /// </summary>
    private DriveKeyboardActionMessage lastDriveMessage = new DriveKeyboardActionMessage();

    // constants
    private static readonly float cameraViewChangeSpeed             = 5.0f;
    private static readonly float cameraViewChangeTolerance         = 0.01f;
    private readonly float        fieldOfViewChangeDuration         = 0.5f;
    /// <summary>
    /// Vehicles whose trigger the avatar is inside; a HashSet ignores a duplicate enter from the
    /// same vehicle.
    /// </summary>
    private HashSet<GameObject>   vehiclesWithinInteraction         = new HashSet<GameObject>();

    /// <summary>
    /// The view to return to from bird view: MAYOR, DRIVER or LABORATORY.
    /// </summary>
    private App.View groundView;
    GameObject cameraFrame;
    private float fieldOfView;

    public int mouseSensitivity;
    public int firstPersonViewFieldOfView;
    public int thirdPersonViewFieldOfView;

    /// <summary>
    /// Commands are timestamped in seconds since this Unix epoch.
    /// </summary>
    private readonly System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);    

    // Start is called before the first frame update
    void Start()
    {
        mouseSensitivity = App.Settings.mouseSensitivity;

        firstPersonViewFieldOfView  = App.Settings.firstPersonViewFieldOfView;
        thirdPersonViewFieldOfView  = App.Settings.thirdPersonViewFieldOfView;
        // Starting at the full interval means the first drive command can go out on the first
        // frame that has a positive deltaTime, since the check is strictly greater.
        timeSinceLastCommand        = App.Mayor.publishCommandEverySecs;
        
        App.Mayor.gameObject        = this.gameObject;
    }
    
    /// <summary>
    /// Called once from Update after READY. In non-interactive mode the camera is snapped to the
    /// bird view pose; in both modes the camera's current parent is recorded for later returns.
    /// </summary>
    public void Setup() 
    {
        groundView = App.View.MAYOR;

        if (App.Settings.interactive)
        {
            if (App.Settings.tutorial)
                UIClass.ShowKeystrokeMessage("Press ", KeyCode.Return, " to enter");
        }
        else
            Camera.main.transform.SetPositionAndRotation(birdView.transform.position, birdView.transform.rotation);

        previousPosition        = transform.position;
        previousCameraParent    = Camera.main.transform.parent;
        initialized             = true;
    }

    /// <summary>
    /// Interpolates linearly, one step per frame. For example, going from 60 to 90 over 0.5 s gives
    /// 75 at elapsed 0.25. The last assignment sets the exact target, because elapsed overshoots
    /// duration on the final frame.
    /// </summary>
    private IEnumerator ChangeFieldOfView(float newFieldOfView, float duration)
    {
        float elapsed           = 0.0f;
        float initialFieldOfView = Camera.main.fieldOfView;
        float diff              = newFieldOfView - initialFieldOfView;

        while (elapsed <= duration) 
        {
            Camera.main.fieldOfView = initialFieldOfView + elapsed * diff / duration;
            elapsed += Time.deltaTime;
            yield return null;
        }

        Camera.main.fieldOfView = newFieldOfView;
    }

    public void ShowMayorTutorial()
    {
        UIClass.ShowKeystrokeMessage("Press ", new KeyCode[] { App.Settings.Keys.forward, App.Settings.Keys.left, App.Settings.Keys.backward, App.Settings.Keys.right }, " to walk");
        UIClass.ShowKeystrokeMessage("Hold ", KeyCode.LeftShift, " while walking to run");
        UIClass.ShowKeystrokeMessage("Press ", KeyCode.Space, " to jump");
        UIClass.ShowKeystrokeMessage("Press ", App.Settings.Keys.changePointOfView, " to change point of view");
        UIClass.ShowKeystrokeMessage("Press ", App.Settings.Keys.changeCameraView, " to change camera view");
        UIClass.ShowKeystrokeMessage("Press ", KeyCode.Escape, " to escape");

        mayorMessagesShown = true;
    }

    /// <summary>
    /// Toggles the point of view and snaps the camera there at once, without animation. Going to
    /// third person resets the head rotation so first-person pitch doesn't carry over.
    /// </summary>
    public void ChangePointOfView()
    {
        if (App.Mayor.pointOfView == App.PointOfView.FIRST_PERSON)
        {
            App.Mayor.pointOfView   = App.PointOfView.THIRD_PERSON;
            cameraFrame             = thirdPersonView;
            Camera.main.fieldOfView = thirdPersonViewFieldOfView;
            mayorHead.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
        }
        else
        {
            App.Mayor.pointOfView   = App.PointOfView.FIRST_PERSON;
            cameraFrame             = firstPersonView;
            Camera.main.fieldOfView = firstPersonViewFieldOfView;
        }
        
        Camera.main.transform.SetPositionAndRotation(cameraFrame.transform.position, cameraFrame.transform.rotation);
    }

    /// <summary>
    /// groundView is only updated when leaving MAYOR or DRIVER; from any other view it keeps its
    /// previous value. When currentView is already PASSIVE, as it is during a transition started
    /// here, an empty enumerator is returned and nothing changes.
    /// </summary>
    public IEnumerator ToBirdView() 
    {
        if (App.Settings.currentView == App.View.MAYOR || App.Settings.currentView == App.View.DRIVER)
            groundView  = App.Settings.currentView;
        
        if (App.Settings.currentView != App.View.PASSIVE) 
        {
            App.Settings.currentView = App.View.PASSIVE;

            BirdViewBehavior bird   = birdView.GetComponent<BirdViewBehavior>();
            Camera.main.fieldOfView = bird.birdViewFieldOfView;
            // The parent is saved before the camera moves under App.Settings.origin, so
            // ToMayorView can put it back.
            previousCameraParent    = Camera.main.transform.parent;

            return AnimateBody(Camera.main.transform, birdView.transform.position, birdView.transform.rotation, cameraViewChangeSpeed, cameraViewChangeTolerance, App.View.AVIATOR, App.Settings.origin);
        }
        
        return new EmptyEnumerator();
    }

    /// <summary>
    /// The point of view and camera frame are set even when currentView is PASSIVE and the empty
    /// enumerator is returned. Otherwise the FOV change runs as its own coroutine alongside the
    /// returned move, and the camera ends under previousCameraParent with currentView set to
    /// groundView, which may be MAYOR, DRIVER or LABORATORY.
    /// </summary>
    public IEnumerator ToMayorView(App.PointOfView pointOfView) 
    {
        if (App.Settings.tutorial && (groundView == App.View.MAYOR) && !mayorMessagesShown)
            ShowMayorTutorial();

        App.Mayor.pointOfView = pointOfView;

        if (App.Mayor.pointOfView == App.PointOfView.FIRST_PERSON) {
            cameraFrame     = firstPersonView;
            fieldOfView     = firstPersonViewFieldOfView;
        }
        else
        {
            cameraFrame     = thirdPersonView;
            fieldOfView     = thirdPersonViewFieldOfView;
            mayorHead.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
        }

        if (App.Settings.currentView != App.View.PASSIVE) 
        {
            App.Settings.currentView = App.View.PASSIVE;

            this.StartCoroutine(ChangeFieldOfView(fieldOfView, fieldOfViewChangeDuration));

            return AnimateBody(Camera.main.transform, cameraFrame.transform.position, cameraFrame.transform.rotation, cameraViewChangeSpeed, cameraViewChangeTolerance, groundView, previousCameraParent);
        }
        
        return new EmptyEnumerator();
    }

    /// <summary>
    /// Laboratory view always uses third person and locks the cursor so that Update processes
    /// input.
    /// </summary>
    public IEnumerator ToLaboratoryView() 
    {
        groundView = App.View.LABORATORY;
        Cursor.lockState = CursorLockMode.Locked;

        return this.ToMayorView(App.PointOfView.THIRD_PERSON);
    }

    /// <summary>
    /// Unlike ToLaboratoryView, this keeps the current point of view.
    /// </summary>
    public IEnumerator ToGroundView(App.View target) 
    {
        groundView = target;
        Cursor.lockState = CursorLockMode.Locked;

        return this.ToMayorView(App.Mayor.pointOfView);
    }

    /// <summary>
    /// Wraps the Transform Animate extension with a callback that assigns finalView to currentView.
    /// </summary>
    public static IEnumerator AnimateBody(Transform body, Vector3 targetPosition, Quaternion targetRotation, float speed, float tolerance, App.View finalView, Transform newParent) {
        return body.Animate(targetPosition, targetRotation, 1.0f, speed, tolerance, newParent, () => App.Settings.currentView = finalView);
    }

    /// <summary>
    /// Only in MAYOR view with at least one vehicle in range. A linear scan keeps the nearest
    /// vehicle, and on equal distances the first one found wins.
    /// </summary>
    public void MountClosestVehicle() {
        if (App.Settings.currentView == App.View.MAYOR)
        {
            if (vehiclesWithinInteraction.Count > 0)
            {
                GameObject vehicle  = null;
                float vehicleDist   = float.MaxValue;

                foreach (GameObject candidate in vehiclesWithinInteraction)
                {
                    Vector3 diff    = candidate.transform.position - transform.position;
                    float dist      = diff.magnitude;

                    if (dist < vehicleDist) {
                        vehicle     = candidate;
                        vehicleDist = dist;
                    }
                }

                MountVehicle(vehicle);
            }
        }
    }

    /// <summary>
    /// The camera is parented to the avatar and the avatar to the vehicle, so both follow the
    /// vehicle. That avatar transform becomes previousCameraParent, which is why a later
    /// ToMayorView returns the camera to the seat. The seat sits 0.1196 above the vehicle origin
    /// and is turned 90 degrees about Y from the vehicle's facing.
    /// </summary>
    public void MountVehicle(GameObject vehicle) 
    {
        mayorBody.transform.localRotation   = Quaternion.Euler(0.0f, 0.0f, 0.0f);
        App.Mayor.ride                      = vehicle.GetComponent<RobotVehicleAbs>();
        lastDriveMessage                    = new DriveKeyboardActionMessage();
        groundView                          = App.View.DRIVER;

        Transform vehicleTransform  = vehicle.transform;
        Vector3 vehiclePosition     = vehicleTransform.position.Copy();
        vehiclePosition.y           += 0.1196f;
        Quaternion vehicleRotation  = vehicleTransform.rotation.Copy();
        vehicleRotation             *= Quaternion.Euler(0.0f, 90.0f, 0.0f);

        Camera.main.transform.SetParent(this.transform);
        previousCameraParent = Camera.main.transform.parent;
        transform.SetParent(vehicle.transform);
        transform.SetPositionAndRotation(vehiclePosition, vehicleRotation);

        App.Settings.currentView            = groundView;

        bool assigned = App.Settings.assignedRobots.Contains(App.Mayor.ride.key);

        // Driving hints are shown only for a vehicle in assignedRobots, because UpdateRide sends
        // commands only for those.
        if (App.Settings.tutorial & assigned & !driverMessagesShown)
            ShowDriverMessages();
    }

    public void ShowDriverMessages()
    {
        UIClass.ShowKeystrokeMessage("Press ", new KeyCode[] { App.Settings.Keys.forward, App.Settings.Keys.left, App.Settings.Keys.backward, App.Settings.Keys.right }, " to drive");
        UIClass.ShowKeystrokeMessage("Press ", App.Settings.Keys.mountDismountVehicle, " to dismount");
        UIClass.ShowKeystrokeMessage("Press ", App.Settings.Keys.reset, " to reset pose");

        driverMessagesShown = true;
    }

    /// <summary>
    /// The return pose is computed before ride is cleared: 0.3 is taken off x and the point is then
    /// rotated about the vehicle position by the vehicle's Euler angles, so the offset follows the
    /// vehicle's orientation.
    /// </summary>
    public void DismountVehicle() 
    {
        Transform returnTo          = App.Mayor.ride.transform;
        Quaternion returnRotation   = returnTo.rotation;
        returnRotation              *= Quaternion.Euler(0.0f, 90.0f, 0.0f);

        Vector3 returnPosition      = returnTo.position.Copy();
        returnPosition.x            -= 0.3f;
        returnPosition              = returnPosition.RotateAroundPivot(returnTo.position, returnTo.rotation.eulerAngles);

        App.Mayor.ride              = null;
        App.Settings.currentView    = App.View.SPECTATOR;
        lastDriveMessage            = new DriveKeyboardActionMessage();
        groundView                  = App.View.MAYOR;

        transform.SetParent(App.Settings.origin);
        transform.SetPositionAndRotation(returnPosition, returnRotation);
        App.Settings.currentView    = groundView;
        // Resetting previousPosition here stops Update from shifting the camera by the whole
        // teleport distance on the next frame.
        previousPosition            = returnPosition;

        Camera.main.transform.parent    = App.Settings.origin;
        previousCameraParent            = Camera.main.transform.parent;
    }

    /// <summary>
    /// While riding, the avatar always counts as grounded, so gravity does not build up. With an
    /// empty groundChecks array the loop never runs and isGrounded keeps its last value.
    /// </summary>
    private void CheckIfGrounded() 
    {
        //** Ground check
        
        if (App.Mayor.ride != null) {
            isGrounded = true;
        }
        else
        {
            foreach (Transform groundCheck in groundChecks) {
                isGrounded = Physics.CheckSphere(groundCheck.position, groundDistance, layerMask);
                if (isGrounded)
                    break;
            }
        }
    }

    /// <summary>
    /// The jump takes several frames: holding Space squashes the body once, and releasing it
    /// stretches the body and adds upward velocity only if grounded. The next frame without Space
    /// restores the normal pose. On the release frame GetKey is false, so the GetKeyUp branch is
    /// reached.
    /// </summary>
    private void CheckIfJumping() 
    {
        //** Check if the mayor is jumping
        if (Input.GetKey(KeyCode.Space)) {
            if (!squashed) {
                mayorHead.transform.localPosition = new Vector3(0.0f, 0.015f, 0.0f);
                mayorBody.transform.localScale =  new Vector3(1.1f, 0.9f, 1.1f);
                squashed = true;
            }
        }
        else if (Input.GetKeyUp(KeyCode.Space)) {
            if (isGrounded)
                velocity.y = 0.5f;
            mayorHead.transform.localPosition = new Vector3(0.0f, 0.025f, 0.0f);
            mayorBody.transform.localScale =  new Vector3(0.9f, 1.1f, 0.9f);
            squashed = false;
            stretched = true;
        }
        else if (stretched || squashed) {
            mayorHead.transform.localPosition = new Vector3(0.0f, 0.020f, 0.0f);
            mayorBody.transform.localScale =  new Vector3(1.0f, 1.0f, 1.0f);
            stretched = false;
            squashed = false;
        }
    }

    void Update() 
    {
        if (App.status != App.AppStatus.READY)
            return;

        if (!initialized) 
            Setup();

        CheckIfGrounded();

        // Horizontal velocity is zeroed every frame, so it comes only from this frame's input,
        // which UpdateMayor adds. Vertical velocity carries over and builds up gravity while
        // airborne.
        velocity.x = 0.0f;

        // Being grounded cancels vertical speed. A jump survives this because CheckIfJumping sets
        // velocity.y later in the same frame, before the Move.
        if (isGrounded) 
            velocity.y = 0.0f;
        else
            velocity.y += App.Mayor.AccelerationY * Time.deltaTime;

        velocity.z = 0.0f;

        // Mouse & keyboard capture
        if (Cursor.lockState == CursorLockMode.Locked)
        {
            this.ProcessMouseInput();
            this.ProcessKeyboardInput();
        }

        // Apply gravity and velocity to the mayor
        if (velocity.magnitude > 0.0f)
            controller.Move(velocity * Time.deltaTime);

        // Update camera position if needed
        if (App.Settings.currentView == App.View.MAYOR)
            Camera.main.transform.position += this.transform.position - previousPosition;

        this.previousPosition = this.transform.position;
    }

    // mouse and keyboard capture
    private void ProcessMouseInput() 
    {
        // Mouse look applies only in the views where the avatar is being controlled.
        if (App.Settings.currentView != App.View.MAYOR && App.Settings.currentView != App.View.DRIVER && App.Settings.currentView != App.View.LABORATORY)
            return;

        mouseX  = Input.GetAxis("Mouse X") * mouseSensitivity;
        mouseY  = Input.GetAxis("Mouse Y") * mouseSensitivity;

        if (App.Mayor.pointOfView == App.PointOfView.FIRST_PERSON)
            UpdateFirstPersonView();
        else
            UpdateThirdPersonView();
    }

    private void UpdateFirstPersonView() 
    {
        // Euler angles come back in 0..360, so values above 180 are made negative before clamping.
        // For example, pitch 350 minus mouseY 5 gives 345, which becomes -15 and lies within ±50.
        rotationX = mayorHead.transform.localRotation.eulerAngles.x - mouseY;

        if (rotationX > 180)
            rotationX -= 360;

        rotationX = Mathf.Clamp(rotationX, -50, 50);

        // On foot the body turns freely and the head only pitches. When seated the body is tied to
        // the vehicle, so the head yaws instead, clamped to ±50 degrees.
        if (App.Settings.currentView == App.View.MAYOR) 
        {
            mayorHead.transform.localRotation = Quaternion.Euler(rotationX, 0.0f, 0.0f);
            transform.Rotate(Vector3.up, mouseX);
        } 
        else 
        {
            rotationY = mayorHead.transform.localRotation.eulerAngles.y + mouseX;

            if (rotationY > 180)
                rotationY -= 360;

            rotationY = Mathf.Clamp(rotationY, -50, 50);

            mayorHead.transform.localRotation = Quaternion.Euler(rotationX, rotationY, 0.0f);
        }

        // The camera is snapped to the first-person frame every frame, so it always follows the
        // head.
        Camera.main.transform.SetPositionAndRotation(firstPersonView.transform.position, firstPersonView.transform.rotation);
    }

    /// <summary>
    /// Orbits the camera around the avatar. When the proposed pitch falls outside the range, mouseY
    /// is replaced so the rotation lands on the limit. For example, pitch 10 with mouseY 8 gives
    /// rotationX 2, below 5, so mouseY becomes 5 and the camera ends at pitch 5.
    /// </summary>
    private void UpdateThirdPersonView() 
    {
        rotationX = Camera.main.transform.rotation.eulerAngles.x - mouseY;
    
        if (App.Settings.currentView == App.View.LABORATORY) 
        {
            rotationXMinimum    = 5.0f;
            rotationXMaximum    = 30.0f;
        } 
        else 
        {
            rotationXMinimum    = 5.0f;
            rotationXMaximum    = 85.0f;
        }

        if (rotationX < rotationXMinimum)
            mouseY  = Camera.main.transform.rotation.eulerAngles.x - rotationXMinimum;
        else if (rotationX > rotationXMaximum)
            mouseY  = Camera.main.transform.rotation.eulerAngles.x - rotationXMaximum;


        Camera.main.transform.RotateAround(this.transform.position, Camera.main.transform.right, -mouseY);
        Camera.main.transform.RotateAround(this.transform.position, Vector3.up, mouseX);
        // LookAt re-aims the camera at the avatar after both orbit rotations.
        Camera.main.transform.LookAt(this.transform);
    }

    private void ProcessKeyboardInput() 
    {
        if (App.Settings.currentView == App.View.MAYOR) 
        {
            // The jump is checked before UpdateMayor, so a jump velocity set this frame is still
            // there when Update calls Move.
            this.CheckIfJumping();
            this.UpdateMayor();
        }
        else if (App.Settings.currentView == App.View.DRIVER && App.Settings.interactive)
            this.UpdateRide();
    }

    private void UpdateMayor() 
    {
        verticalInput       = Input.GetAxis("Vertical");
        horizontalInput     = Input.GetAxis("Horizontal");

        // First person moves along the body's axes. Third person moves along the camera's axes,
        // flattened onto the ground plane and normalised, so camera pitch does not slow walking.
        if (App.Mayor.pointOfView == App.PointOfView.FIRST_PERSON) 
        {
            forward             = this.transform.forward;
            right               = this.transform.right;
        } 
        else 
        {
            forward             = Camera.main.transform.forward;
            right               = Camera.main.transform.right;
            forward.y           = 0.0f;
            right.y             = 0.0f;
            forward.Normalize();
            right.Normalize();
        }

        input               = verticalInput * forward + horizontalInput * right;
        // This adds to the x and z velocity that Update zeroed earlier, so walking speed does not
        // build up across frames.
        velocity            += input * App.Mayor.walkingSpeed;

        if (input.magnitude > 0) 
        {
            //**  Rotate the mayor to the desired direction
            if (App.Mayor.pointOfView == App.PointOfView.THIRD_PERSON)
                this.transform.rotation = Quaternion.Slerp(this.transform.rotation, Quaternion.LookRotation(input), rotationSpeed * Time.deltaTime);

            // Walking motion
            if (isGrounded) 
            {
                step        += 1;
                // The sway is counted in frames, not time. With walkingSpeed 0.1, step 5 gives
                // PingPong 0.5 and 0 degrees, and step 10 gives 1.0 and +25 degrees.
                rotationY   = Mathf.SmoothStep(-25.0f, 25.0f, Mathf.PingPong(App.Mayor.walkingSpeed * step, 1.0f));
            } 
            else 
            {
                step        = 0;
                rotationY   = 0.0f;
            }

            mayorBody.transform.localRotation = Quaternion.Euler(0.0f, rotationY, 0.0f);
        }
    }

    private void UpdateRide() 
    {
        // Only vehicles in assignedRobots can be driven; for others neither reset nor movement is
        // sent.
        bool assigned               = App.Settings.assignedRobots.Contains(App.Mayor.ride.key);
        timeSinceLastCommand        += Time.deltaTime;
        resetReleased               |= assigned && Input.GetKeyUp(App.Settings.Keys.reset);

        // Send command only when:
        // - vehicle is assigned
        // - every App.Mayor.publishCommandEverySecs
        // - the new message is non-zero or differs from the last one sent

        if (assigned && (timeSinceLastCommand > App.Mayor.publishCommandEverySecs)) 
        {
            timeSinceLastCommand                = 0.0f;

            bool forward    = Input.GetKey(App.Settings.Keys.forward);
            bool backward   = Input.GetKey(App.Settings.Keys.backward);
            bool left       = Input.GetKey(App.Settings.Keys.left);
            bool right      = Input.GetKey(App.Settings.Keys.right);
            // The latched reset goes out in exactly one message and is then cleared.
            bool reset      = resetReleased;
            resetReleased   = false;

            DriveKeyboardActionMessage driveMessage = new DriveKeyboardActionMessage
            {
                Forward     = forward,
                Backward    = backward,
                Left        = left,
                Right       = right,
                Reset       = reset
            };

            // A non-zero message is sent every interval even if unchanged. A zero message is sent
            // only when IsDifferent reports a change from the last message sent, so releasing all
            // keys sends one stop message.
            if (!driveMessage.IsZero() || lastDriveMessage.IsDifferent(driveMessage))
            {
                string key              = App.Mayor.ride.key;
                byte[] serializedDrive  = driveMessage.Serialize();
                System.TimeSpan diff    = System.DateTime.UtcNow - epoch;

                // The message is sent on the "input" channel under the vehicle key plus
                // "/keyboard", stamped with the seconds since the Unix epoch as a double.
                DataOutConnector.SendBlob("input", key + "/keyboard", App.sessionID, serializedDrive, diff.TotalSeconds);

                lastDriveMessage = driveMessage;
            }
        }
    }

    // collider methods

    void OnTriggerEnter(Collider other) 
    {
        // Vehicle triggers are tracked only while walking in MAYOR view. The collider's parent
        // object is treated as the vehicle.
        if (App.Settings.currentView != App.View.MAYOR)
            return;

        // Check if entered vehicle

        GameObject parentObject     = other.transform.parent.gameObject;

        if (parentObject.HasComponent<RobotVehicleAbs>()) 
        {
            vehiclesWithinInteraction.Add(parentObject);

            UIClass.ShowKeystrokeMessage("Press ", App.Settings.Keys.mountDismountVehicle, " to mount");
        }
    }

    void OnTriggerExit(Collider other) 
    {
        if (App.Settings.currentView != App.View.MAYOR)
            return;

        // Check if exited vehicle

        GameObject parentObject     = other.transform.parent.gameObject;

        if (parentObject.HasComponent<RobotVehicleAbs>()) 
        {
            // Leaving any vehicle's trigger hides the message panel, including the "to mount"
            // prompt.
            vehiclesWithinInteraction.Remove(parentObject);
            
            UIClass.ForceHideMessagePanel();
        }
    }
}
