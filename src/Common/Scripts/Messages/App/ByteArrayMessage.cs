/*
 * Wraps a raw byte array as a protocol message, with a custom converter that encodes it in CBOR as
 * one byte string.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Attributes;
using Dahomey.Cbor.Serialization;

[CborConverter(typeof(ByteArrayMessageConverter))]
public class ByteArrayMessage : ProtocolMessageAbs
{
    public byte[] Value { get; set; }
}

public class ByteArrayMessageConverter : ProtocolMessageConverterAbs<ByteArrayMessage>
{
    public override ByteArrayMessage Read(ref CborReader reader)
    {
        // ToArray copies the decoded span into a new array.
        return new ByteArrayMessage
        {
            Value                   = reader.ReadByteString().ToArray()
        };
    }

    public override void Write(ref CborWriter writer, ByteArrayMessage value)
    {
        writer.WriteByteString(value.Value);
    }
}
