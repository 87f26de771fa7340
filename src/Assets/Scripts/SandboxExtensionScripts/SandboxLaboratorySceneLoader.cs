using UnityEngine;
using static App;

public class SandboxLaboratorySceneLoader : SandboxMainSceneLoader
{

    // Unique identifier of the robot model associated with this scene
    public string vehicleID;

    // Unique identifier of the laboratory model associated with this scene
    public string laboratoryID;

    // The robot vehicle controlled from this scene
    private RobotVehicleAbs vehicle;

    // The laboratory in this scene
    private LaboratoryBehavior laboratory;

    // The agent calling the main shots on this scene, usually the human player's avatar
    private PlayerMovement playerMovement;

    private readonly float _animationSpeed = 3;
    private readonly float _animationTolerance = 0.1f;

    private void Start()
    {
        base.Start();
    }
    protected override void Setup()
    {
        vehicle = Map.GetMapEntity(vehicleID).GetComponent<RobotVehicleAbs>();
        laboratory = Map.GetMapEntity(laboratoryID).GetComponent<LaboratoryBehavior>();
        playerMovement = App.Mayor.gameObject.GetComponent<PlayerMovement>();
    }
    /// <summary>
    /// Makes the player's avatar ride the robot vehicle.
    /// </summary>
    public void BtnRide()
    {
        playerMovement.MountVehicle(vehicle.gameObject);
    }
    /// <summary>
    /// Deploys the laboratory's robot lift, moves the specified robot over the lift, and lifts it up into the laboratory.
    /// </summary>
    public void BtnEnterLab()
    {
        StartCoroutine(laboratory.LetRobotIn(vehicle, _animationSpeed, _animationTolerance));
    }
    private System.Collections.IEnumerator RideAndEnterLab()
    {
        playerMovement.MountVehicle(vehicle.gameObject);
        return laboratory.LetRobotIn(vehicle, _animationSpeed, _animationTolerance);
    }
    public void BtnRideAndEnterLab()
    {
        StartCoroutine(RideAndEnterLab());
    }
}
