/// <summary>
/// Every event carries an integer id, which EventLoop uses as the index of its handler slot;
/// received protos carry their header and payload as plain objects.
/// </summary>
public abstract class BaseEvent
{
    public readonly int id;
    public BaseEvent(int _id) { id = _id; }
}

public class QuitAllThreadEvent : BaseEvent
{
    public readonly int protoid = 1000;
    public QuitAllThreadEvent() : base((int)NetEventID.QUIT_THREAD) { }
}

public class RecvProtoEvent : BaseEvent
{
    public object header, proto;

    public RecvProtoEvent(int _protoid) : base(_protoid) { }
}
