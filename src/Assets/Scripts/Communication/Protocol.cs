/*
 * Names the protocols that prefix communication topics and checks whether a given protocol is
 * recognised by looking it up in a set built from these constants.
 */
using System.Collections.Generic;

public static class Protocol
{
    public const string SENSOR_DATA = "sensor";
    public const string LAYER = "layer";
    public const string FRAME = "frame";
    public const string NETWORK = "network";
    public const string CONTEXT = "context";
    public const string RENDERER = "renderer";
    public const string INPUT = "input";

    public const string COLLISION = "collision";

    private static readonly HashSet<string> known_protocols = new HashSet<string>()
    {
        SENSOR_DATA,
        LAYER,
        FRAME,
        NETWORK,
        CONTEXT,
        RENDERER,
        COLLISION
    };

    public static bool IsValid(string protocol)
    {
        // The default string comparison is exact and case-sensitive, so "Layer" or "layer " is
        // rejected.
        return known_protocols.Contains(protocol);
    }
}
