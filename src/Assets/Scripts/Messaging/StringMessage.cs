/*
 * Message wrapping a single string Value.
 */
using Dahomey.Cbor.Attributes;

[CborConverter(typeof(StringMessageConverter))]
public class StringMessage : ProtocolMessageAbs
{
    public string Value { get; set; }
}
