/*
 * Message pairing a string Key with a Frozen flag.
 */
using Dahomey.Cbor.Attributes;

[CborConverter(typeof(FrameFreezeRequestMessageConverter))]
public class FrameFreezeRequestMessage : ProtocolMessageAbs
{
    public string Key { get; set; }
    public bool Frozen { get; set; }
}
