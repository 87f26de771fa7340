/*
 * Message holding a session id, a raw byte payload and a double timestamp.
 */
using Dahomey.Cbor.Attributes;

[CborConverter(typeof(SessionFrameConverter))]
public class SessionFrame : ProtocolMessageAbs
{
    public uint SessionId { get; set; }
    public byte[] Payload { get; set; }
    public double Timestamp { get; set; }
}
