/*
 * Two events: one holds a TcpClient and passes 323 to BaseEvent, the other holds a byte array and
 * passes 324, with data left null by the parameterless constructor.
 */
using System.Net.Sockets;

public class StudentPcTcpConnectionEvent : BaseEvent
{
    public TcpClient tcp;

    public StudentPcTcpConnectionEvent() : base(323)
    {
    }
}

public class SendStudentPcProtoEvent : BaseEvent
{
    public byte[] data;
    public SendStudentPcProtoEvent() : base(324)
    {

    }
    public SendStudentPcProtoEvent(byte[] _data) : base(324)
    {
        this.data = _data;
    }
}
