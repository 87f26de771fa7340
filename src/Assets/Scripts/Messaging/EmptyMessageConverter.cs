/*
 * Writes an EmptyMessage as one empty CBOR text string; on reading, it consumes one string and
 * discards its value.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;

public class EmptyMessageConverter : ProtocolMessageConverterAbs<EmptyMessage>
{
    public override EmptyMessage Read(ref CborReader reader)
    {
        reader.ReadString();
        return new EmptyMessage();
    }

    public override void Write(ref CborWriter writer, EmptyMessage value)
    {
        writer.WriteString("");
    }
}
