/*
 * Message wrapping one float, encoded as single precision.
 */
using Dahomey.Cbor.Attributes;

[CborConverter(typeof(FloatMessageConverter))]
public class FloatMessage : ProtocolMessageAbs
{
    public float Value { get; set; }
}
