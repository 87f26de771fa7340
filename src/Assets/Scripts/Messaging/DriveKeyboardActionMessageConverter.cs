/*
 * Serializes a DriveKeyboardActionMessage as five CBOR booleans in the fixed order Forward,
 * Backward, Left, Right, Reset, and Read consumes them in that order. The values carry no keys, so
 * reordering either method alone would swap flags between sender and receiver.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;

public class DriveKeyboardActionMessageConverter : ProtocolMessageConverterAbs<DriveKeyboardActionMessage>
{
    public override DriveKeyboardActionMessage Read(ref CborReader reader)
    {
        return new DriveKeyboardActionMessage
        {
            Forward = reader.ReadBoolean(),
            Backward = reader.ReadBoolean(),
            Left = reader.ReadBoolean(),
            Right = reader.ReadBoolean(),
            Reset = reader.ReadBoolean()
        };
    }

    public override void Write(ref CborWriter writer, DriveKeyboardActionMessage value)
    {
        writer.WriteBoolean(value.Forward);
        writer.WriteBoolean(value.Backward);
        writer.WriteBoolean(value.Left);
        writer.WriteBoolean(value.Right);
        writer.WriteBoolean(value.Reset);
    }
}
