/// <summary>
/// These event types serve the referee network loop, and each fixes its id from LocalNetEventID.
/// SendRefereeRobotProtoEvent keeps its proto id separate from its event id, so a single handler
/// registered for SEND_REFEREE_ROBOT_PROTO receives every robot proto and reads protoid, robot_id
/// and robot_type to tell them apart.
/// </summary>
public class StartListenUDPEvent : BaseEvent
{
    public StartListenUDPEvent():base((int)LocalNetEventID.START_LISTEN_UDP){}
}

public class StopListenUDPEvent : BaseEvent
{
    public StopListenUDPEvent():base((int)LocalNetEventID.STOP_LISTEN_UDP){}
}

public class SendRefereeRobotProtoEvent : BaseEvent
{
    public readonly int protoid;
    public int robot_id, robot_type;
    public object proto;
    public SendRefereeRobotProtoEvent(int _protoid):base((int)LocalNetEventID.SEND_REFEREE_ROBOT_PROTO)
    {
        protoid = _protoid;
    }
}

public class SetServerIPEevent : BaseEvent
{
    public string IpAddress;
    public SetServerIPEevent():base((int)LocalNetEventID.SET_SERVER_IP){}
}

public class SetListenPortEvent : BaseEvent
{
    public int port;
    public SetListenPortEvent():base((int)LocalNetEventID.SET_LISTEN_PORT){}
}
