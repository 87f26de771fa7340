/*
 * Encodes a FrameFreezeRequestMessage as a text string (Key) followed by a boolean (Frozen). Read
 * expects exactly that order, so both methods must change together if a field is added.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;

public class FrameFreezeRequestMessageConverter : ProtocolMessageConverterAbs<FrameFreezeRequestMessage>
{
    public override FrameFreezeRequestMessage Read(ref CborReader reader)
    {
        return new FrameFreezeRequestMessage
        {
            Key = reader.ReadString(),
            Frozen = reader.ReadBoolean(),
        };
    }

    public override void Write(ref CborWriter writer, FrameFreezeRequestMessage value)
    {
        writer.WriteString(value.Key);
        writer.WriteBoolean(value.Frozen);
    }
}
