using System.IO.Ports;
using System.Runtime.InteropServices;

using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

// Windows
#if UNITY_EDITOR || UNITY_STANDALONE_WIN || UNITY_ANDROID
public class SerialPortThread : WorkerThread
{
    private SerialPort m_curPort;
    private byte[] m_cache = new byte[1024*10];
    private int m_len;
    private object m_lockCache = new object();
    private ushort m_curSeq;

    private DateTime m_lastTime = DateTime.Now;
    public SerialPortThread(EventLoop loop) : base(loop){}

    [DllImport("DeviceInfo")]
    public static extern int GetBrirerelSerialPort();

    protected override void WorkerProc()
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, "Serial Port Start");
        m_loop.AddEvent((int)LocalNetEventID.OPEN_SERIALPORT, new Action<OpenSerialPortEvent>(OnOpenPort));
        m_loop.AddEvent((int)LocalNetEventID.CLOSE_SERIALPORT, new Action<CloseSerialPortEvent>(OnClosePort));
        m_loop.AddEvent((int)LocalNetEventID.SEND_SERIALPROTO, new Action<SendSerialProtoEvent>(OnSendProto));
        m_loop.AddEvent((int)LocalNetEventID.SEND_RCINPUTSTATUS, new Action<SendRCInputStatusEvent>(OnSendInputStatus));
        BaseEvent baseEvent = null;
        while (true)
        {
            try
            {
                OnTimeTick();
                baseEvent = m_loop.GetEvent();
                if (baseEvent == null)
                {
                    Thread.Sleep(1);
                    continue;
                }
                if (baseEvent.id == (int)NetEventID.QUIT_THREAD)
                {
                    OnQuitThread();
                    break;
                }
                m_loop.SendEvent(baseEvent);
            }
            catch
            {
            }
        }
        Debuger.Log(DebugLogEnum.GAMESERVICE, "PortThread Exit");
    }
    private void OnQuitThread()
    {
        ClosePort();
    }
    private void OnTimeTick()
    {
        DateTime cur = DateTime.Now;
        if ((cur - m_lastTime).TotalMilliseconds > 1000)
        {
            m_lastTime = cur;
            OnCheckDeviceNodes();
        }
    }

    private void OnSendProto(SendSerialProtoEvent ev)
    {
        byte[] protoArray = ev.data;
        SendProto(protoArray);
    }

    private void SendProto(byte[] package)
    {
        try
        {
            if (m_curPort != null && m_curPort.IsOpen)
            {
                m_curPort.Write(package, 0, package.Length);
            }
        }
        catch
        {
            ClosePort();
        }
    }


    private void OnOpenPort(OpenSerialPortEvent ev)
    {
        string portname = ev.portname;
        OpenPort(portname);
    }
    private void OpenPort(string portname)
    {
        if (m_curPort != null)
        {
            ClosePort();
        }
        try
        {
            string name = portname;
            if (int.Parse(portname.Substring(3)) >= 10)
            {
                name = portname;
            }

            m_curPort = new SerialPort(name);
            m_curPort.BaudRate = 921600;
            m_curPort.DataBits = 8;
            m_curPort.Parity = Parity.None;
            m_curPort.StopBits = StopBits.One;
            m_curPort.ReadTimeout = 30;
            m_curPort.WriteTimeout = 30;
            Thread.Sleep(100);
            m_curPort.Open();
            ThreadPool.MainLoop.PostEvent(new UpdateSerialPortStatusEvent("Connected : " + portname));
        }
        catch (System.Exception ex)
        {
            Debuger.Log(DebugLogEnum.GAMESERVICE, ex.Message);
            Debuger.Log(DebugLogEnum.GAMESERVICE, ex.StackTrace);
            if (m_curPort != null)
            {
                m_curPort.Close();
                m_curPort.Dispose();
            }
            m_curPort = null;
            ThreadPool.MainLoop.PostEvent(new UpdateSerialPortStatusEvent("OpenFailed: " + portname));
        }

    }

    private void OnClosePort(CloseSerialPortEvent ev)
    {
        ClosePort();
    }

    public void ClosePort()
    {
        if (m_curPort == null)
        {
            ThreadPool.MainLoop.PostEvent(new UpdateSerialPortStatusEvent("Disconnected : " + "Exception"));
            return;
        }
        string name = "";
        try
        {
            if (m_curPort != null)
            {
                name = m_curPort.PortName;
            }
            if (m_curPort != null && m_curPort.IsOpen)
            {
                m_curPort.Close();
            }
            m_curPort.Dispose();
        }
        catch {}
        m_curPort = null;
        ThreadPool.MainLoop.PostEvent(new UpdateSerialPortStatusEvent("Disconnected : " + name));
    }

    public void OnCheckDeviceNodes()
    {
        int port_num = -1;
        try
        {
            port_num = GetBrirerelSerialPort();
        }catch(System.Exception e)
        {
            port_num = -1;
            Debuger.LogError(DebugLogEnum.GAMESERVICE,e.Message);
        }
        if (m_curPort != null && port_num == -1)
        {
            ClosePort();
            return;
        }
        if (m_curPort == null && port_num != -1)
        {
            OpenPort("COM" + port_num);
        }

    }

    public void OnSendInputStatus(SendRCInputStatusEvent ev)
    {
        var status = ev.input;
        var size_status = Marshal.SizeOf(typeof(Input_Device_Status_RC));
        var size_prefix = Marshal.SizeOf(typeof(Data_Body_Prefix));
        CommonHeader_V1 header = new CommonHeader_V1();
        header.hdr_flag = 0x5A;
        header.length = (byte)(size_prefix+size_status);
        header.protocol_version = 0x01;
        var header_array = ProtoManager.StructToBytes(header);
        header_array[header_array.Length-1] = CRCCheck.GetCRC8(header_array,0, header_array.Length-1);
        
        var data_size = header_array.Length + size_prefix + size_status + 2;
        var array = new byte[data_size];

        Array.Copy(header_array,array,header_array.Length);

        Data_Body_Prefix prefix = new Data_Body_Prefix();
        prefix.cmd_id = (ushort)RecvProtoEventID.INPUT_DEVICE_STATUS_RC;
        prefix.sequence_number = 0;
        var prefix_array = ProtoManager.StructToBytes(prefix);
        Array.Copy(prefix_array,0,array,header_array.Length,prefix_array.Length);
        var status_array = ProtoManager.StructToBytes(status);
        Array.Copy(status_array,0,array,prefix_array.Length+header_array.Length,status_array.Length);
        var crc16 = CRCCheck.GetCRC16(array,0,array.Length-2);
        array[data_size-2] = (byte)(crc16 & 255);
        array[data_size-1] = (byte)(crc16 >> 8 & 255);
        SendProto(array);
    }
}
#endif
