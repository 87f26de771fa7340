/*
 * Join message with an id, an integer role, a key and a location string.
 */
using Dahomey.Cbor.Attributes;

[CborConverter(typeof(NetworkJoinConverter))]
public class NetworkJoin : ProtocolMessageAbs
{
    public string Id { get; set; }
    public int Role { get; set; }
    public string Key { get; set; }
    public string Location { get; set; }
}
