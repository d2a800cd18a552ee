/*
 * Main-thread singleton that asks the custom controller serial thread to open or close its port by
 * posting events to CCSPortLoop. It keeps IsConnected and CurPortName up to date from the status
 * strings that thread posts back to the main loop.
 */
using System;

/// <summary>
/// 串口连接管理类
/// </summary>
public class CCSPortManager
{
    private static CCSPortManager m_Ins;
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
    /// Registers the status handler on MainLoop, so ThreadPool.MainLoop must exist before Instance
    /// is first read.
    /// </summary>
    private CCSPortManager()
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, "Custom Control Skill PortManager");
        m_isConnected = false;
        //侦听更改串口状态
        ThreadPool.MainLoop.AddEvent<UpdateCCSSerialProtoEvent>((int)EventID_Client2Client.EVENT_UPDATE_CCSSERIAL_STATUS, OnUpdatePortStatus);
    }

    public static CCSPortManager Instance
    {
        get
        {
            if(m_Ins == null)
            {
                m_Ins = new CCSPortManager();
            }
            return m_Ins;
        }
    }

    public void OpenPort(string portname)
    {
        OpenCCSSerialPortEvent ev = new OpenCCSSerialPortEvent();
        ev.portname = portname;
        ThreadPool.CCSPortLoop.PostEvent(ev);
    }

    public void ClosePort()
    {
        CloseCCSSerialPortEvent ev = new CloseCCSSerialPortEvent();
        ThreadPool.CCSPortLoop.PostEvent(ev);
    }

    private void OnUpdatePortStatus(UpdateCCSSerialProtoEvent ev)
    {
        string status = ev.msg;
        // Any status that does not start with "Connected", such as "OpenFailed: COM3" or
        // "Disconnected : COM3", clears both fields.
        if (status.StartsWith("Connected"))
        {
            m_isConnected = true;
            m_curPortName = status.Substring("Connected : ".Length);
            Debuger.Log(DebugLogEnum.GAMESERVICE, "自定义控制器串口打开");
        }
        else
        {
            m_isConnected = false;
            m_curPortName = "";
        }
    }
}
