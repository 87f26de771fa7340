// Stand-in for the Dahomey.Cbor package (not served by any registry here): only the members the Duckiematrix scripts call, written on System.Formats.Cbor.
// A message is the sequence of top-level CBOR items its converter writes (no wrapping array).
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Reflection;
using Dahomey.Cbor.Attributes;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;
using Sfc = System.Formats.Cbor;

namespace Dahomey.Cbor
{
    public enum LengthMode { Default, DefiniteLength, IndefiniteLength }

    public class CborException : Exception
    {
        public CborException(string message) : base(message) { }
        public CborException(string message, Exception inner) : base(message, inner) { }
    }

    public class CborOptions
    {
        public static CborOptions Default { get; } = new CborOptions();
        public CborRegistry Registry { get; } = new CborRegistry();
    }

    public static class Cbor
    {
        public static void Serialize<T>(T value, ref IBufferWriter<byte> writer)
        {
            Serialize(value, typeof(T), writer);
        }

        public static void Serialize(object value, Type inputType, IBufferWriter<byte> writer)
        {
            if (inputType == null) throw new ArgumentNullException(nameof(inputType));
            if (writer == null) throw new ArgumentNullException(nameof(writer));
            // A converter comes only from a CborConverterAttribute on the type itself, and a type
            // without one throws CborException here. Dahomey.Cbor instead builds converters on its
            // own for primitives, strings, collections and plain objects.
            ICborConverter converter = CborOptions.Default.Registry.ConverterRegistry.Lookup(inputType);
            var cw = new CborWriter();
            converter.Write(ref cw, value);
            cw.CopyTo(writer);
        }

        public static T Deserialize<T>(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            ICborConverter converter = CborOptions.Default.Registry.ConverterRegistry.Lookup(typeof(T));
            var cr = new CborReader(data);
            try
            {
                return (T)converter.Read(ref cr);
            }
            catch (Exception e) when (e is Sfc.CborContentException || e is InvalidOperationException || e is OverflowException)
            {
                throw new CborException($"Cannot decode {typeof(T).Name}: {e.Message}", e);
            }
        }
    }
}

namespace Dahomey.Cbor.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public class CborConverterAttribute : Attribute
    {
        public CborConverterAttribute(Type converterType) { ConverterType = converterType; }
        public Type ConverterType { get; }
    }
}

namespace Dahomey.Cbor.Serialization
{
    public class CborRegistry
    {
        public CborConverterRegistry ConverterRegistry { get; } = new CborConverterRegistry();
    }

    public class CborConverterRegistry
    {
        private readonly ConcurrentDictionary<Type, ICborConverter> _cache = new ConcurrentDictionary<Type, ICborConverter>();

        public ICborConverter Lookup(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return _cache.GetOrAdd(type, Create);
        }

        private static ICborConverter Create(Type type)
        {
            var attribute = type.GetCustomAttribute<CborConverterAttribute>(inherit: false);
            if (attribute?.ConverterType == null)
                throw new CborException($"No converter registered for type {type.FullName}");
            if (Activator.CreateInstance(attribute.ConverterType) is ICborConverter converter)
                return converter;
            throw new CborException($"{attribute.ConverterType.FullName} (converter of {type.FullName}) does not implement ICborConverter");
        }
    }

    public class CborWriter
    {
        private readonly Sfc.CborWriter _w = new Sfc.CborWriter(
            Sfc.CborConformanceMode.Lax, convertIndefiniteLengthEncodings: false, allowMultipleRootLevelValues: true);

        internal CborWriter() { }

        internal void CopyTo(IBufferWriter<byte> output)
        {
            int size = _w.BytesWritten;
            if (size == 0) return;
            _w.Encode(output.GetSpan(size));
            output.Advance(size);
        }

        public void WriteString(string value)
        {
            if (value == null) _w.WriteNull(); else _w.WriteTextString(value);
        }

        public void WriteBoolean(bool value) => _w.WriteBoolean(value);
        public void WriteSingle(float value) => _w.WriteSingle(value);
        public void WriteDouble(double value) => _w.WriteDouble(value);
        public void WriteInt32(int value) => _w.WriteInt32(value);
        public void WriteUInt32(uint value) => _w.WriteUInt32(value);

        public void WriteByteString(byte[] value)
        {
            if (value == null) _w.WriteNull(); else _w.WriteByteString(value);
        }

