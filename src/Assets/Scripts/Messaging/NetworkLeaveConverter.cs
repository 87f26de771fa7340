/*
 * Encodes a NetworkLeave as a single CBOR text string holding its Id and reads it back the same
 * way.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;

public class NetworkLeaveConverter : ProtocolMessageConverterAbs<NetworkLeave>
{
    public override NetworkLeave Read(ref CborReader reader)
    {
        return new NetworkLeave
        {
            Id = reader.ReadString(),
        };
    }

    public override void Write(ref CborWriter writer, NetworkLeave value)
    {
        writer.WriteString(value.Id);
    }
}
