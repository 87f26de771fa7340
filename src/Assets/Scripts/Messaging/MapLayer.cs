/*
 * Message pairing an optional layer name with optional string content.
 */
using Dahomey.Cbor.Attributes;

[CborConverter(typeof(MapLayerConverter))]
public class MapLayer : ProtocolMessageAbs
{
    public string? Name { get; set; }
    public string? Content { get; set; }
}
