/*
 * Holds assembly instructions as three arrays of text entries: infos, warnings and dangers.
 */
using UnityEngine;

public class AssemblyInstruction
{
    public string text;
}

public class AssemblyInstructionsEntity : MapEntityAbs
{
    public AssemblyInstruction[] Infos { get; set; }
    public AssemblyInstruction[] Warnings { get; set; }
    public AssemblyInstruction[] Dangers { get; set; }
}
