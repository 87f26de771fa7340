/*
 * Holds map data for assembly animations: an isolation pose plus a list of steps, each naming
 * components, a reference, a group and start and end poses made of three-axis vectors. Each axis
 * arrives as a string that must begin with '+' or '-'. The setter parses it at once into a float,
 * and the getter returns null, so only the float fields keep the value.
 */
using System;
using System.Globalization;
using UnityEngine;

public class AnimationVector3
{
    public float xF = 0f, yF = 0f, zF = 0f;

    public string X { get => null; set => xF = ParseFloat(value); }
    public string Y { get => null; set => yF = ParseFloat(value); }
    public string Z { get => null; set => zF = ParseFloat(value); }

    public static float ParseFloat(string value)
    {
        // An empty value throws here when its first character is read, before the sign check.
        char op = value[0];
        
        float sign;
        switch (op)
        {
            case '-':
                sign = -1;
                break;
            case '+':
                sign = 1;
                break;
            default:
                throw new Exception("Value '" + value + "' cannot be parsed. Must be of the form '+<float>' or '-<float>'");                
        }

        // For "-2.5" the sign is -1 and rest is "2.5", parsed with the invariant culture so '.' is
        // the decimal mark, giving -2.5.
        string rest = value.Substring(1, value.Length - 1);
        float res = float.Parse(rest, CultureInfo.InvariantCulture);
        return sign * res;
    }

    public Vector3 ToVector3()
    {
        return new Vector3(xF, yF, zF);
    }

    // For parameters that have a relative meaning, 0 means unknown, which means neutral value of relative parameter
    public Vector3 ToVector3(float neutralValue)
    {
        // Any axis equal to zero, including one given as "+0" or "-0", takes neutralValue, so (0,
        // 2, 0) with neutral 1 becomes (1, 2, 1).
        return new Vector3(xF == 0 ? neutralValue : xF,
                           yF == 0 ? neutralValue : yF,
                           zF == 0 ? neutralValue : zF
            );
    }
}

public class AnimationIsolation
{
    // Desired animation position parameters within the host object's coordinates
    public AnimationVector3 Position { get; set; }
    public AnimationVector3 Orientation { get; set; }
}

public class AnimationPose
{    
    public AnimationVector3 Position { get; set; }
    public AnimationVector3 Orientation { get; set; }  // Euler angles
    public AnimationVector3 Scale { get; set; }
}

public class AnimatedStep
{
    public string[] Components { get; set; }
    public string RelativeTo { get; set; }
    public int Group { get; set; }
    
    public AnimationPose Start { get; set; }
    public AnimationPose End { get; set; }
}

public class AssemblyAnimationEntity : MapEntityAbs
{
    public AnimationIsolation Isolation { get; set; }
    public AnimatedStep[] Animations { get; set; }
}
