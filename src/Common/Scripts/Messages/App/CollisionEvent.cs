/*
 * Carries the two string keys of a collision as a protocol message, written in CBOR as two
 * consecutive strings with no enclosing array or map.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Attributes;
using Dahomey.Cbor.Serialization;

[CborConverter(typeof(CollisionEventConverter))]
public class CollisionEvent : ProtocolMessageAbs
{
    public string Key1 { get; set; }
    public string Key2 { get; set; }
}

public class CollisionEventConverter : ProtocolMessageConverterAbs<CollisionEvent>
{
    /// <summary>
    /// Reads in the same order that Write emits (Key1, then Key2), so swapping either side would
    /// swap the keys.
    /// </summary>
    public override CollisionEvent Read(ref CborReader reader)
    {
        return new CollisionEvent
        {
            Key1                   =  reader.ReadString(),
            Key2                   =  reader.ReadString()
        };
    }

    public override void Write(ref CborWriter writer, CollisionEvent value)
    {
        writer.WriteString(value.Key1);
        writer.WriteString(value.Key2);
    }
}
