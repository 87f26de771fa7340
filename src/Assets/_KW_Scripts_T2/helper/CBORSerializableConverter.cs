/*
 * CBOR encoding helpers built on Dahomey.Cbor. CBORSerializable gives message classes byte-array
 * serialization and typed deserialization. CBORSerializableConverterAbs lets a subclass implement
 * only typed Read and Write, while the untyped and length-mode interface members forward to them.
 * Vector3Converter and ColorConverter map Unity vectors and colors to fixed-length arrays of
 * single-precision floats, using an index field to know which component each successive item
 * belongs to.
 */
using System;
using System.Buffers;
using UnityEngine;
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization.Converters;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters.Mappings;
using Dahomey.Cbor.ObjectModel;
using Dahomey.Cbor.Attributes;
using Dahomey.Cbor.Util;


public abstract class CBORSerializable
{
    public byte[] Serialize<T>() where T : CBORSerializable
    {
        using (var buffer = new ByteBufferWriter())
        {
            IBufferWriter<byte> writer = buffer;
            // Serialization goes through the static type T; the cast throws InvalidCastException
            // if this instance is not a T.
            Cbor.Serialize((T) this, ref writer);
            // The written bytes are copied into a new array before the using block disposes the
            // buffer.
            return buffer.WrittenSpan.ToArray();
        }
    }

    public byte[] Serialize()
    {
        using (var buffer = new ByteBufferWriter())
        {
            // GetType() makes the runtime subclass, not CBORSerializable, choose the mapping, so a
            // call through a base reference still writes derived members.
            Cbor.Serialize(this, GetType(), buffer);
            return buffer.WrittenSpan.ToArray();
        }
    }

    public CBORSerializable Deserialize<T>(byte[] data) where T : CBORSerializable
    {
        try
        {
            // The lookup only checks for a converter registered for this instance's runtime type;
            // a missing one is logged as critical, but decoding still proceeds.
            CborOptions.Default.Registry.ConverterRegistry.Lookup(GetType());
        }
        catch (CborException) {
            AppConsole.LogCritical(
                "No Converter found for class " + GetType().Name + ", incoming "
                    + "messages of such type will not be decoded. Things will definitely "
                    + "not work as expected."
            );
        }
        // A new T is built from data; this instance is not filled in.
        return Cbor.Deserialize<T>(data);
    }
}


public abstract class CBORSerializableConverterAbs<T> : ICborConverter<T>
{
    public abstract T Read(ref CborReader reader);
    public abstract void Write(ref CborWriter writer, T value);

    object ICborConverter.Read(ref CborReader reader)
    {
        return Read(ref reader);
    }
    /// <summary>
    /// lengthMode is ignored; output always follows the subclass's own typed Write.
    /// </summary>
    public void Write(ref CborWriter writer, T value, LengthMode lengthMode)
    {
        this.Write(ref writer, value);
    }

    public void Write(ref CborWriter writer, object value)
    {
        T val;
        if (value is T)
        {
            val = (T) value;
        }
        else
        {
            // A null value also lands here, where value.GetType() throws NullReferenceException
            // before this message is built.
            throw new Exception("You cannot convert object of type '"
                + value.GetType().Name + "' to type "
                + (typeof(T).Name)
            );
        }
        this.Write(ref writer, val);
    }
}

public class Vector3Converter : ICborArrayReader<Vector3>, ICborArrayWriter<Vector3>
{
    private ushort index;

    public void ReadBeginArray(int size, ref Vector3 context)
    {
        // A size other than 3 is logged, but reading continues: missing items leave components
        // unchanged, and extra items are read and discarded.
        if (size != 3)
        {
            AppConsole.LogError(String.Format("Trying to decode a list of {0} elements into a Vector3 ", size)
                + $"object. The object will be truncated, but this is wrong"
            );
        }
    }

    public void ReadArrayItem(ref CborReader reader, ref Vector3 context)
    {
        var value = reader.ReadSingle();
        // index maps successive items to x, y and z in turn; from 3 on, no case matches.
        switch (index)
        {
            case 0: context.x = value; break;
            case 1: context.y = value; break;
            case 2: context.z = value; break;
        }
        index++;
    }

    public int GetArraySize(ref Vector3 context)
    {
        return 3;
    }

    public bool WriteArrayItem(ref CborWriter writer, ref Vector3 context)
    {
        switch (index)
        {
            case 0: writer.WriteSingle(context.x); break;
            case 1: writer.WriteSingle(context.y); break;
            case 2: writer.WriteSingle(context.z); break;
        }
        index++;
        // Returns true while components remain, that is after x and after y, and false once z has
        // been written.
        return index < 3;
    }
}

public class ColorConverter : ICborArrayReader<Color>, ICborArrayWriter<Color>
{
    private ushort index;

    public void ReadBeginArray(int size, ref Color context)
    {
        // Only more than four items is reported; three items decode as RGB and leave a at its
        // prior value.
        if (size > 4)
        {
            AppConsole.LogError(String.Format("Trying to decode a list of {0} elements into a Color ", size)
                + $"object. This cannot be done."
            );
        }
    }

    public void ReadArrayItem(ref CborReader reader, ref Color context)
    {
        var value = reader.ReadSingle();
        switch (index)
        {
            case 0: context.r = value; break;
            case 1: context.g = value; break;
            case 2: context.b = value; break;
            case 3: context.a = value; break;
        }
        index++;
    }

    public int GetArraySize(ref Color context)
    {
        return 4;
    }

    public bool WriteArrayItem(ref CborWriter writer, ref Color context)
    {
        switch (index)
        {
            case 0: writer.WriteSingle(context.r); break;
            case 1: writer.WriteSingle(context.g); break;
            case 2: writer.WriteSingle(context.b); break;
            case 3: writer.WriteSingle(context.a); break;
        }
        index++;
        // Returns false once a has been written, so all four channels are emitted when index
        // starts at 0.
        return index < 4;
    }
}
