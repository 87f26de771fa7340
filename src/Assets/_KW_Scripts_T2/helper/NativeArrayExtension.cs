/*
 * Copies a NativeArray of structs to a managed byte array and back by viewing the same memory as
 * bytes, so the bytes follow the struct's in-memory layout.
 */
using System;
using System.Collections.Generic;
using System.Buffers;

using Unity.Collections;

public static class NativeArrayExtension
{
    public static byte[] ToRawBytes<T>(this NativeArray<T> arr) where T : struct
    {
        NativeSlice<T> slice = new NativeSlice<T>(arr);
        NativeSlice<byte> byteSlice = slice.SliceConvert<byte>();
        var dst = new byte[byteSlice.Length];
        byteSlice.CopyTo(dst);
        return dst;
    }

    public static void CopyFromRawBytes<T>(
        this NativeArray<T> arr, byte[] bytes
    ) where T : struct
    {
        NativeArray<byte> byteArr = new NativeArray<byte>(bytes, Allocator.Temp);
        NativeSlice<byte> byteSlice = new NativeSlice<byte>(byteArr);
        // The byte count must divide evenly by the size of T, and CopyTo needs exactly arr.Length
        // elements: three ints need 12 bytes.
        NativeSlice<T> slice = byteSlice.SliceConvert<T>();
        slice.CopyTo(arr);
    }
}
