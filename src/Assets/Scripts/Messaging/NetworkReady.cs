/*
 * Ready message with an id, an integer role and a key.
 */
using Dahomey.Cbor.Attributes;

[CborConverter(typeof(NetworkReadyConverter))]
public class NetworkReady : ProtocolMessageAbs
{
    public string Id {get; set;}
    public int Role {get; set;}
    public string Key {get; set;}
}
