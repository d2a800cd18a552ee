/// <summary>
/// Ids of the events that stay inside the client. Every id indexes EventLoop's handler table, so
/// each is below RecvProtoEventID.MAX_ID_NET; the proto ids of ProtoDef lie apart from them.
/// </summary>
public enum NetEventID
{
    QUIT_THREAD = 1000,
}

public enum RecvProtoEventID
{
    //遥控器输入状态 (cmd id of the RC input frame)
    INPUT_DEVICE_STATUS_RC = 0x0304,
    MAX_ID_NET = 3000,
}

/// <summary>
/// The serial and local ids; each one that EventID_Client2Client also names has the same number there.
/// </summary>
public enum LocalNetEventID
{
    OPEN_SERIALPORT = 401,
    CLOSE_SERIALPORT = 402,
    SEND_SERIALPROTO = 403,
    SEND_RCINPUTSTATUS = 404,
    REDU_DOWN_PROTO_REQ = 430,
    REDU_UP_PROTO_REQ = 431,
    SEND_REFEREE_ROBOT_PROTO = 440,
    SET_SERVER_IP = 441,
    SET_LISTEN_PORT = 442,
    START_LISTEN_UDP = 443,
    STOP_LISTEN_UDP = 444,
}

public enum EventID_Client2Client
{
    EVENT_OPEN_SERIAL = LocalNetEventID.OPEN_SERIALPORT,
    EVENT_CLOSE_SERIAL = LocalNetEventID.CLOSE_SERIALPORT,
    EVENT_SEND_SERIAL = LocalNetEventID.SEND_SERIALPROTO,
    EVENT_SEND_INPUT_CLIENT2SERVER = LocalNetEventID.SEND_RCINPUTSTATUS,
    EVENT_UPDATE_SERIAL_STATUS = 405,
    EVENT_OPEN_CCSSERIAL = 406,
    EVENT_CLOSE_CCSSERIAL = 407,
    EVENT_SEND_CCSSERIAL = 408,
    EVENT_UPDATE_CCSSERIAL_STATUS = 409,
    EVENT_UPDATE_VIDEOSERIAL_STATUS = 410,
    EVENT_SEND_VIDEOSERIAL = 411,
    EVENT_OPEN_AUTOIP = 412,
    EVENT_OPEN_NDISAVER = 413,
    EVENT_QUIT_THREAD = NetEventID.QUIT_THREAD,
}
