/*
 * Defines the event types for the remote controller serial thread and a main-thread singleton that
 * drives it. Each event passes its EventID_Client2Client value to BaseEvent and also exposes it as
 * a readonly protoid field. SerialPortManager posts open and close requests to PortLoop and keeps
 * IsConnected and CurPortName from UpdateSerialPortStatusEvent messages handled on the main loop.
 * It mirrors CCSPortManager but uses the remote controller loop and event ids.
 */
using System;


/// <summary>
/// 串口通信线程事件
/// </summary>
public class OpenSerialPortEvent : BaseEvent
{
    /// <summary>
    /// Name of the port to open, set by SerialPortManager.OpenPort.
    /// </summary>
    public string portname;
    public readonly int protoid =(int)EventID_Client2Client.EVENT_OPEN_SERIAL;
    public OpenSerialPortEvent()
        : base((int)EventID_Client2Client.EVENT_OPEN_SERIAL)
    {
    }
}

public class CloseSerialPortEvent : BaseEvent
{
    public readonly int protoid = (int)EventID_Client2Client.EVENT_CLOSE_SERIAL;
    public CloseSerialPortEvent()
        : base((int)EventID_Client2Client.EVENT_CLOSE_SERIAL)
    {
    }
}

public class SendSerialProtoEvent : BaseEvent
{
    public byte[] data; //需要发送出去的数据
    public readonly int protoid = (int)EventID_Client2Client.EVENT_SEND_SERIAL;
    public SendSerialProtoEvent()
        : base((int)EventID_Client2Client.EVENT_SEND_SERIAL)
    {
    }
}

public class SendRCInputStatusEvent : BaseEvent
{
    /// <summary>
    /// Input state carried by the event; the parameterless constructor leaves it at its default
    /// value.
    /// </summary>
    public Input_Device_Status_RC input;
    public readonly int protoid = (int)EventID_Client2Client.EVENT_SEND_INPUT_CLIENT2SERVER;
    public SendRCInputStatusEvent()
        : base((int)EventID_Client2Client.EVENT_SEND_INPUT_CLIENT2SERVER)
    {
    }

    public SendRCInputStatusEvent(Input_Device_Status_RC _input)
        : base((int)EventID_Client2Client.EVENT_SEND_INPUT_CLIENT2SERVER)
    {
        input = _input;
    }
}

public class UpdateSerialPortStatusEvent : BaseEvent
{
    /// <summary>
    /// Status text; a value that starts with "Connected" and carries the port name after "Connected
    /// : " marks the port as open.
    /// </summary>
    public string msg;
    public readonly int protoid = (int)EventID_Client2Client.EVENT_UPDATE_SERIAL_STATUS;
    public UpdateSerialPortStatusEvent()
        : base((int)EventID_Client2Client.EVENT_UPDATE_SERIAL_STATUS)
    {
    }

    public UpdateSerialPortStatusEvent(string _msg)
        : base((int)EventID_Client2Client.EVENT_UPDATE_SERIAL_STATUS)
    {
        msg = _msg;
    }
}

/// <summary>
/// 串口连接管理类
/// </summary>
public class SerialPortManager
{
    private static SerialPortManager m_Ins;
    private bool m_isConnected;
    private string m_curPortName;

    public bool IsConnected
    {
        get { return m_isConnected; }
    }

    public string CurPortName
    {
        get { return m_curPortName; }
    }
    /// <summary>
    /// Registers on MainLoop, so status events are only handled once Instance has been read;
    /// ClientManager reads it during Start.
    /// </summary>
    private SerialPortManager()
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, "SerialPortManager");
        m_isConnected = false;
        //侦听更改串口状态
        ThreadPool.MainLoop.AddEvent<UpdateSerialPortStatusEvent>((int)EventID_Client2Client.EVENT_UPDATE_SERIAL_STATUS, OnUpdatePortStatus);
    }

    public static SerialPortManager Instance
    {
        get
        {
            if(m_Ins == null)
            {
                m_Ins = new SerialPortManager();
            }
            return m_Ins;
        }
    }

    public void OpenPort(string portname)
    {
        OpenSerialPortEvent ev = new OpenSerialPortEvent();
        ev.portname = portname;
        ThreadPool.PortLoop.PostEvent(ev);
    }

    public void ClosePort()
    {
        CloseSerialPortEvent ev = new CloseSerialPortEvent();
        ThreadPool.PortLoop.PostEvent(ev);
    }

    private void OnUpdatePortStatus(UpdateSerialPortStatusEvent ev)
    {
        string status = ev.msg;
        if (status.StartsWith("Connected"))
        {
            m_isConnected = true;
            // Removes the 12-character "Connected : " prefix, so "Connected : COM5" gives "COM5";
            // a shorter string starting with "Connected" makes Substring throw.
            m_curPortName = status.Substring("Connected : ".Length);
            Debuger.Log(DebugLogEnum.GAMESERVICE, "遥控器串口打开");
        }
        else
        {
            // Every other status clears both fields.
            m_isConnected = false;
            m_curPortName = "";
        }
    }
}
