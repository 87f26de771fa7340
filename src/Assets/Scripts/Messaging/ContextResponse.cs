/*
 * Message with an optional name and an optional byte payload.
 */
using Dahomey.Cbor.Attributes;

[CborConverter(typeof(ContextResponseConverter))]
public class ContextResponse : ProtocolMessageAbs
{
    public string? Name { get; set; }
    public byte[]? Data { get; set; }
}