        public void WriteByteString(ReadOnlySpan<byte> value) => _w.WriteByteString(value);

        /// <summary>size &lt; 0 starts an indefinite-length array.</summary>
        public void WriteBeginArray(int size) => _w.WriteStartArray(size < 0 ? (int?)null : size);

        public void WriteEndArray(int size) => _w.WriteEndArray();
    }

    public class CborReader
    {
        private readonly Sfc.CborReader _r;

        internal CborReader(ReadOnlyMemory<byte> data)
        {
            _r = new Sfc.CborReader(data, Sfc.CborConformanceMode.Lax, allowMultipleRootLevelValues: true);
        }

        private bool TryReadNull()
        {
            if (_r.PeekState() != Sfc.CborReaderState.Null) return false;
            _r.ReadNull();
            return true;
        }

        public string ReadString() => TryReadNull() ? null : _r.ReadTextString();

        public ReadOnlySpan<byte> ReadByteString() => TryReadNull() ? ReadOnlySpan<byte>.Empty : _r.ReadByteString();

        public bool ReadBoolean() => _r.ReadBoolean();
        public int ReadInt32() => _r.ReadInt32();
        public uint ReadUInt32() => _r.ReadUInt32();
        public float ReadSingle() => (float)ReadDouble();

        public double ReadDouble()
        {
            switch (_r.PeekState())
            {
                case Sfc.CborReaderState.HalfPrecisionFloat: return (double)_r.ReadHalf();
                case Sfc.CborReaderState.SinglePrecisionFloat: return _r.ReadSingle();
                case Sfc.CborReaderState.UnsignedInteger: return _r.ReadUInt64();
                case Sfc.CborReaderState.NegativeInteger: return -1.0 - _r.ReadCborNegativeIntegerRepresentation();
                default: return _r.ReadDouble();
            }
        }

        /// <summary>Reads a definite or indefinite array; size is -1 for an indefinite one.</summary>
        public void ReadArray<TC>(ICborArrayReader<TC> arrayReader, ref TC context)
        {
            int? size = _r.ReadStartArray();
            arrayReader.ReadBeginArray(size ?? -1, ref context);
            CborReader self = this;
            while (_r.PeekState() != Sfc.CborReaderState.EndArray)
            {
                int before = _r.BytesRemaining;
                arrayReader.ReadArrayItem(ref self, ref context);
                if (_r.BytesRemaining == before)
                    throw new CborException("Array item reader did not consume any item");
            }
            _r.ReadEndArray();
        }
    }
}

namespace Dahomey.Cbor.Serialization.Converters
{
    public interface ICborConverter
    {
        object Read(ref CborReader reader);
        void Write(ref CborWriter writer, object value);
    }

    public interface ICborConverter<T> : ICborConverter
    {
        new T Read(ref CborReader reader);
        void Write(ref CborWriter writer, T value, LengthMode lengthMode);
    }

    public interface ICborArrayReader<TC>
    {
        void ReadBeginArray(int size, ref TC context);
        void ReadArrayItem(ref CborReader reader, ref TC context);
    }

    public interface ICborArrayWriter<TC>
    {
        int GetArraySize(ref TC context);
        bool WriteArrayItem(ref CborWriter writer, ref TC context);
    }
}

namespace Dahomey.Cbor.Serialization.Converters.Mappings
{
    internal static class NamespacePlaceholder { }
}

namespace Dahomey.Cbor.ObjectModel
{
    internal static class NamespacePlaceholder { }
}

namespace Dahomey.Cbor.Util
{
    public sealed class ByteBufferWriter : IBufferWriter<byte>, IDisposable
    {
        private ArrayBufferWriter<byte> _buffer = new ArrayBufferWriter<byte>();

        public ReadOnlySpan<byte> WrittenSpan => Buffer.WrittenSpan;

        public void Advance(int count) => Buffer.Advance(count);
        public Memory<byte> GetMemory(int sizeHint = 0) => Buffer.GetMemory(sizeHint);
        public Span<byte> GetSpan(int sizeHint = 0) => Buffer.GetSpan(sizeHint);
        public void Dispose() => _buffer = null;

        private ArrayBufferWriter<byte> Buffer => _buffer ?? throw new ObjectDisposedException(nameof(ByteBufferWriter));
    }
}
