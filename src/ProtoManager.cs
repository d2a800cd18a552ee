/*
 * Converts protocol bodies to and from bytes through the interop marshaller, so the wire layout
 * follows each type's StructLayout and MarshalAs attributes. StructToBytes copies through
 * unmanaged memory and always frees it in finally. BytesToStruct pins a zero-padded copy, so short
 * input never makes the marshaller read past the array.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// 协议体与字节的互转 (按结构体的内存布局).
/// </summary>
public static class ProtoManager
{
    public static byte[] StructToBytes(object obj)
    {
        int size = Marshal.SizeOf(obj.GetType());
        byte[] bytes = new byte[size];
        IntPtr ptr = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.StructureToPtr(obj, ptr, false);
            Marshal.Copy(ptr, bytes, 0, size);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
        return bytes;
    }

    /// <summary>
    /// 从 offset 起读出一个 type; 剩下的字节不够时缺的部分按 0.
    /// </summary>
    public static object BytesToStruct(byte[] bytes, int offset, Type type)
    {
        byte[] buf = new byte[Marshal.SizeOf(type)];
        // Example: reading a 6-byte type at offset 2 of a 5-byte array copies 3 bytes and leaves
        // the last 3 zero. An offset past the end makes the count negative, and Array.Copy throws.
        Array.Copy(bytes, offset, buf, 0, Math.Min(buf.Length, bytes.Length - offset));
        GCHandle handle = GCHandle.Alloc(buf, GCHandleType.Pinned);
        try
        {
            return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), type);
        }
        finally
        {
            handle.Free();
        }
    }

    /// <summary>
    /// 取 value 从 firstBit 起的 bitCount 位, 如 (0xF123, 12, 4) 为 0xF.
    /// </summary>
    public static int GetBitValueFromUInt16(UInt16 value, int firstBit, int bitCount)
    {
        // The value is shifted right so that firstBit lands on bit 0, then masked with bitCount
        // ones. For (0xF123, 12, 4), the shift gives 0xF and the mask 0xF keeps it.
        return (value >> firstBit) & ((1 << bitCount) - 1);
    }
}
