/*
 * Serializes an IMUMessage as six CBOR single-precision floats in the order AX, AY, AZ, WX, WY, WZ
 * and reads them back in the same order. There are no keys, so values are matched only by their
 * position.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;

public class IMUMessageConverter : ProtocolMessageConverterAbs<IMUMessage>
{
    public override IMUMessage Read(ref CborReader reader)
    {
        return new IMUMessage
        {
            AX = reader.ReadSingle(),
            AY = reader.ReadSingle(),
            AZ = reader.ReadSingle(),
            WX = reader.ReadSingle(),
            WY = reader.ReadSingle(),
            WZ = reader.ReadSingle(),
        };
    }

    public override void Write(ref CborWriter writer, IMUMessage value)
    {
        writer.WriteSingle(value.AX);
        writer.WriteSingle(value.AY);
        writer.WriteSingle(value.AZ);
        writer.WriteSingle(value.WX);
        writer.WriteSingle(value.WY);
        writer.WriteSingle(value.WZ);
    }
}
