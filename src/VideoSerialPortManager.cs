/// <summary>
/// 图传串口连接管理类, 与 SerialPortManager 相同的模式; 状态由 VideoSerialPortThread 报告.
/// </summary>
public class VideoSerialPortManager
{
    private static VideoSerialPortManager m_Ins;
    /// <summary>
    /// Written only by the status handler on MainLoop. It stays false until the first Connected
    /// message arrives.
    /// </summary>
    private bool m_isConnected;

    public bool IsConnected
    {
        get { return m_isConnected; }
    }

    private VideoSerialPortManager()
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, "VideoSerialPortManager");
        m_isConnected = false;
        //侦听更改串口状态
        ThreadPool.MainLoop.AddEvent<UpdateVideoSerialPortStatusEvent>((int)EventID_Client2Client.EVENT_UPDATE_VIDEOSERIAL_STATUS, OnUpdatePortStatus);
    }

    public static VideoSerialPortManager Instance
    {
        get
        {
            if (m_Ins == null)
            {
                // The first access creates the instance, and the constructor registers the status
                // listener on MainLoop.
                m_Ins = new VideoSerialPortManager();
            }
            return m_Ins;
        }
    }

    private void OnUpdatePortStatus(UpdateVideoSerialPortStatusEvent ev)
    {
        // Matching is by prefix: "Connected : COM3" sets true, while "Disconnected : COM3" and
        // "OpenFailed: COM3" set false.
        m_isConnected = ev.msg.StartsWith("Connected");
        Debuger.Log(DebugLogEnum.GAMESERVICE, "图传串口 " + ev.msg);
    }
}
