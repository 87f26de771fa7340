/*
 * Encodes a NetworkEndpoint positionally as three text strings (Type, Protocol, Hostname) followed
 * by a 32-bit integer Port, and Read takes them back in that order. Write passes Hostname with no
 * null check.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;

public class NetworkEndpointConverter : ProtocolMessageConverterAbs<NetworkEndpoint>
{
    public override NetworkEndpoint Read(ref CborReader reader)
    {
        return new NetworkEndpoint
        {
            Type = reader.ReadString(),
            Protocol = reader.ReadString(),
            Hostname = reader.ReadString(),
            Port = reader.ReadInt32()
        };
    }

    public override void Write(ref CborWriter writer, NetworkEndpoint value)
    {
        writer.WriteString(value.Type);
        writer.WriteString(value.Protocol);
        writer.WriteString(value.Hostname!);
        writer.WriteInt32(value.Port);
    }
}
