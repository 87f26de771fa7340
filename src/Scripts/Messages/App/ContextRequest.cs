/*
 * Declares a protocol message carrying one string Id.
 */
using Dahomey.Cbor;
using Dahomey.Cbor.Attributes;
using Dahomey.Cbor.Serialization;

[CborConverter(typeof(ContextRequestConverter))]
public class ContextRequest : ProtocolMessageAbs
{
    public string Id { get; set; }
}
