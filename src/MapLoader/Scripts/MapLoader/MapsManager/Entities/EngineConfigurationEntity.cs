/// <summary>
/// Map entity that carries a single App.EngineMode value and nothing else.
/// </summary>
public class EngineConfiguration : MapEntityAbs {
    public App.EngineMode Mode { get; set; }
}
