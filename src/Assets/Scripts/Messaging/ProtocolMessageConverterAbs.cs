/*
 * Common base for protocol message converters; it adds nothing to CBORSerializableConverterAbs.
 */
using Dahomey.Cbor.Serialization.Converters;

public abstract class ProtocolMessageConverterAbs<T> : CBORSerializableConverterAbs<T> {}
