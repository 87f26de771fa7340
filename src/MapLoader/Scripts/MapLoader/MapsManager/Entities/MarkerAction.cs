// As in ROS markers, adding a marker and updating it are the same action.
public enum MarkerAction : ushort {
    ADD = 0,
    ADD_OR_UPDATE = 0,
    REMOVE = 2,
    HIDE = 3,
    SHOW = 4
}
