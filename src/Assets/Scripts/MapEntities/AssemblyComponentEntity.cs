using System.Collections.Generic;

public class AssemblyComponentEntity : MapEntityAbs
{
    // Sub-parts contained in this component
    public List<string> Parts { get; set; }
    
    // Determines whether the pivot of the component (local origin (0,0,0)) should be at the center of the volume of the subparts, or at the smallest common pivot
    public bool CenterPivot { get; set; }
    public Dictionary<string, object> Properties { get; set; }
}
