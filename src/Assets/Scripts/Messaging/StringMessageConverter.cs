/*
 * Encodes a StringMessage as one CBOR text string and reads it back the same way; the string is
 * the whole payload.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;

public class StringMessageConverter : ProtocolMessageConverterAbs<StringMessage>
{
    public override StringMessage Read(ref CborReader reader)
    {
        return new StringMessage
        {
            Value = reader.ReadString()
        };
    }

    public override void Write(ref CborWriter writer, StringMessage value)
    {
        writer.WriteString(value.Value);
    }
}
