/*
 * Runs the video module's serial link on its own event loop. On each pass the thread checks for a
 * port change at most once a second. It then either dispatches one queued send event or, when the
 * queue is empty, reads into m_cache and extracts the complete V1 frames. Custom-data frames go to
 * the redundancy uplink loop and link-status frames update ClientDataManager. Outgoing frames are
 * built by BuildFrame with a shared rising sequence number. Port changes go through PostStatus to
 * both MainLoop and CCSPortLoop.
 */
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// 图传串口线程: 每秒查找并打开图传模块串口, 把下行数据按 V1 帧 (与 CCSPortThread.SendVideoProto 相同)
/// 写给模块, 读取模块的 V1 帧: 自定义数据交给冗余上行线程, 链路状态写入 ClientDataManager.
/// </summary>
public class VideoSerialPortThread : WorkerThread
{
    //V1 地址: 客户端 (与 SendVideoProto 的发送者相同) 和图传模块
    public const byte CLIENT_TYPE = 10, CLIENT_ID = 4, VTM_TYPE = 2, VTM_ID = 1;

    SerialPort m_curPort;
    /// <summary>
    /// The receive buffer. m_len counts valid bytes from index 0, and ParseFrame shifts consumed
    /// bytes out so a partial frame waits at the front.
    /// </summary>
    byte[] m_cache = new byte[10240];
    int m_len;
    /// <summary>
    /// Shared by all outgoing frames. As a ushort it wraps from 65535 to 0.
    /// </summary>
    ushort m_seq;
    //最近一次要求的自动IP开关, 串口打开时发给模块
    bool m_autoIP;
    /// <summary>
    /// Starts at construction, so the first port lookup happens about a second after the thread
    /// begins.
    /// </summary>
    DateTime m_lastTime = DateTime.Now;

    /// <summary>
    /// -1 表示没有图传模块, 其它值为 COM 口号.
    /// </summary>
    [DllImport("DeviceInfo")]
    public static extern int GetVideoSerialPort();

    public VideoSerialPortThread(EventLoop loop) : base(loop) { }

