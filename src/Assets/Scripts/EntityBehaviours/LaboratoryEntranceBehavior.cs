using UnityEngine;

/// <summary>
/// Trigger zone of a laboratory. The driver's vehicle inside it is offered a key to enter; its
/// frame is locked, then handed to LetRobotIn once frozen.
/// </summary>
public class LaboratoryEntranceBehavior : MonoBehaviour
{
    public GameObject laboratory;

    private LaboratoryBehavior laboratoryScript;

    private RobotVehicleAbs waitingOutside;
    private bool entering;

    // Start is called before the first frame update
    private void Start()
    {
        laboratoryScript = laboratory.GetComponent<LaboratoryBehavior>();
    }

    // Update is called once per frame
    private void Update()
    {
        // Only --driver-- mode can access the laboratory
        if (App.Settings.currentView != App.View.DRIVER)
            return;

        if (waitingOutside != null)
        {
            // if key pressed and not entering yet
            if (Input.GetKey(App.Settings.Keys.enterLaboratory) && !entering)
            {
                // Checked every frame the key is held, so the warning repeats while the laboratory
                // stays busy.
                if (laboratoryScript.IsBusy())
                {
                    AppConsole.LogWarning("Laboratory is busy!");
                    return;
                }
                else
                {
                    // entering stays true across frames until FrozenFrames reports the frame
                    // frozen.
                    waitingOutside.LockFrame();
                    entering = true;
                }
            }
        }

        // recheck this because of hotkey might set it to null
        if (waitingOutside != null && entering)
        {
            // Polled each Update until the locked frame shows up as frozen.
            var frozen = App.Settings.map.FrozenFrames.Get(waitingOutside.key);
            if (frozen != null && frozen.Frozen)
            {
                StartCoroutine(laboratoryScript.LetRobotIn(waitingOutside));
                // Cleared right away so LetRobotIn is started only once per entry.
                waitingOutside = null;
                entering = false;
            }
        }
    }

    // OnTriggerEnter is called before Update when a collider other enters the trigger.
    private void OnTriggerEnter(Collider other)
    {
        if (App.Settings.currentView != App.View.DRIVER)
            return;

        if (other.gameObject == (App.Mayor.ride.gameObject))
        {
            // Only the first entry registers. Re-entering while already waiting changes nothing.
            if (waitingOutside == null)
            {
                waitingOutside = App.Mayor.ride;
                UIClass.ShowKeystrokeMessage("Press ", App.Settings.Keys.enterLaboratory,
                    " to enter the Laboratory");
            }
        }
    }

    // OnTriggerExit is called after last update when a collider other exits the trigger.
    private void OnTriggerExit(Collider other)
    {
        if (App.Settings.currentView != App.View.DRIVER)
            return;

        if (other.gameObject == (App.Mayor.ride.gameObject))
        {
            // Leaving the zone cancels any pending entry, even after LockFrame was called.
            waitingOutside = null;
            entering = false;
            UIClass.ForceHideMessagePanel();
        }
    }
}
