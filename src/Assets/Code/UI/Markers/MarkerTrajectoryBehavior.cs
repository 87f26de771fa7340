/*
 * A marker behavior that sets its own type to trajectory when it starts.
 */
using UnityEngine;

public class MarkerTrajectoryBehavior : MarkerBehavior {
    private void Start() {
        this.type = MarkerEntity.MarkerType.TRAJECTORY;
    }
}