    protected override void WorkerProc()
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, "Video Serial Port Start");
        // Handlers are registered before the loop starts, so the first dispatched event already
        // has a handler.
        m_loop.AddEvent<VideoSendSerialProtoEvent>((int)EventID_Client2Client.EVENT_SEND_VIDEOSERIAL, OnSendProto);
        m_loop.AddEvent<SendOpenAutoIPEvent>((int)EventID_Client2Client.EVENT_OPEN_AUTOIP, OnOpenAutoIP);
        m_loop.AddEvent<SendOpenNDISaverEvent>((int)EventID_Client2Client.EVENT_OPEN_NDISAVER, OnOpenNDISaver);
        while (true)
        {
            try
            {
                OnTimeTick();
                // Only one event is handled per pass, and reading happens only when the queue is
                // empty, so a steady stream of send events delays reading.
                BaseEvent ev = m_loop.GetEvent();
                if (ev == null)
                {
                    OnDataReceive();
                    // With a 30 ms read timeout, a pass with no incoming bytes waits longer than
                    // this sleep.
                    Thread.Sleep(1);
                    continue;
                }
                if (ev.id == (int)NetEventID.QUIT_THREAD)
                {
                    ClosePort();
                    // QUIT_THREAD closes any open port, which posts a Disconnected status, and
                    // then ends the loop.
                    break;
                }
                m_loop.SendEvent(ev);
            }
            catch (Exception e)
            {
                // Any exception from a tick or a handler is logged, and the loop continues.
                Debuger.LogError(DebugLogEnum.GAMESERVICE, e.Message);
            }
        }
        Debuger.Log(DebugLogEnum.GAMESERVICE, "Video PortThread Exit");
    }

    private void OnTimeTick()
    {
        DateTime now = DateTime.Now;
        // Elapsed real time is compared, so ticks are at least a second apart however often the
        // loop runs.
        if ((now - m_lastTime).TotalMilliseconds > 1000)
        {
            m_lastTime = now;
            // Only the appearance or disappearance of a module acts. While a port is open, any
            // value other than -1 leaves it alone. Example: 5 opens "COM5".
            int port = GetVideoSerialPort();
            if (m_curPort != null && port == -1)
            {
                ClosePort();
            }
            else if (m_curPort == null && port != -1)
            {
                OpenPort("COM" + port);
            }
        }
    }

    private void OpenPort(string portname)
    {
        try
        {
            m_curPort = new SerialPort(portname);
            m_curPort.BaudRate = 921600;
            m_curPort.DataBits = 8;
            m_curPort.Parity = Parity.None;
            m_curPort.StopBits = StopBits.One;
            // The 30 ms timeouts keep Read and Write from holding up the loop, and OnDataReceive
            // treats a read timeout as no data.
            m_curPort.ReadTimeout = 30;
            m_curPort.WriteTimeout = 30;
            m_curPort.Open();
            // Clears bytes left from an earlier port, so old partial frames are never joined to
            // new data.
            m_len = 0;
            PostStatus("Connected : " + portname);
            // Replays an auto-IP request that is still on, and NDI saving when NDIConfig enables
            // it, to the newly opened port. Off states are not sent here.
            if (m_autoIP)
            {
                SendCmd(Video2019ProtoIDConvertor.AUTO_IP, 1);
            }
            if (NDIConfig.Instance.enableSaver == 1)
            {
                SendCmd(Video2019ProtoIDConvertor.NDI_SAVER, 1);
            }
        }
        catch (Exception e)
        {
            Debuger.Log(DebugLogEnum.GAMESERVICE, e.Message);
            // A port that was created but failed to open is disposed, and m_curPort is left null
            // so the next tick tries again.
            if (m_curPort != null)
            {
                m_curPort.Dispose();
            }
            m_curPort = null;
            PostStatus("OpenFailed: " + portname);
        }
    }

    private void ClosePort()
    {
        if (m_curPort == null)
        {
            return;
        }
        string name = m_curPort.PortName;
        try
        {
            m_curPort.Close();
            m_curPort.Dispose();
        }
        catch { }
        m_curPort = null;
        PostStatus("Disconnected : " + name);
    }

    //状态给管理器 (主线程), 串口给自定义控制器线程 (转发用)
    private void PostStatus(string msg)
    {
        // After ClosePort or a failed open, m_curPort is already null, so receivers get a null
        // port with those messages.
        UpdateVideoSerialPortStatusEvent ev = new UpdateVideoSerialPortStatusEvent(msg, m_curPort);
        ThreadPool.MainLoop.PostEvent(ev);
        ThreadPool.CCSPortLoop.PostEvent(ev);
    }

    private void OnSendProto(VideoSendSerialProtoEvent ev)
    {
        // The server protocol id is converted to a V1 command, and the frame is addressed from the
        // client to the module.
        CmdId cmd = Video2019ProtoIDConvertor.GetVideoCmdID(ev.protoid);
        // m_seq++ uses the current value and then increments it, so the first frame carries 0.
        Write(BuildFrame(cmd, m_seq++, ev.proto, CLIENT_TYPE, CLIENT_ID, VTM_TYPE, VTM_ID));
    }

    private void OnOpenAutoIP(SendOpenAutoIPEvent ev)
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, "图传自动IP " + (ev.isOpen ? "打开 " : "关闭 ") + ev.path);
        m_autoIP = ev.isOpen;
        // This is sent even when no port is open, in which case Write drops it. The remembered
        // m_autoIP still reaches the module on the next open.
        SendCmd(Video2019ProtoIDConvertor.AUTO_IP, (byte)(ev.isOpen ? 1 : 0));
    }

    private void OnOpenNDISaver(SendOpenNDISaverEvent ev)
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, "图传NDI保存 " + (ev.isOpen ? "打开 " : "关闭 ") + ev.path);
        SendCmd(Video2019ProtoIDConvertor.NDI_SAVER, (byte)(ev.isOpen ? 1 : 0));
    }

    private void SendCmd(ushort cmdid, byte value)
    {
        CmdId cmd = new CmdId { cmd_set = Video2019ProtoIDConvertor.CMD_SET, cmd_id = cmdid };
        // The one-byte body is 1 for on and 0 for off.
        Write(BuildFrame(cmd, m_seq++, new byte[] { value }, CLIENT_TYPE, CLIENT_ID, VTM_TYPE, VTM_ID));
    }

    //没有打开的串口时丢弃, 写失败关闭串口 (下个周期重新打开)
    private void Write(byte[] package)
    {
        try
        {
            if (m_curPort != null && m_curPort.IsOpen)
            {
                // A write that fails or times out lands in the catch and closes the port, and the
                // frame is lost.
                m_curPort.Write(package, 0, package.Length);
            }
        }
        catch (Exception e)
        {
            ClosePort();
        }
    }

    private void OnDataReceive()
    {
        if (m_curPort == null || !m_curPort.IsOpen)
        {
            return;
        }
        try
        {
            // Reads into the free tail of m_cache, whose size is the cache length minus m_len.
            int readlen = m_curPort.Read(m_cache, m_len, m_cache.Length - m_len);
            m_len += readlen;
        }
        catch (TimeoutException)
        {
            // A timeout means nothing arrived within 30 ms. Buffered bytes stay for the next pass.
            return;
        }
        catch (Exception e)
        {
            // Any other read error discards the buffered bytes and closes the port. The
            // once-a-second tick reopens it if the module is still present.
            m_len = 0;
            ClosePort();
            return;
        }
        T_V1_HEADER header;
        byte[] body;
        // Loops until no complete frame remains, so several frames read together are all handled
        // in this pass. Frames with other command ids are dropped.
        while (ParseFrame(m_cache, ref m_len, out header, out body))
        {
            if (header.cmd_set_id.Cmd_Id == Video2019ProtoIDConvertor.CUSTOM_DATA)
            {
                RedundancyUpLinkEvent ev = new RedundancyUpLinkEvent();
                ev.data = body;
                ThreadPool.RedundancyUpLinkLoop.PostEvent(ev);
            }
            else if (header.cmd_set_id.Cmd_Id == Video2019ProtoIDConvertor.LINK_STATUS)
            {
                // BytesToStruct zero-fills a short body, so a truncated status frame yields zeros
                // in the missing fields.
                VideoLinkStatus status = (VideoLinkStatus)ProtoManager.BytesToStruct(body, 0, typeof(VideoLinkStatus));
                ClientDataManager data = ClientDataManager.Instance;
                data.tx_connect = status.tx_connect;
                data.current_freq = status.freq;
                data.current_country_code = status.country_code;
                data.current_speed_rate = status.speed_rate;
            }
        }
    }

    /// <summary>
    /// V1 帧: 头 (crc8 校验 sof), 数据, 整包 CRC16 (低字节在前). Length 为整帧字节数.
    /// </summary>
    public static byte[] BuildFrame(CmdId cmd, ushort seq, byte[] data, byte sendType, byte sendId, byte recvType, byte recvId)
    {
        // The frame is the header, then the data, then 2 CRC16 bytes. With an H-byte header and 5
        // data bytes, the frame is H + 7 bytes.
        int structsize = Marshal.SizeOf(typeof(T_V1_HEADER));
        int sendlen = data == null ? 0 : data.Length;
        byte[] package = new byte[structsize + sendlen + 2];
        T_V1_HEADER header = new T_V1_HEADER();
        header.sof.flag = 0x55;
        header.sof.v1.Length = (ushort)package.Length;
        header.sof.v1.Version = 1;
        header.sender.Moudle_Type = sendType;
        header.sender.Moudle_Id = sendId;
        header.receiver.Moudle_Type = recvType;
        header.receiver.Moudle_Id = recvId;
        header.cmd_type.Cmd_Ack = 2;
        header.cmd_set_id.Cmd_Set = cmd.cmd_set;
        header.cmd_set_id.Cmd_Id = cmd.cmd_id;
        header.seqnum = seq;
        // The CRC8 covers only the serialized sof. The whole header is serialized again after crc8
        // is set so that the copied bytes include it.
        byte[] sof = ProtoManager.StructToBytes(header.sof);
        header.crc8 = CRCCheck_VideoSerialPort.GetCRC8(sof, sof.Length);
        Array.Copy(ProtoManager.StructToBytes(header), package, structsize);
        if (sendlen > 0)
        {
            Array.Copy(data, 0, package, structsize, sendlen);
        }
        // The CRC16 covers everything before its own two bytes, header and data, and is stored low
        // byte first.
        ushort crc = CRCCheck_VideoSerialPort.GetCRC16(package, structsize + sendlen);
        package[structsize + sendlen] = (byte)crc;
        package[structsize + sendlen + 1] = (byte)(crc >> 8);
        return package;
    }

    /// <summary>
    /// 从 cache 开头取出一个完整且校验正确的 V1 帧并移出; 0x55 之前的杂字节和头校验失败的字节逐个丢弃,
    /// 整包校验失败的帧按其长度丢弃. 数据不够一帧时返回 false, 留待下次读取.
    /// </summary>
    public static bool ParseFrame(byte[] cache, ref int len, out T_V1_HEADER header, out byte[] body)
    {
        int structsize = Marshal.SizeOf(typeof(T_V1_HEADER));
        header = new T_V1_HEADER();
        body = null;
        while (len > 0)
        {
            // A start byte with fewer than 4 bytes buffered cannot be checked yet, so the function
            // waits for more.
            if (cache[0] == 0x55 && len < 4)
            {
                return false;
            }
            // Example: bytes 1 and 2 of 0x1A and 0x04 give 0x041A, and the mask keeps 0x01A = 26.
            int framelen = (cache[1] | (cache[2] << 8)) & 0x3FF;
            // A head needs the 0x55 start byte, a CRC8 over bytes 0..2 that matches byte 3, and a
            // length large enough for the header plus CRC. Anything else is treated as stray data.
            bool head = cache[0] == 0x55 && CRCCheck_VideoSerialPort.GetCRC8(cache, 3) == cache[3] && framelen >= structsize + 2;
            // A valid head whose frame is not fully buffered stays in place, untouched, until more
            // bytes arrive.
            if (head && len < framelen)
            {
                return false;
            }
            // Stray data is dropped one byte at a time to resynchronise on the next 0x55. A valid
            // head drops its whole frame whether or not its CRC16 matches.
            int drop = head ? framelen : 1;
            ushort crc = head ? CRCCheck_VideoSerialPort.GetCRC16(cache, framelen - 2) : (ushort)0;
            bool ok = head && cache[framelen - 2] == (byte)crc && cache[framelen - 1] == (byte)(crc >> 8);
            if (ok)
            {
                // Decoded before the shift below, while the frame still sits at index 0.
                header = (T_V1_HEADER)ProtoManager.BytesToStruct(cache, 0, typeof(T_V1_HEADER));
                body = new byte[framelen - structsize - 2];
                Array.Copy(cache, structsize, body, 0, body.Length);
            }
            else if (head)
            {
                Debuger.LogError(DebugLogEnum.GAMESERVICE, "图传协议整包校验失败...");
            }
            // Remaining bytes move to the front. Example: len 40 with a 26-byte frame leaves 14
            // bytes starting at index 0.
            Array.Copy(cache, drop, cache, 0, len - drop);
            len -= drop;
            if (ok)
            {
                return true;
            }
        }
        // Reached when every buffered byte was discarded, which leaves len at 0.
        return false;
    }
}
