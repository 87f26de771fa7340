/*
 * Encodes a FloatMessage as one CBOR single-precision float and reads it back the same way, with
 * no other fields or framing.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;

public class FloatMessageConverter : ProtocolMessageConverterAbs<FloatMessage>
{
    public override FloatMessage Read(ref CborReader reader)
    {
        return new FloatMessage
        {
            Value = reader.ReadSingle()
        };
    }

    public override void Write(ref CborWriter writer, FloatMessage value)
    {
        writer.WriteSingle(value.Value);
    }
}
