/*
 * Declares the event objects passed between the main loop, the CCS serial loop, the video serial
 * thread and the redundancy link loops. Each class fixes its event id in the base constructor, so
 * a listener added with AddEvent<T> for that id gets the matching class. Payload fields are public
 * and are filled by the poster before the event is posted.
 */
using System.IO.Ports;

/// <summary>
/// 自定义控制器串口, 图传串口与冗余链路的线程事件
/// </summary>
public class OpenCCSSerialPortEvent : BaseEvent
{
    public string portname;
    public OpenCCSSerialPortEvent() : base((int)EventID_Client2Client.EVENT_OPEN_CCSSERIAL) { }
}

public class CloseCCSSerialPortEvent : BaseEvent
{
    public CloseCCSSerialPortEvent() : base((int)EventID_Client2Client.EVENT_CLOSE_CCSSERIAL) { }
}

public class SendCCSSerialProtoEvent : BaseEvent
{
    public byte[] data; //需要发送出去的数据
    public SendCCSSerialProtoEvent() : base((int)EventID_Client2Client.EVENT_SEND_CCSSERIAL) { }
}

public class UpdateCCSSerialProtoEvent : BaseEvent
{
    public string msg;
    public UpdateCCSSerialProtoEvent(string _msg) : base((int)EventID_Client2Client.EVENT_UPDATE_CCSSERIAL_STATUS)
    {
        msg = _msg;
    }
}

/// <summary>
/// 图传串口状态: msg 给 MainLoop 上的 VideoSerialPortManager, videoPort 给 CCSPortThread (断开时为 null).
/// </summary>
public class UpdateVideoSerialPortStatusEvent : BaseEvent
{
    public string msg;
    /// <summary>
    /// This is the port object the video thread itself keeps writing to and reading from, so
    /// receivers share that instance.
    /// </summary>
    public SerialPort videoPort;
    public UpdateVideoSerialPortStatusEvent(string _msg, SerialPort _port) : base((int)EventID_Client2Client.EVENT_UPDATE_VIDEOSERIAL_STATUS)
    {
        msg = _msg;
        videoPort = _port;
    }
}

/// <summary>
/// 经图传串口发出的数据, protoid 为 ProtoDef 中的命令 (由 Video2019ProtoIDConvertor 转成 V1 命令).
/// </summary>
public class VideoSendSerialProtoEvent : BaseEvent
{
    /// <summary>
    /// protoid is fixed at construction. proto is set afterwards and may stay null, which
    /// BuildFrame treats as an empty body.
    /// </summary>
    public readonly int protoid;
    public byte[] proto;
    public VideoSendSerialProtoEvent(int _protoid) : base((int)EventID_Client2Client.EVENT_SEND_VIDEOSERIAL)
    {
        protoid = _protoid;
    }
}

//图传模块自动IP开关
public class SendOpenAutoIPEvent : BaseEvent
{
    /// <summary>
    /// VideoSerialPortThread remembers isOpen and resends it when the port reopens. path is only
    /// logged there.
    /// </summary>
    public bool isOpen;
    public string path;
    public SendOpenAutoIPEvent() : base((int)EventID_Client2Client.EVENT_OPEN_AUTOIP) { }
}

//图传模块NDI视频保存开关
public class SendOpenNDISaverEvent : BaseEvent
{
    /// <summary>
    /// Unlike the auto-IP flag, this isOpen is not remembered. A reopened port gets NDI saving only
    /// from NDIConfig.Instance.enableSaver.
    /// </summary>
    public bool isOpen;
    public string path;
    public SendOpenNDISaverEvent() : base((int)EventID_Client2Client.EVENT_OPEN_NDISAVER) { }
}

//需经图传下发给机器人的数据 (编码后发出)
public class RedundancyDownLinkEvent : BaseEvent
{
    public byte[] data;
    public RedundancyDownLinkEvent() : base((int)LocalNetEventID.REDU_DOWN_PROTO_REQ) { }
}

//图传收到的机器人数据 (解码后发给服务器)
public class RedundancyUpLinkEvent : BaseEvent
{
    /// <summary>
    /// VideoSerialPortThread fills data with the body of each received V1 frame whose command id is
    /// CUSTOM_DATA.
    /// </summary>
    public byte[] data;
    public RedundancyUpLinkEvent() : base((int)LocalNetEventID.REDU_UP_PROTO_REQ) { }
}
