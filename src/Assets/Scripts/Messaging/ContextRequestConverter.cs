/*
 * Converts a ContextRequest to and from CBOR as one bare text string holding its Id, so Read and
 * Write must keep this single-field layout in step.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;

public class ContextRequestConverter : ProtocolMessageConverterAbs<ContextRequest>
{
    public override ContextRequest Read(ref CborReader reader)
    {
        return new ContextRequest
        {
            Id = reader.ReadString()
        };
    }

    public override void Write(ref CborWriter writer, ContextRequest value)
    {
        writer.WriteString(value.Id);
    }
}
