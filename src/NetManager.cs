/*
 * Owns one TCP connection and a background reader thread. Connect replaces any previous connection
 * and starts ReadProc on the new stream. SendProto writes whole frames under m_lock, so sends from
 * different threads do not interleave. ReadProc reads, decodes and posts frames until the stream
 * ends or fails, then raises OnDisconnected unless Close caused the end. Close marks the shutdown,
 * closes the socket to unblock the reader and waits for it. UINetManager is the shared instance
 * that also applies ClientDataSync JSON to ClientDataManager on the main loop.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Assets._scripts.Proto;
using Newtonsoft.Json;

/// <summary>
/// 到服务器的 TCP 连接. 一帧 = ProtoHeader (协议 id, 长度) + 协议体. 读线程把每帧转成 ProtoDef
/// 对应的类型, 以 RecvProtoEvent 投到 MainLoop (机器人透传协议投到 RedundancyDownLinkLoop).
/// </summary>
public class NetManager
{
    private TcpClient m_client;
    private NetworkStream m_stream;
    private Thread m_reader;
    private readonly object m_lock = new object();
    private volatile bool m_closing;
    /// <summary>
    /// 服务器断开连接时 (不是 Close 断的) 在读线程上调用.
    /// </summary>
    public Action OnDisconnected;

    public bool Connect(string ip, int port)
    {
        // Closing first joins any old reader, so only one reader thread runs, and m_closing can be
        // reset below without re-enabling the old reader's disconnect report.
        Close();
        TcpClient client = new TcpClient();
        try
        {
            // Waits at most 3000 ms. A timeout is turned into an exception so both kinds of
            // failure share the cleanup below. Connection errors arrive wrapped, and
            // GetBaseException unwraps them for the log.
            if (!client.ConnectAsync(ip, port).Wait(3000))
            {
                throw new TimeoutException();
            }
        }
        catch (Exception e)
        {
            client.Dispose();
            Debuger.Log(DebugLogEnum.GAMESERVICE, string.Format("连接服务器 {0}:{1} 失败: {2}", ip, port, e.GetBaseException().Message));
            return false;
        }
        lock (m_lock)
        {
            m_closing = false;
            m_client = client;
            m_stream = client.GetStream();
            m_reader = new Thread(ReadProc) { IsBackground = true, Name = "NetReader" };
            // The stream is passed in rather than read from m_stream, because Close sets that
            // field to null while the reader may still be running.
            m_reader.Start(m_stream);
        }
        Debuger.Log(DebugLogEnum.GAMESERVICE, string.Format("已连接服务器 {0}:{1}", ip, port));
        return true;
    }

    public void Close()
    {
        Thread reader;
        lock (m_lock)
        {
            // This is set before the socket is closed, so the reader's resulting exception or end
            // of stream is not reported as a server disconnect.
            m_closing = true;
            if (m_client != null)
            {
                m_client.Close();
            }
            m_client = null;
            m_stream = null;
            reader = m_reader;
            m_reader = null;
        }
        // Join happens outside the lock so that sends are not held up. The current-thread check
        // lets OnDisconnected call Close from the reader without waiting on itself.
        if (reader != null && reader != Thread.CurrentThread)
        {
            reader.Join();
        }
    }

    public void SendProto(int id, byte[] data)
    {
        SendProto(id, data, data.Length);
    }

    /// <summary>
    /// 没连上时丢弃.
    /// </summary>
    public void SendProto(int id, byte[] data, int len)
    {
        lock (m_lock)
        {
            if (m_stream == null)
            {
                return;
            }
            try
            {
                WriteFrame(m_stream, id, data, len);
            }
            catch (Exception e)
            {
                Debuger.LogError(DebugLogEnum.GAMESERVICE, "发送协议 " + id + " 失败: " + e.Message);
            }
        }
    }

    private void ReadProc(object stream)
    {
        try
        {
            ProtoHeader header;
            byte[] body;
            while ((body = ReadFrame((Stream)stream, out header)) != null)
            {
                RecvProtoEvent ev = Decode(header, body);
                if (ev == null)
                {
                    Debuger.Warning(DebugLogEnum.GAMESERVICE, "未知协议 " + header.protoId);
                    // The unknown frame's body has already been read in full, so skipping it
                    // leaves the stream positioned at the next header.
                    continue;
                }
                (ProtoDef.IsRobotTransfer(ev.id) ? ThreadPool.RedundancyDownLinkLoop : ThreadPool.MainLoop).PostEvent(ev);
            }
        }
        catch (Exception e)
        {
            if (!m_closing)
            {
                Debuger.Log(DebugLogEnum.GAMESERVICE, "读取服务器数据出错: " + e.Message);
            }
        }
        // This point is reached after both a clean end and an error. In either case, only a
        // disconnect that Close did not start reaches the callback.
        if (!m_closing)
        {
            Debuger.Log(DebugLogEnum.GAMESERVICE, "服务器断开了连接");
            if (OnDisconnected != null)
            {
                OnDisconnected();
            }
        }
    }

    /// <summary>
    /// 按 ProtoDef 的类型转出协议体; 不认识的 id 返回 null.
    /// </summary>
    public static RecvProtoEvent Decode(ProtoHeader header, byte[] body)
    {
        Type type = ProtoDef.GetProtoType(header.protoId);
        if (type == null)
        {
            return null;
        }
        RecvProtoEvent ev = new RecvProtoEvent(header.protoId);
        ev.header = header;
        // String-typed protocols, such as the JSON sync, are read as UTF-8 text; every other type
        // is laid out from the bytes as a struct.
        ev.proto = type == typeof(string) ? Encoding.UTF8.GetString(body) : ProtoManager.BytesToStruct(body, 0, type);
        return ev;
    }

    public static void WriteFrame(Stream stream, int id, byte[] data, int len)
    {
        // The id is narrowed to 16 bits, and the length written is len, not data.Length, so
        // callers can send a prefix of a larger buffer.
        byte[] head = ProtoManager.StructToBytes(new ProtoHeader { protoId = (UInt16)id, len = (UInt32)len });
        // Header and body are copied into one buffer and sent in a single Write call.
        byte[] frame = new byte[head.Length + len];
        head.CopyTo(frame, 0);
        Array.Copy(data, 0, frame, head.Length, len);
        stream.Write(frame, 0, frame.Length);
    }

    /// <summary>
    /// 读一帧, 返回协议体; 连接关闭时返回 null.
    /// </summary>
    public static byte[] ReadFrame(Stream stream, out ProtoHeader header)
    {
        header = default(ProtoHeader);
        // The header size comes from the marshalled struct layout, so it must match the header the
        // server sends.
        byte[] head = ReadExactly(stream, Marshal.SizeOf(typeof(ProtoHeader)));
        if (head == null)
        {
            return null;
        }
        header = (ProtoHeader)ProtoManager.BytesToStruct(head, 0, typeof(ProtoHeader));
        // A zero-length body comes back as an empty array, not null, so an empty frame does not
        // stop the reader.
        return ReadExactly(stream, (int)header.len);
    }

    private static byte[] ReadExactly(Stream stream, int count)
    {
        byte[] buf = new byte[count];
        int got = 0;
        while (got < count)
        {
            int n = stream.Read(buf, got, count - got);
            // Read returning 0 means the peer closed the connection; any partly read frame is
            // discarded and reported as end of stream.
            if (n <= 0)
            {
                return null;
            }
            got += n;
        }
        return buf;
    }
}

/// <summary>
/// 客户端与裁判系统服务器的连接 (GameManager 启动时创建).
/// </summary>
public class UINetManager : NetManager
{
    private static UINetManager m_ins;
    public static UINetManager Instance
    {
        get
        {
            if (m_ins == null)
            {
                m_ins = new UINetManager();
            }
            return m_ins;
        }
    }

    private UINetManager()
    {
        // Registered once, when the shared instance is created. The handler runs on the main loop
        // because ReadProc posts non-transfer protocols there.
        ThreadPool.MainLoop.AddEvent<RecvProtoEvent>(ProtoDef.ClientDataSync, OnClientDataSync);
    }

    /// <summary>
    /// 同步协议的 JSON 填进 ClientDataManager (在主线程上, 与界面读数据不冲突).
    /// </summary>
    private void OnClientDataSync(RecvProtoEvent ev)
    {
        // Populates the existing singleton rather than creating a new object. The
        // SyncArrayConverter fields and the preallocated nested objects receive the values, and
        // keys absent from the JSON keep their old values.
        JsonConvert.PopulateObject((string)ev.proto, ClientDataManager.Instance);
    }

    /// <summary>
    /// 线程池退出时断开连接, 读线程随之结束.
    /// </summary>
    public static void Shutdown()
    {
        // Does nothing if the instance was never created, so shutting down does not build a
        // connection object just to close it.
        if (m_ins != null)
        {
            m_ins.Close();
        }
    }
}
