/*
 * Leave message identified only by its string Id.
 */
using Dahomey.Cbor.Attributes;

[CborConverter(typeof(NetworkLeaveConverter))]
public class NetworkLeave : ProtocolMessageAbs
{
    public string Id { get; set; }
}
