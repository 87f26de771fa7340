/*
 * Encodes a NetworkReady positionally as Id (string), Role (32-bit integer) and Key (string). Read
 * must consume exactly this order to match Write.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;

public class NetworkReadyConverter : ProtocolMessageConverterAbs<NetworkReady>
{
    public override NetworkReady Read(ref CborReader reader)
    {
        return new NetworkReady
        {
            Id = reader.ReadString(),
            Role = reader.ReadInt32(),
            Key = reader.ReadString(),
        };
    }

    public override void Write(ref CborWriter writer, NetworkReady value)
    {
        writer.WriteString(value.Id);
        writer.WriteInt32(value.Role);
        writer.WriteString(value.Key);
    }
}
