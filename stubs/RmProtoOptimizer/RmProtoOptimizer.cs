// Replacement of the outside link codec (own code, same static calls): the encoder packs the queued
// messages into pieces of at most 350 bytes, the decoder puts the pieces back together and gives out
// each message whole. A piece holds records [total u16][offset u16][size u16][size bytes]; a message
// longer than the room left in a piece goes on in the next piece. A lost piece drops its message, and
// so does a message longer than the 350-byte buffer that RedundancyUpLinkThread gives decode_out.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public static class RmProtoOptimizer
{
    public const int MaxPiece = 350;
    const int MaxOut = 350;          //decode_out 的缓冲区大小 (RedundancyUpLinkThread 的 buf)
    const int RecordHead = 6;

    class Codec
    {
        public Queue<byte[]> pending = new Queue<byte[]>();  //待编码的消息
        public int sentOfFirst;                              //pending 队首已发出的字节数
        public byte[] partial;                               //正在拼接的消息
        public int filled;
        public Queue<byte[]> done = new Queue<byte[]>();     //已解出的消息
    }

    static Codec Of(IntPtr desc)
    {
        return (Codec)GCHandle.FromIntPtr(desc).Target;
    }

    //编码和解码共用一个描述符
    public static IntPtr rm_proto_optim_encode_init()
    {
        return GCHandle.ToIntPtr(GCHandle.Alloc(new Codec()));
    }

    public static void rm_proto_optim_encode_in(IntPtr desc, byte[] data, UInt16 len, UInt64 time_us)
    {
        byte[] msg = new byte[len];
        Array.Copy(data, msg, len);
        Of(desc).pending.Enqueue(msg);
    }

    //写出一片 (至多 350 字节) 到 buf, 返回其长度; 没有待发数据时返回 0
    public static int rm_proto_optim_encode_out(IntPtr desc, IntPtr buf, UInt64 time_us)
    {
        Codec c = Of(desc);
        byte[] piece = new byte[MaxPiece];
        int pos = 0;
        while (c.pending.Count > 0 && MaxPiece - pos > RecordHead)
        {
            byte[] msg = c.pending.Peek();
            int size = Math.Min(msg.Length - c.sentOfFirst, MaxPiece - pos - RecordHead);
            BitConverter.TryWriteBytes(new Span<byte>(piece, pos, 2), (ushort)msg.Length);
            BitConverter.TryWriteBytes(new Span<byte>(piece, pos + 2, 2), (ushort)c.sentOfFirst);
            BitConverter.TryWriteBytes(new Span<byte>(piece, pos + 4, 2), (ushort)size);
            Array.Copy(msg, c.sentOfFirst, piece, pos + RecordHead, size);
            pos += RecordHead + size;
            c.sentOfFirst += size;
            if (c.sentOfFirst == msg.Length)
            {
                c.pending.Dequeue();
                c.sentOfFirst = 0;
            }
        }
        Marshal.Copy(piece, 0, buf, pos);
        return pos;
    }

    public static void rm_proto_optim_decode_in(IntPtr desc, byte[] data, UInt16 len)
    {
        Codec c = Of(desc);
        int pos = 0;
        while (pos + RecordHead <= len)
        {
            int total = BitConverter.ToUInt16(data, pos);
            int offset = BitConverter.ToUInt16(data, pos + 2);
            int size = BitConverter.ToUInt16(data, pos + 4);
            pos += RecordHead;
            if (pos + size > len)
            {
                return;
            }
            if (offset == 0)
            {
                c.partial = new byte[total];
                c.filled = 0;
            }
            if (c.partial != null && c.partial.Length == total && c.filled == offset && offset + size <= total)
            {
                Array.Copy(data, pos, c.partial, offset, size);
                c.filled += size;
                if (c.filled == total)
                {
                    if (total <= MaxOut)
                    {
                        c.done.Enqueue(c.partial);
                    }
                    c.partial = null;
                }
            }
            else
            {
                c.partial = null;
            }
            pos += size;
        }
    }

    //写出一条解出的消息 (至多 MaxOut 字节) 到 buf, 返回其长度; 没有时返回 0
    public static int rm_proto_optim_decode_out(IntPtr desc, IntPtr buf)
    {
        Codec c = Of(desc);
        if (c.done.Count == 0)
        {
            return 0;
        }
        byte[] msg = c.done.Dequeue();
        Marshal.Copy(msg, 0, buf, msg.Length);
        return msg.Length;
    }
}
