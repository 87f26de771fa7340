/*
 * Encodes a ContextResponse as a text string (Name) followed by a byte string (Data) and reads
 * them back in that order. Write passes both without a null check.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;

public class ContextResponseConverter : ProtocolMessageConverterAbs<ContextResponse>
{
    public override ContextResponse Read(ref CborReader reader)
    {
        return new ContextResponse
        {
            Name = reader.ReadString(),
            Data = reader.ReadByteString().ToArray()
        };
    }

    public override void Write(ref CborWriter writer, ContextResponse value)
    {
        writer.WriteString(value.Name!);
        writer.WriteByteString(value.Data!);
    }
}
