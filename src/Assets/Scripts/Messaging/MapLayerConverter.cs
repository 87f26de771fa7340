/*
 * Encodes a MapLayer as two CBOR text strings, Name then Content, and reads them in the same
 * order. Write passes both without a null check.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;

public class MapLayerConverter : ProtocolMessageConverterAbs<MapLayer>
{
    public override MapLayer Read(ref CborReader reader)
    {
        return new MapLayer
        {
            Name = reader.ReadString(),
            Content = reader.ReadString(),
        };
    }

    public override void Write(ref CborWriter writer, MapLayer value)
    {
        writer.WriteString(value.Name!);
        writer.WriteString(value.Content!);
    }
}
