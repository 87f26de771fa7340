/// <summary>
/// Map entity carrying only a title string and no behavior of its own.
/// </summary>
public class AssemblyStepEntity : MapEntityAbs {
    public string Title { get; set; }
}
