/*
 * Defines the NetworkJoined message, an id plus a list of endpoints, and its CBOR converter. Write
 * emits the id, then a definite-length array in which each endpoint is first serialized on its own
 * and stored as a byte string. Read takes the id, then lets ReadArray call
 * NetworkEndpointListConverter once per item. That converter decodes each byte string back into a
 * NetworkEndpoint and appends it to the list passed by reference.
 */
using System.Collections.Generic;
using Dahomey.Cbor;
using Dahomey.Cbor.Attributes;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;

[CborConverter(typeof(NetworkJoinedConverter))]
public class NetworkJoined : ProtocolMessageAbs
{
    public string Id { get; set; }
    public List<NetworkEndpoint> Endpoints { get; set; } = new List<NetworkEndpoint>();
}

public class NetworkJoinedConverter : ProtocolMessageConverterAbs<NetworkJoined>
{
    public override NetworkJoined Read(ref CborReader reader)
    {
        List<NetworkEndpoint> endpoints = new();
        var read_endpoint = new NetworkEndpointListConverter();
        string id = reader.ReadString();
        reader.ReadArray(read_endpoint, ref endpoints);

        return new NetworkJoined
        {
            Id = id,
            Endpoints = endpoints,
        };
    }

    public override void Write(ref CborWriter writer, NetworkJoined value)
    {
        writer.WriteString(value.Id);
        writer.WriteBeginArray(value.Endpoints.Count);
        foreach (var endpoint in value.Endpoints)
        {
            writer.WriteByteString(endpoint.Serialize<NetworkEndpoint>());
        }

        writer.WriteEndArray(value.Endpoints.Count);
    }
}

public class NetworkEndpointListConverter : ICborArrayReader<List<NetworkEndpoint>>
{
    /// <summary>
    /// The declared array size is ignored; the list simply grows as items are appended.
    /// </summary>
    public void ReadBeginArray(int size, ref List<NetworkEndpoint> context)
    {
        return;
    }

    public void ReadArrayItem(ref CborReader reader, ref List<NetworkEndpoint> context)
    {
        context.Add(Cbor.Deserialize<NetworkEndpoint>(reader.ReadByteString().ToArray()));
    }
}
