/// <summary>
/// Map entity holding only an open flag and no behavior.
/// </summary>
public class SensorGateEntity : MapEntityAbs {
    public bool Open { get; set; }
}
