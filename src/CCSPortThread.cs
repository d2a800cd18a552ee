/*
 * Owns the custom controller serial port: it handles open, close and send events from its loop
 * and, when no event is waiting, reads bytes into a shared cache and cuts them into frames. A
 * frame starts with 0xA5 and must pass a CRC8 over its header and a CRC16 over the whole frame.
 * 0x0306 frames become key and mouse input injected through user32, and 0x0302 frames are rebuilt
 * and posted to the redundancy downlink loop. Once a second the thread opens or closes the port to
 * match the native device report, resets rate limits and reports byte counts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// 串口通信线程
/// </summary>

public class CCSPortThread : WorkerThread
{
    /// <summary>
    /// Null while no controller port is open; OpenPort sets it, ClosePort or a failed open clears
    /// it, and every read and write checks it first.
    /// </summary>
    SerialPort m_curPort; //当前接受数据的串口

    #region << 串口无关变量 >>
    //缓存数据的大小戒给CRC16校验算法提供数据来源
    byte[] m_cache = new byte[10240];
    /// <summary>
    /// Guards m_cache and m_len while OnDataReceive appends bytes and SearchPackage parses them.
    /// </summary>
    object m_lockCache = new object();
    /// <summary>
    /// Count of valid bytes at the start of m_cache. Reads append at this offset, and each consumed
    /// frame or skipped byte shifts the rest down and lowers it, so a frame always begins at index
    /// 0.
    /// </summary>
    int m_len = 0;
    /// <summary>
    /// Start of the current one-second window checked by OnTimeTick.
    /// </summary>
    DateTime m_lastTime = DateTime.Now;
    /// <summary>
    /// Number of 0x0306 frames acted on in the current window; SearchPackage stops once it exceeds
    /// 30, and OnTimeTick resets it.
    /// </summary>
    int keybd_Times = 0;

    #endregion

    #region << CCS >>
    /// <summary>
    /// Number of 0x0302 frames forwarded in the current window, limited and reset the same way as
    /// keybd_Times.
    /// </summary>
    int control_Times = 0;
    /// <summary>
    /// Data bytes of accepted 0x0302 and 0x0306 frames in the current window, reported by
    /// SendCustomControlDataLen and then zeroed.
    /// </summary>
    uint recvBytesCnt302 = 0;
    uint recvBytesCnt306 = 0;
    ushort m_curSeq;
    /// <summary>
    /// The index comments give each field's position in the 8-byte 0x0306 data field; mouse_x and
    /// mouse_y share their 16-bit words with the button states, which SearchPackage splits apart.
    /// </summary>
    public struct Input_Device_Status_CCS
    {
        public byte keyboard_value1;//[0]
        public byte keyboard_value2;//[1]
        public ushort mouse_x;//[2][3]
        public ushort mouse_y;//[4][5]
        public byte mouse_leftstate;//[6]
        public byte mouse_rightstate;//[7]
        public ushort reserved; //[8][9]
    }
    /// <summary>
    /// Native lookup of the controller's COM port number; OnCheckDeviceNodes treats -1 as no device
    /// and otherwise opens "COM" plus the number.
    /// </summary>
    [DllImport("DeviceInfo", EntryPoint = "GetCCSSerialPort")]
    public extern static int GetCCSSerialPort();

    /// <summary>
    /// Flag values for mouse_event; only LeftDown, LeftUp, RightDown and RightUp are used here.
    /// </summary>
    [FlagsAttribute]
    public enum MouseEventFlag : uint
    {
        Move = 0x0001,
        LeftDown = 0x0002,
        LeftUp = 0x0004,
        RightDown = 0x0008,
        RightUp = 0x0010,
        MiddleDown = 0x0020,
        MiddleUp = 0x0040,
        XDown = 0x0080,
        XUp = 0x0100,
        Wheel = 0x0800,
        VirtualDesk = 0x4000,
        Absolute = 0x8000
    }
    /// <summary>
    /// SendToClient passes a dwFlags of 0 to press a key and 2 (KEYEVENTF_KEYUP) to release it.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "keybd_event")]
    public static extern void Keybd_event(byte bvk, byte bScan, int dwFlags, int dwExtraInfo);

    [DllImport("user32.dll", EntryPoint = "SetCursorPos")]
    private static extern int SetCursorPos(int x, int y);

    [DllImport("user32.dll", EntryPoint = "mouse_event")]
    private static extern void Mouse_event(MouseEventFlag flags, int dx, int dy, uint data, UIntPtr extraInfo);

    /// <summary>
    /// Virtual-key codes the controller may press; SendToClient turns any other code into 0 so it
    /// never reaches the OS.
    /// </summary>
    Dictionary<int, string> Valid_Kbvalue;
    #endregion

    /// <summary>
    /// Only builds the key whitelist; the port itself is opened later, from the worker thread.
    /// </summary>
    public CCSPortThread(EventLoop loop) : base(loop)
    {
        Valid_Kbvalue = new Dictionary<int, string>();
        Valid_Kbvalue.Add(0xC0, "~");
        Valid_Kbvalue.Add(0x09, "Tab");
        Valid_Kbvalue.Add(0x50, "P");
        Valid_Kbvalue.Add(0x4F, "O");
        Valid_Kbvalue.Add(0x49, "I");
        Valid_Kbvalue.Add(0x55, "U");
        Valid_Kbvalue.Add(0x59, "Y");
        Valid_Kbvalue.Add(0x54, "T");
        Valid_Kbvalue.Add(0x4C, "L");
        Valid_Kbvalue.Add(0x4B, "K");
        Valid_Kbvalue.Add(0x4A, "J");
        Valid_Kbvalue.Add(0x48, "H");
        Valid_Kbvalue.Add(0x4D, "M");
        Valid_Kbvalue.Add(0x4E, "N");
        Valid_Kbvalue.Add(0x31, "1");
        Valid_Kbvalue.Add(0x32, "2");
        Valid_Kbvalue.Add(0x33, "3");
        Valid_Kbvalue.Add(0x7B, "F12");
        Valid_Kbvalue.Add(0x1B, "Esc");
        Valid_Kbvalue.Add(0x51, "Q");
        Valid_Kbvalue.Add(0x57, "W");
        Valid_Kbvalue.Add(0x45, "E");
        Valid_Kbvalue.Add(0x52, "R");
        Valid_Kbvalue.Add(0x41, "A");
        Valid_Kbvalue.Add(0x53, "S");
        Valid_Kbvalue.Add(0x44, "D");
        Valid_Kbvalue.Add(0x46, "F");
        Valid_Kbvalue.Add(0x47, "G");
        Valid_Kbvalue.Add(0x10, "Shift");
        Valid_Kbvalue.Add(0x5A, "Z");
        Valid_Kbvalue.Add(0x58, "X");
        Valid_Kbvalue.Add(0x43, "C");
        Valid_Kbvalue.Add(0x56, "V");
        Valid_Kbvalue.Add(0x42, "B");
        Valid_Kbvalue.Add(0x11, "Ctrl");
    }

    protected override void WorkerProc()
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, "Cuntom Control Serial Port Start");

        // Handlers are registered before the loop starts, so SendEvent below runs them on this
        // worker thread.
        m_loop.AddEvent<OpenCCSSerialPortEvent>((int)EventID_Client2Client.EVENT_OPEN_CCSSERIAL, OnOpenPort);
        m_loop.AddEvent<CloseCCSSerialPortEvent>((int)EventID_Client2Client.EVENT_CLOSE_CCSSERIAL, OnClosePort);
        m_loop.AddEvent<SendCCSSerialProtoEvent>((int)EventID_Client2Client.EVENT_SEND_CCSSERIAL, OnSendProto);

        m_loop.AddEvent<UpdateVideoSerialPortStatusEvent>((int)EventID_Client2Client.EVENT_UPDATE_VIDEOSERIAL_STATUS,OnUpdateVideoSerialPortStatus);

        BaseEvent ev = null;
        while (true)
        {
            // Exceptions from a tick, a handler or a read are swallowed so the thread keeps
            // running.
            try
            {

                // Runs on every pass, so the one-second checks still happen while events keep
                // arriving.
                OnTimeTick();
                ev = m_loop.GetEvent();
                if (ev == null)
                {
                    // Serial data is read only when no event is waiting; each read can block up to
                    // the 30 ms ReadTimeout, and the 1 ms sleep then yields the CPU.
                    OnDataReceive();//调用相应串口各自的数据接收函数
                    Thread.Sleep(1); //get cpu
                    continue;
                }

                // The quit event closes the port, which also releases keys and mouse buttons, and
                // ends the loop; every other event goes to its registered handler.
                if (ev.id == (int)EventID_Client2Client.EVENT_QUIT_THREAD)
                {
                    OnQuitThread();
                    break;
                }
                else
                {
                    m_loop.SendEvent(ev);
                }
            }
            catch (Exception e)
            {
            }
        }
        Debuger.Log(DebugLogEnum.GAMESERVICE, "CCS PortThread Exit");
    }
    /// <summary>
    /// 收取所有Device发送的数据
    /// </summary>
    private void OnDataReceive()
    {
        // Reads at most 1024 bytes per call, appends them to the cache and parses as many whole
        // frames as are buffered.
        try
        {
            lock (m_lockCache)
            {
                if (m_curPort == null)
                    return;

                if (m_curPort.IsOpen == false)
                    return;

                byte[] buffer = new byte[1024];
                // Blocks for up to ReadTimeout and throws TimeoutException if nothing arrives.
                int readlen = m_curPort.Read(buffer, 0, 1024);
                if (readlen == 0)
                    return;

                Array.Copy(buffer, 0, m_cache, m_len, readlen);
                m_len += readlen;
                SearchPackage();
            }
        }
        catch (Exception e)
        {
            // A timeout only means there is no data. Any other error clears the cache and closes
            // the port, after which OnCheckDeviceNodes may reopen it on a later tick.
            if (e.GetType() == typeof(TimeoutException))
            {
                return;  //收取超时数据表示没有数据可以收取
            }
            else if (e.Message.EndsWith("has timed-out."))
            {
                return;
            }
            m_len = 0;
            ClosePort();
        }
    }

    private void OnQuitThread()
    {
        ClosePort();       //关闭串口
    }

    private void OnTimeTick()
    {
        DateTime now = DateTime.Now;
        // Once more than 1000 ms have passed, it re-checks the device, resets the frame limits,
        // reports byte counts if logged in, then zeroes the counters. Because the report comes
        // before the zeroing, each report covers the window just ended.
        if ((now - m_lastTime).TotalMilliseconds > 1000)
        {
            m_lastTime = now;
            OnCheckDeviceNodes();
            keybd_Times = 0;
            control_Times = 0;
            if (ClientDataManager.Instance.LoginStatus == (int)ConnectStatus.Logined)
            {
                SendCustomControlDataLen();
            }

            recvBytesCnt302 = 0;
            recvBytesCnt306 = 0;
        }
    }

    /// <summary>
    /// 向当前选中串口发送协议
    /// </summary>
    /// <param name="ev"></param>
    private void OnSendProto(SendCCSSerialProtoEvent ev)
    {
        byte[] package = ev.data;
        SendProto(package);
    }

    /// <summary>
    /// 向当前选中串口发送协议
    /// </summary>
    /// <param name="package"></param>
    private void SendProto(byte[] package)
    {
        try
        {
            // Writes are skipped while no port is open; a write error closes the port.
            if ((m_curPort != null) &&
                (m_curPort.IsOpen) )
            {
                m_curPort.Write(package, 0, package.Length);
            }
        }
        catch (Exception e)
        {
            ClosePort();
        }
    }

    private void OnOpenPort(OpenCCSSerialPortEvent ev)
    {
        string portname = ev.portname;
        OpenPort(portname);
    }

    private void OpenPort(string portname)
    {
        // Only one port is kept. The old one is closed first, which also posts a Disconnected
        // status and releases keys.
        if (m_curPort != null)
        {
            ClosePort(); //如果有选中的串口关闭之
        }

        try
        {
            string name = portname;
            // Parses the number after "COM", so "COM12" gives 12. A name with no number after its
            // first three characters throws and is reported as OpenFailed.
            if (int.Parse(portname.Substring(3)) >= 10)
            {
                name = portname;
            }
            m_curPort = new SerialPort(name);
            // 115200 baud, 8 data bits, no parity, one stop bit; the 30 ms timeouts keep Read and
            // Write from stalling the worker loop.
            m_curPort.BaudRate = 115200;
            m_curPort.DataBits = 8;
            m_curPort.Parity = Parity.None;
            m_curPort.StopBits = StopBits.One;
			m_curPort.ReadTimeout = 30;
			m_curPort.WriteTimeout = 30;
            Thread.Sleep(100);
            m_curPort.Open();
            // CCSPortManager recovers the port name by removing the 12-character "Connected : "
            // prefix, so "Connected : COM3" gives "COM3".
            ThreadPool.MainLoop.PostEvent(new UpdateCCSSerialProtoEvent("Connected : " + portname));
        }
        catch (Exception e)
        {
            Debuger.Log(DebugLogEnum.GAMESERVICE,e.Message);
            Debuger.Log(DebugLogEnum.GAMESERVICE, e.StackTrace);
            // On failure the half-built port is released and m_curPort is left null, so the next
            // OnCheckDeviceNodes tick tries again if the device is still reported.
            if (m_curPort != null)
            {
                m_curPort.Close();
                m_curPort.Dispose();
            }
            m_curPort = null;
            ThreadPool.MainLoop.PostEvent(new UpdateCCSSerialProtoEvent("OpenFailed: " + portname));
        }
    }

    private void OnClosePort(CloseCCSSerialPortEvent ev)
    {
        ClosePort();
    }

    public void ClosePort()
    {
        // With no port open it still posts a Disconnected status, so both paths give the manager a
        // not-connected status.
        if (m_curPort == null)
        {
            ThreadPool.MainLoop.PostEvent(new UpdateCCSSerialProtoEvent("Disconnected : Exception"));
            return;
        }

        string status = "";
        try
        {
            if (m_curPort != null)
            {
                // The name is read before disposal so the status message can include it.
                status = m_curPort.PortName;
            }
            if ((m_curPort != null) &&
                (m_curPort.IsOpen))
            {
                m_curPort.Close();
            }

            m_curPort.Dispose();
        }
        catch (Exception e)
        {
        }
        // Reached even if Close or Dispose threw, so the field is cleared and the status posted in
        // every case.
        m_curPort = null;
        ThreadPool.MainLoop.PostEvent(new UpdateCCSSerialProtoEvent("Disconnected : " + status));
        // Zeroes the decoded input and runs SendToClient, which releases held keys and, unless
        // bReadUserInput is set, both mouse buttons.
        ClearInputClientInfo();
    }

    public void OnCheckDeviceNodes()
    {
        // Called once a second from OnTimeTick to keep the port in step with the native report:
        // close when the device is gone, open when one appears and none is open. For example, a
        // return of 4 with no open port opens "COM4".
        int port = GetCCSSerialPort();

        if ((m_curPort != null) && (port == -1))
        {
            ClosePort();
            return;
        }

        if ((m_curPort == null) && (port != -1))
        {
            OpenPort("COM" + port);
        }
    }

    /// <summary>
    /// 从当前包体中查找一个包
    /// </summary>
    private void SearchPackage()
    {
        // A frame is the FrameHeader (structsize bytes, first byte 0xA5, last byte a CRC8), a
        // 2-byte command id, header.datalen data bytes and a CRC16 stored low byte first.
        int structsize = Marshal.SizeOf(typeof(FrameHeader));
        while (true)
        {
            if (m_len < 0)
            {
                throw new Exception("SearchPackage m_index < 0");
            }
            if (m_len == 0)
            {
                return;
            }
            // Waits until at least the header and command id are buffered before deciding
            // anything.
            if (m_len < structsize + 2)
            {
                return;
            }
            // Bytes before a start byte are dropped by sliding to the next 0xA5.
            if (m_cache[0] != 0xA5)
            {
                RelocateHeader();
                continue;
            }
            
            FrameHeader header = new FrameHeader();
            //1.搜索包头
            if (SearchHeader(ref header) == false)
            {
                Debuger.LogError(DebugLogEnum.GAMESERVICE, "协议包头校验失败...");
                // A header whose CRC8 fails is treated as a false start. Only the bytes before the
                // next 0xA5 after index 0 are dropped, so a real frame inside them is still found.
                RelocateHeader();
                continue;
            }

            //2.校验整包
            if (m_len < structsize + 2 + header.datalen +2)
            {
				// The whole frame is not buffered yet; parsing resumes once the next read appends
				// more bytes.
				return;
            }

            // Example with a 5-byte header and datalen 8: packagelen = 5+2+8+2 = 17, the CRC16
            // covers bytes 0 to 14, and its low and high bytes must equal bytes 15 and 16.
            int packagelen = structsize + 2 + header.datalen + 2;
            ushort checksum = CRCCheck_StudentSerialPort.GetCRC16(m_cache, structsize + header.datalen + 2);
            if (((ushort)(checksum & 0xFF) == m_cache[structsize + header.datalen + 2])
                && ((ushort)((checksum >> 8) & 0xFF) == m_cache[structsize + header.datalen + 3]))
            {
                // The command id is read from bytes 5 and 6.
                ushort cmdid = BitConverter.ToUInt16(m_cache, 5);
                //透传控制数据类型包(0x0306)
                if (cmdid == 0x0306)
                {
                    // Past 30 accepted frames in this window, the method returns without consuming
                    // the frame. It stays at the front of the cache and is parsed again after
                    // later reads, until OnTimeTick's reset lets it through.
                    if (keybd_Times > 30)
                    {
                        Debuger.Log(DebugLogEnum.GAMESERVICE, "自定义控制器0306收包超频，丢弃多余包！");
                        return;
                    }
                    // A 0x0306 frame must carry exactly 8 data bytes; any other length is cut from
                    // the cache and skipped.
                    if (header.datalen != 8)
                    {
                        Debuger.Log(DebugLogEnum.GAMESERVICE, "自定义控制器0306收包数据长度不为8字节，丢弃！");
                        Array.Copy(m_cache, packagelen, m_cache, 0, m_len - packagelen);
                        m_len -= packagelen;
                        continue;
                    }
                    recvBytesCnt306 += header.datalen;

                    byte[] playcommand = new byte[8];
                    // The data starts after the header and the 2-byte command id.
                    Array.Copy(m_cache, structsize + 2, playcommand, 0, 8);

                    inputClientInfo.keyboard_value1 = playcommand[0];
                    inputClientInfo.keyboard_value2 = playcommand[1];

                    //解析鼠标X轴坐标、Y轴坐标
                    UInt16 mouseData1 = BitConverter.ToUInt16(playcommand, 2);
                    UInt16 mouseData2 = BitConverter.ToUInt16(playcommand, 4);
                    // Each 16-bit word packs a coordinate (bit offset 0, width 12) and a button
                    // state (offset 12, width 4), as passed to ProtoManager.GetBitValueFromUInt16.
                    inputClientInfo.mouse_x = Convert.ToUInt16(ProtoManager.GetBitValueFromUInt16(mouseData1, 0, 12));
                    inputClientInfo.mouse_y = Convert.ToUInt16(ProtoManager.GetBitValueFromUInt16(mouseData2, 0, 12));
                    inputClientInfo.mouse_leftstate = Convert.ToByte(ProtoManager.GetBitValueFromUInt16(mouseData1, 12, 4));
                    inputClientInfo.mouse_rightstate = Convert.ToByte(ProtoManager.GetBitValueFromUInt16(mouseData2, 12, 4));
                    inputClientInfo.reserved = BitConverter.ToUInt16(playcommand, 6);

                    keybd_Times++;
                    // Applies the decoded state to the local keyboard and mouse straight away.
                    SendToClient();
                }
                else if (ClientDataManager.Instance.rdata.robotStatus.connState && cmdid == 0x0302)//自定义控制器指令
                {
                    // 0x0302 frames are handled only while the robot connection state is set;
                    // otherwise they fall through and are consumed unused, like any other command
                    // id.
                    if (control_Times > 30)
                    {
                        Debuger.Log(DebugLogEnum.GAMESERVICE, "自定义控制器0302收包超频，丢弃多余包！");
                        return;
                    }
                    if (header.datalen != 30)
                    {
                        Debuger.Log(DebugLogEnum.GAMESERVICE, "自定义控制器0302收包数据长度不为30字节，丢弃！");
                        Array.Copy(m_cache, packagelen, m_cache, 0, m_len - packagelen);
                        m_len -= packagelen;
                        continue;
                    }
                    recvBytesCnt302 += header.datalen;
                    //装配协议发送
                    //数据(30字节用户数据+2字节CMDID)
                    byte[] package = new byte[structsize + 30 + 4];
                    //头
                    byte[] head = new byte[5];
                    // The frame is rebuilt with a new 5-byte head: the start byte, 30 and 0 in
                    // bytes 1 and 2, the received byte 3, and a CRC8 over the first four bytes.
                    // With a 5-byte FrameHeader the package is 5+30+4 = 39 bytes.
                    head[0] = 0xA5; //起始字节
                    head[1] = 30;  //长度高八位
                    head[2] = 0; //长度低八位
                    head[3] = m_cache[3]; //序列号高八位
                    head[4] = CRCCheck_StudentSerialPort.GetCRC8(head, head.Length - 1); //CRC8

                    Array.Copy(head, 0, package, 0, 5);
                    //数据域
                    Array.Copy(m_cache, 5, package, 5,header.datalen+2);
                    //crc16校验
                    byte[] crc16 = ProtoManager.StructToBytes(CRCCheck_StudentSerialPort.GetCRC16(package, 37));
                    // Bytes 5 to 36 are the command id and the 30 data bytes copied from the
                    // cache; the CRC16 over those first 37 bytes is written at offset 37.
                    Array.Copy(crc16, 0, package, 37, crc16.Length);

                    control_Times++;

                    //通知视频端需转发该帧
                    RedundancyDownLinkEvent ev = new RedundancyDownLinkEvent();
                    ev.data = package;
                    // The rebuilt frame goes to the redundancy downlink thread, not back out of
                    // this port.
                    ThreadPool.RedundancyDownLinkLoop.PostEvent(ev);
                }
            }
            else
            {
                // A frame that fails the CRC16 is still removed by its header length, so parsing
                // moves past it.
                Debuger.LogError(DebugLogEnum.GAMESERVICE, "协议整包校验失败...");
            }

            // Shifts the unread bytes to the front so the next frame starts at index 0.
            Array.Copy(m_cache, packagelen, m_cache, 0, m_len - packagelen);
            m_len -= packagelen;
            continue;
        }
    }

    /// <summary>
    /// 重定位首个0xA5的位置
    /// </summary>
    private void RelocateHeader()
    {
        // Searching starts at index 1 so the current start byte is skipped. For example, cache A5
        // 00 11 A5 moves the second A5 to index 0 and lowers m_len by 3; with no later A5, index
        // reaches m_len and the cache empties.
        int index = 1;
        for (; index < m_len; index++)
        {
            if (m_cache[index] == 0xA5)
            {
                break;
            }
        }
        Array.Copy(m_cache, index, m_cache, 0, m_len - index);
        m_len -= index;
    }

    /// <summary>
    /// 遍历查找协议头
    /// </summary>
    /// <returns></returns>
    private bool SearchHeader(ref FrameHeader header)
    {
        int structsize = Marshal.SizeOf(typeof(FrameHeader));
        if (m_cache[0] != 0xA5)
        {
            return false;
        }

        // The CRC8 covers every header byte except the last, which holds the checksum; only a
        // header that passes is marshalled, so its datalen can be used.
        if (CRCCheck_StudentSerialPort.GetCRC8(m_cache, structsize - 1) == m_cache[structsize - 1])
        {
            header = (FrameHeader)ProtoManager.BytesToStruct(m_cache, 0, typeof(FrameHeader));
            return true;
        }

        return false;
    }

    #region << 串口线程 >>
    /// <summary>
    /// Set from UpdateVideoSerialPortStatusEvent; this class only writes to it.
    /// </summary>
    SerialPort m_videoPort;

    private void OnUpdateVideoSerialPortStatus(UpdateVideoSerialPortStatusEvent ev)
    {
        m_videoPort = ev.videoPort;
    }

    public void SendVideoProto(byte cmd_set,ushort cmdid, ushort seq, byte[] data, ushort sendlen,int recv_type,int recv_id)
    {
        //协议头
        int structsize = Marshal.SizeOf(typeof(T_V1_HEADER));
        //数据域长度=协议头长度+数据长度
        int datalen = structsize + 2;
        // datalen is the full packet length: header, payload and 2 CRC16 bytes, so a 10-byte
        // payload gives structsize+12.
        if(data!=null&& sendlen > 0)
        {
            datalen +=  sendlen;
        }
        byte[] package = new byte[datalen];
        Array.Clear(package, 0, datalen);

        T_V1_HEADER header = new T_V1_HEADER();
        header.sof = new T_V1_SOF_VERSION();//校验部分
        // The header length field holds that full packet length, and the header CRC8 below covers
        // only the serialized sof part.
        header.sof.flag = 0x55;
        header.sof.v1 = new BRIREREL_PRO_VER_LEN_T();
        header.sof.v1.Length = (ushort)datalen;
        header.sof.v1.Version = 1;
        //接收者
        header.receiver = new BRIREREL_PRO_MOUDLE_T();
        header.receiver.Moudle_Type = (byte)recv_type;
        header.receiver.Moudle_Id = (byte)recv_id;
        //发送者
        header.sender = new BRIREREL_PRO_MOUDLE_T();
        header.sender.Moudle_Type = VideoSerialPortThread.CLIENT_TYPE;
        header.sender.Moudle_Id = VideoSerialPortThread.CLIENT_ID;

        header.cmd_type = new BRIREREL_PRO_CMD_TYPE_T();
        header.cmd_type.Cmd_Type = 0;
        header.cmd_type.Cmd_Ack = 2;
        header.cmd_type.Encrypt_Type = 0;

        header.cmd_set_id = new BRIREREL_PRO_CMD_T();//命令帧
        header.cmd_set_id.Cmd_Set = cmd_set;
        header.cmd_set_id.Cmd_Id = cmdid;

        header.seqnum = seq;

        byte[] checkdata = ProtoManager.StructToBytes(header.sof);
        header.crc8 = CRCCheck_VideoSerialPort.GetCRC8(checkdata, checkdata.Length);

        Array.Copy(ProtoManager.StructToBytes(header), package, structsize);

        if(data!=null && sendlen > 0)
        {
            Array.Copy(data, 0, package, structsize,sendlen);
        }

        //整包校验
        byte[] packagecrc = ProtoManager.StructToBytes(CRCCheck_VideoSerialPort.GetCRC16(package, structsize + sendlen));
        // The CRC16 covers the header and payload and is appended directly after them.
        Array.Copy(packagecrc, 0, package, structsize + sendlen, packagecrc.Length);

        SendVideoProto(package);
    }

    /// <summary>
    /// 向当前选中串口发送协议
    /// </summary>
    /// <param name="package"></param>
    private void SendVideoProto(byte[] package)
    {
        try
        {
            // A missing or closed video port is logged; write errors are ignored.
            if ((m_videoPort != null) &&
                (m_videoPort.IsOpen))
            {
                m_videoPort.Write(package, 0, package.Length);
            }else
            {
                Debuger.LogError(DebugLogEnum.GAMESERVICE, "图传串口没有打开");
            }
        }
        catch (Exception e)
        {
        }
    }

    //clear input client info
    public void ClearInputClientInfo()
    {
        // Zeroing the state and calling SendToClient makes the OS see key-ups for any keys still
        // held.
        inputClientInfo.keyboard_value1 = 0;
        inputClientInfo.keyboard_value2 = 0;
        inputClientInfo.mouse_x = 0;
        inputClientInfo.mouse_y = 0;
        inputClientInfo.mouse_leftstate = 0;
        inputClientInfo.mouse_rightstate = 0;
        inputClientInfo.reserved = 0;
        SendToClient(); //clear lastkeyboard_value
    }

    public void SendCustomControlDataLen()
    {
        CustomControlDataLenInfo info = new CustomControlDataLenInfo();
        // The per-second byte counts are sent with the robot id and the remaining game time, cast
        // to ushort.
        info.robotId = ClientDataManager.Instance.rdata.robotID;
        info.recvBPS302 = recvBytesCnt302;
        info.recvBPS306 = recvBytesCnt306;
        info.gameLeftTime = (ushort)(ClientDataManager.Instance.GameCountDownTime);

         byte[] pkt = ProtoManager.StructToBytes(info);
         UINetManager.Instance.SendProto(ProtoDef.CustomControlDataLenInfo, pkt);
    }

    #endregion

    /// <summary>
    /// Last decoded 0x0306 state, shared by SearchPackage, ClearInputClientInfo and SendToClient.
    /// </summary>
    Input_Device_Status_CCS inputClientInfo;
    /// <summary>
    /// Keys pressed by the previous SendToClient call, kept so that keys no longer held can be
    /// released.
    /// </summary>
    byte lastkeyboard_value1;
    byte lastkeyboard_value2;
    public void SendToClient()
    {
        // Codes outside Valid_Kbvalue become 0, which means no key.
        if (!Valid_Kbvalue.ContainsKey(inputClientInfo.keyboard_value1) )
        {
            inputClientInfo.keyboard_value1 = 0;
        }
        if (!Valid_Kbvalue.ContainsKey(inputClientInfo.keyboard_value2) )
        {
            inputClientInfo.keyboard_value2 = 0;
        }
        // A previous key is released only if neither new slot still holds it. For example, with
        // previous W and Shift and new W and 0, Shift gets a key-up and W does not.
        if (lastkeyboard_value1 != inputClientInfo.keyboard_value1
            && lastkeyboard_value1 != inputClientInfo.keyboard_value2)
        {
            Keybd_event(lastkeyboard_value1, 0, 2, 0);
        }
        if (lastkeyboard_value2 != inputClientInfo.keyboard_value1
            && lastkeyboard_value2 != inputClientInfo.keyboard_value2)
        {
            Keybd_event(lastkeyboard_value2, 0, 2, 0);
        }

        // The current keys get a key-down on every call, so a held key keeps being pressed while
        // frames arrive.
        if (inputClientInfo.keyboard_value1 != 0x00)
        {
            Keybd_event(inputClientInfo.keyboard_value1, 0, 0, 0);
        }
        lastkeyboard_value1 = inputClientInfo.keyboard_value1;
        if (inputClientInfo.keyboard_value2 != 0x00)
        {
            Keybd_event(inputClientInfo.keyboard_value2, 0, 0, 0);
        }
        lastkeyboard_value2 = inputClientInfo.keyboard_value2;
        // While bReadUserInput is set, only the keyboard is injected; mouse movement and buttons
        // are skipped.
        if (GameManager.Instance.bReadUserInput)
        {
            return;
        }

        // Coordinates outside 1920 by 1080 skip all mouse output, and 0,0 leaves the cursor where
        // it is.
        if (inputClientInfo.mouse_x < 0 || inputClientInfo.mouse_x > 1920
            || inputClientInfo.mouse_y < 0 || inputClientInfo.mouse_y > 1080)
        {
            return;
        }
        if (inputClientInfo.mouse_x != 0
            || inputClientInfo.mouse_y != 0)
        {
            SetCursorPos(inputClientInfo.mouse_x, inputClientInfo.mouse_y);
        }

        // A button state of 1 sends a down event and any other value an up event, so each call
        // sets both buttons explicitly.
        if (inputClientInfo.mouse_leftstate == 1)
        {
            Mouse_event(MouseEventFlag.LeftDown, 0, 0, 0, UIntPtr.Zero);
        }
        else
        {
            Mouse_event(MouseEventFlag.LeftUp, 0, 0, 0, UIntPtr.Zero);
        }

        if (inputClientInfo.mouse_rightstate == 1)
        {
            Mouse_event(MouseEventFlag.RightDown, 0, 0, 0, UIntPtr.Zero);
        }
        else
        {
            Mouse_event(MouseEventFlag.RightUp, 0,0, 0, UIntPtr.Zero);
        }
    }

}
