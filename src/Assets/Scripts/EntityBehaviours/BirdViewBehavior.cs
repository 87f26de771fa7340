using UnityEngine;

public class BirdViewBehavior : MonoBehaviour
{
    private static readonly float updateBirdViewPositionEverySecs = 2f;

    public Camera birdViewCamera;

    public int birdViewFieldOfView;

    private bool initialized;

    private float previousVerticalFieldOfView;
    private float previousHorizontalFieldOfView;

    private float sinceLastBirdViewUpdate;

    public void Setup()
    {
        birdViewFieldOfView = App.Settings.birdViewFieldOfView;

        SetBirdViewPosition();

        initialized = true;
    }

    private void Update()
    {
        sinceLastBirdViewUpdate += Time.deltaTime;

        if (App.status != App.AppStatus.READY)
            return;

        if (!initialized)
            Setup();

        if (sinceLastBirdViewUpdate > updateBirdViewPositionEverySecs)
        {
            sinceLastBirdViewUpdate = 0;
            SetBirdViewPosition();
        }
    }

    /// <summary>
    ///     Sets the position of the BirdView Camera, to cover the whole floor.
    /// </summary>
    private void SetBirdViewPosition()
    {
        float VerticalFieldOfView = birdViewFieldOfView;
        float HorizontalFieldOfView =
            Camera.VerticalToHorizontalFieldOfView(VerticalFieldOfView, birdViewCamera.aspect);

        if ((uint) VerticalFieldOfView != (uint) previousVerticalFieldOfView
            || (uint) HorizontalFieldOfView != (uint) previousHorizontalFieldOfView)
        {
            previousVerticalFieldOfView = VerticalFieldOfView;
            previousHorizontalFieldOfView = HorizontalFieldOfView;

            Vector3 position = App.Settings.worldBounds.center.Copy();

            // we need to cover the x and z axes, so we get the max of the two
            float zHeight = FindTriangleHeight(App.Settings.worldBounds.extents.z * 2,
                VerticalFieldOfView, 0.1f);
            float xHeight = FindTriangleHeight(App.Settings.worldBounds.extents.x * 2,
                HorizontalFieldOfView, 0.1f);
            position.y = Mathf.Max(xHeight, zHeight);

            transform.position = position;
        }
    }

    /// <summary>
    ///     Computes the height of a triangle, given the field of view (in degrees)
    ///     and the floor width.
    /// </summary>
    /// <param name="groundToCover">The width of the floor to cover.</param>
    /// <param name="FieldOfView">The field of view of the camera aiming the triangle.</param>
    /// <param name="border">An extra width of floor to cover for safety.</param>
    /// <returns>The computed height of the triangle.</returns>
    private float FindTriangleHeight(float groundToCover, float FieldOfView, float border)
    {
        // compute the half of the ground to cover by adding the extra border
        float width = groundToCover * 0.5f +
                      border;

        // angle formed by the triangle base and the bevel
        float angle = 90f - FieldOfView * 0.5f;

        // calculate height using trigonometry
        return Mathf.Sqrt(
            Mathf.Pow(width / Mathf.Cos(Mathf.Deg2Rad * angle), 2) -
            Mathf.Pow(width, 2));
    }
}
