using Dahomey.Cbor.Attributes;

[CborConverter(typeof(EmptyMessageConverter))]
public class EmptyMessage : ProtocolMessageAbs
{
    /// <summary>
    /// Initialized so the dummy field always has a value to encode, even right after construction.
    /// </summary>
    public string _ { get; set; } = "";

    public EmptyMessage()
    {
        // Method intentionally left empty.
    }

    // For Cbor serializability purposes, EmptyMessage **MUST** have at least one field.
    // To honor the spec asking for default={} on empty payloads, we assume a dummy '_' field
    // that is encoded upon serializing but discarded upon deserializating.
}
