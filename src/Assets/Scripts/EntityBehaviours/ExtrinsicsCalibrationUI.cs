/*
 * Laboratory tool that adds only a reference to a tool object.
 */
using UnityEngine;

public class ExtrinsicsCalibrationUI : LaboratoryTool
{
    public GameObject tool;
}
