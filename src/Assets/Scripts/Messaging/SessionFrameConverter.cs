/*
 * Encodes a SessionFrame as an unsigned 32-bit session id, a byte-string payload and a double
 * timestamp, in that order. Read copies the payload out of the reader into a new array.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;

public class SessionFrameConverter : ProtocolMessageConverterAbs<SessionFrame>
{
    public override SessionFrame Read(ref CborReader reader)
    {
        return new SessionFrame
        {
            SessionId = reader.ReadUInt32(),
            Payload = reader.ReadByteString().ToArray(),
            Timestamp = reader.ReadDouble(),
        };
    }

    public override void Write(ref CborWriter writer, SessionFrame value)
    {
        writer.WriteUInt32(value.SessionId);
        writer.WriteByteString(value.Payload);
        writer.WriteDouble(value.Timestamp);
    }
}
