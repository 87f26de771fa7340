/*
 * Encodes a NetworkJoin positionally as Id (string), Role (32-bit integer), Key (string) and
 * Location (string). Read consumes the same four items in the same order, so both methods must
 * change together.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;

public class NetworkJoinConverter : ProtocolMessageConverterAbs<NetworkJoin>
{
    public override NetworkJoin Read(ref CborReader reader)
    {
        return new NetworkJoin
        {
            Id = reader.ReadString(),
            Role = reader.ReadInt32(),
            Key = reader.ReadString(),
            Location = reader.ReadString()
        };
    }

    public override void Write(ref CborWriter writer, NetworkJoin value)
    {
        writer.WriteString(value.Id);
        writer.WriteInt32(value.Role);
        writer.WriteString(value.Key);
        writer.WriteString(value.Location);
    }
}
