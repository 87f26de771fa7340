/*
 * Runs a laboratory that one robot enters and leaves; the robot counts as inside while the robot
 * field is set, which IsBusy reports. Entering opens the door and moves the player view to the lab
 * together, then moves the robot to the base frame and shows the UI. Leaving returns the robot to
 * its saved outside pose, closes the door with a ground view, releases the robot's frame and
 * clears the state. Picking a tool swaps the tools panel for a cancel button, and closing it swaps
 * them back.
 */
using System;
using System.Collections;
using UnityEngine;

public class LaboratoryBehavior : MonoBehaviour
{
    private readonly float enterExitLaboratorySpeed = 1.4f;
    private readonly float enterExitLaboratoryTolerance = 1e-3f;
    public string key;

    public GameObject door;
    public GameObject UI;
    public GameObject toolsUI;
    public GameObject cancelUI;
    public LaboratoryTool activeTool;
    public Transform doorOpenedPosition;
    public Transform doorClosedPosition;
    public Transform robotBaseFrame;

    private RobotVehicleAbs robot;
    private TransformData robotPoseOutside;

    private PlayerMovement mayor;

    // Start is called before the first frame update
    private void Start()
    {
        mayor = App.Mayor.gameObject.GetComponent<PlayerMovement>();
        Clear();
    }

    public bool IsBusy()
    {
        return robot != null;
    }

    private void Clear()
    {
        robot = null;
        UI.SetActive(false);
    }

    private void ShowUI()
    {
        UI.SetActive(true);
    }

    public void SetActiveTool(LaboratoryTool tool)
    {
        activeTool = tool;

        // hide tools
        toolsUI.SetActive(false);
        // show cancel button
        cancelUI.SetActive(true);
    }

    public void CloseTool()
    {
        // store the tool and clean the reference
        if (activeTool != null)
            activeTool.StoreTool();
        activeTool = null;

        // hide cancel button
        cancelUI.SetActive(false);
        // show tools
        toolsUI.SetActive(true);
    }

    public void ExitLaboratory()
    {
        StartCoroutine(LetRobotOut());
    }

    /// <summary>
    /// This is not an iterator: the robot and its outside pose are recorded at call time, and the
    /// caller still has to run the returned enumerator. A negative speed or tolerance selects the
    /// class defaults.
    /// </summary>
    public IEnumerator LetRobotIn(RobotVehicleAbs robotOutside, float _speed = -1, float _tolerance = -1)
    {
        _speed = (_speed < 0) ? enterExitLaboratorySpeed : _speed;
        _tolerance = (_tolerance < 0) ? enterExitLaboratoryTolerance : _tolerance;

        robot = robotOutside;
        robotPoseOutside = robotOutside.transform.ToTransformData();

        return AnimateRobotIn(_speed, _tolerance);
    }

    public IEnumerator LetRobotOut(float _speed = -1, float _tolerance = -1, Action after = null)
    {
        _speed = (_speed < 0) ? enterExitLaboratorySpeed : _speed;
        _tolerance = (_tolerance < 0) ? enterExitLaboratoryTolerance : _tolerance;

        // With no robot inside, the animation is skipped, but after still runs.
        if (robot != null)
        {
            yield return AnimateRobotOut(_speed, _tolerance);
        }

        if (after != null)
        {
            after();
        }
    }

    private IEnumerator AnimateRobotIn(float _speed = -1, float _tolerance = -1)
    {
        _speed = (_speed < 0) ? enterExitLaboratorySpeed : _speed;
        _tolerance = (_tolerance < 0) ? enterExitLaboratoryTolerance : _tolerance;

        var doorAnimation = door.transform.Animate(doorOpenedPosition, 1, _speed, _tolerance);
        var cameraAnimation = mayor.ToLaboratoryView();

        // Both enumerators are stepped once per frame in lockstep and their yielded values are
        // discarded; the loop ends only when both are exhausted.
        while (true)
        {
            bool canMoveDoor = doorAnimation.MoveNext();
            bool canMoveCamera = cameraAnimation.MoveNext();

            if (!canMoveDoor && !canMoveCamera)
                break;

            yield return null;
        }

        // This runs as a separate coroutine, so this enumerator finishes before the robot arrives;
        // ShowUI runs when the robot does arrive.
        StartCoroutine(robot.transform.Animate(robotBaseFrame, 1, _speed, _tolerance, after: ShowUI));
    }

    private IEnumerator AnimateRobotOut(float _speed = -1, float _tolerance = -1)
    {
        _speed = (_speed < 0) ? enterExitLaboratorySpeed : _speed;
        _tolerance = (_tolerance < 0) ? enterExitLaboratoryTolerance : _tolerance;

        yield return robot.transform.Animate(robotPoseOutside, 1, _speed, _tolerance);

        UI.SetActive(false);

        var doorAnimation = door.transform.Animate(doorClosedPosition, 1, _speed, _tolerance);
        var cameraAnimation = mayor.ToGroundView(App.View.DRIVER);

        while (true)
        {
            bool canMoveDoor = doorAnimation.MoveNext();
            bool canMoveCamera = cameraAnimation.MoveNext();

            if (!canMoveDoor && !canMoveCamera)
                break;

            yield return null;
        }

        // Release and Clear come last, after the door has closed, so IsBusy stays true for the
        // whole exit.
        robot.ReleaseFrame();
        Clear();
    }
}
