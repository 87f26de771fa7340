/*
 * Common base for protocol messages; it adds nothing to CBORSerializable.
 */
using Dahomey.Cbor.Serialization;

public abstract class ProtocolMessageAbs : CBORSerializable {}
