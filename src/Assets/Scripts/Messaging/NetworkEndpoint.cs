using Dahomey.Cbor.Attributes;

[CborConverter(typeof(NetworkEndpointConverter))]
public class NetworkEndpoint : ProtocolMessageAbs
{
    public string Type { get; set; }
    public string Protocol { get; set; }
    public string? Hostname { get; set; }
    public int Port { get; set; }

    public static class NetworkEndpointType
    {
        public const string DATA_IN = "data_in";
        public const string DATA_OUT = "data_out";
        public const string CONTROL_IN = "control_in";
        public const string CONTROL_OUT = "control_out";
    }

    public string GetURI()
    {
        string hostname = Hostname ?? App.Settings.engineHostname;
        return $"{Protocol}://{hostname}:{Port}";
    }
}
