/*
 * Runs the client's TCP layer and login flow against a loopback TcpListener, with each test acting
 * as the server by reading and writing frames through NetManager's own ReadFrame and WriteFrame.
 * Events the network side posts to ThreadPool.MainLoop are drained and dispatched by Pump, so
 * their handlers update the shared ClientDataManager before the assertions run. Every test starts
 * with an empty MainLoop and ends with the connection closed, the listener stopped, LoginStatus
 * reset and Login.bin deleted, because the managers are singletons shared by all tests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Assets._scripts.Proto;
using Xunit;

/// <summary>
/// Tests in this collection never run in parallel; SerialTests also joins "Net" because it shares
/// UINetManager and MainLoop with these tests.
/// </summary>
[CollectionDefinition("Net", DisableParallelization = true)]
public class NetCollection { }

/// <summary>
/// The net layer and login against a loopback listener that the test plays as the server.
/// </summary>
[Collection("Net")]
public class NetTests : IDisposable
{
    /// <summary>
    /// Port 0 lets the OS pick a free port, which the constructor reads back from LocalEndpoint.
    /// </summary>
    private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly ClientDataManager m_data = ClientDataManager.Instance;

    public NetTests()
    {
        m_listener.Start();
        // Points the client's configuration at this listener so that UILoginManager.Login connects
        // here.
        ConfigManager.Instance.serverIP = "127.0.0.1";
        ConfigManager.Instance.serverPort = ((IPEndPoint)m_listener.LocalEndpoint).Port;
        // Drains events left over from earlier tests so that Pump sees only events this test
        // causes.
        while (ThreadPool.MainLoop.GetEvent() != null) { }
    }

    public void Dispose()
    {
        // Closes the client side before stopping the listener; a successful login writes
        // Login.bin, so it is deleted here to keep tests independent.
        UINetManager.Instance.Close();
        m_listener.Stop();
        m_data.LoginStatus = 0;
        File.Delete("./Login.bin");
    }

    /// <summary>
    /// Pumps MainLoop as GameManager does until an event matches.
    /// </summary>
    private static T Pump<T>(Func<T, bool> match = null) where T : BaseEvent
    {
        // Five-second deadline; events that do not match are still dispatched and then dropped.
        DateTime end = DateTime.Now.AddSeconds(5);
        while (DateTime.Now < end)
        {
            BaseEvent ev = ThreadPool.MainLoop.GetEvent();
            if (ev == null)
            {
                Thread.Sleep(10);
                continue;
            }
            // Dispatches the event before testing it, so handlers run as they would in the game;
            // this is why m_data already holds the synced values when the test checks it.
            ThreadPool.MainLoop.SendEvent(ev);
            if (ev is T t && (match == null || match(t)))
            {
                return t;
            }
        }
        // The exception message is the awaited event type, for example "UILoginStatusEvent".
        throw new TimeoutException(typeof(T).Name);
    }

    private static void Send(Stream s, int id, object proto)
    {
        // A byte[] goes out unchanged, which lets a test send a raw JSON body; any other object is
        // serialised as a struct.
        byte[] data = proto as byte[] ?? ProtoManager.StructToBytes(proto);
        NetManager.WriteFrame(s, id, data, data.Length);
    }

    private static RecvProtoEvent Read(Stream s)
    {
        ProtoHeader header;
        // Blocks until one whole frame arrives on the server side, then decodes it by its header's
        // proto id.
        byte[] body = NetManager.ReadFrame(s, out header);
        return NetManager.Decode(header, body);
    }

    /// <summary>
    /// Logs in as seat 3; the listener answers with the given result. Returns the server side.
    /// </summary>
    private NetworkStream Login(enumLoginRep result, out UILoginStatusEvent status)
    {
        // Login opens the connection itself, so AcceptTcpClient on the next line returns once the
        // client has connected.
        UILoginManager.Instance.Login(3, "RED3");
        NetworkStream server = m_listener.AcceptTcpClient().GetStream();
        var req = (ClientLoginReq)Read(server).proto;
        Assert.Equal(((byte)3, "RED3"), (req.seat, req.name));
        // Ack with robotId 3, teamId 0 and userId 46; Login_AckResultSetsStatus checks these
        // values against ClientDataManager on success.
        Send(server, ProtoDef.LoginClientAck, new ClientLoginAck { result = (int)result, robotId = 3, teamId = 0, userId = 46 });
        status = Pump<UILoginStatusEvent>();
        return server;
    }

    [Fact]
    public void Frames_RoundTripThroughReaderAndSender()
    {
        NetManager net = UINetManager.Instance;
        Assert.True(net.Connect("127.0.0.1", ConfigManager.Instance.serverPort));
        NetworkStream server = m_listener.AcceptTcpClient().GetStream();

        // Transfer protos go to the redundancy loop, so MainLoop sees only the hit and the sync.
        Send(server, ProtoDef.ClientTransferRobotProto32, new ClientTransferRobotProto32 { robot_protodata = new byte[32], robot_protodata_len = 5 });
        Send(server, ProtoDef.HitNotify, new HitNotify { robot_id = 103, hit_type = 6 });
        // Sets GameProgressStatus to 5 and robot 103's curHP to 77, checked after the sync event
        // has been dispatched.
        Send(server, ProtoDef.ClientDataSync, Encoding.UTF8.GetBytes("{\"GameProgressStatus\":5,\"robotsData\":{\"103\":{\"curHP\":77}}}"));
        var hit = Pump<RecvProtoEvent>();
        Assert.Equal(ProtoDef.HitNotify, hit.id);
        Assert.Equal(((byte)103, (byte)6), (((HitNotify)hit.proto).robot_id, ((HitNotify)hit.proto).hit_type));
        Assert.Equal(ProtoDef.ClientDataSync, Pump<RecvProtoEvent>().id);
        Assert.Equal(5, m_data.GameProgressStatus);
        Assert.Equal(77, m_data.robotsData[103].curHP);

        // Only robotid[1] (102) and the scalar fields are compared on the way back.
        var mark = new MapClickInfoNotify { teamid = 1, robotid = new byte[] { 101, 102, 0, 0, 0, 0, 0 }, map_x = 12.5f, ascii = (byte)'C' };
        net.SendProto(ProtoDef.MapClickInfo, ProtoManager.StructToBytes(mark));
        // Reads the frame the client sent, as the server would, so the struct has travelled
        // through both serialisation and framing.
        var back = (MapClickInfoNotify)Read(server).proto;
        Assert.Equal((1, (byte)102, 12.5f, (byte)'C'), (back.teamid, back.robotid[1], back.map_x, back.ascii));
    }

    [Theory]
    [InlineData(enumLoginRep.Succeed, "登录成功", 1)]
    [InlineData(enumLoginRep.Refused, "服务器拒绝", 0)]
    [InlineData(enumLoginRep.RoleExist, "登录角色已存在", 0)]
    [InlineData((enumLoginRep)9, "未知错误", 0)]
    public void Login_AckResultSetsStatus(enumLoginRep result, string msg, int loginStatus)
    {
        UILoginStatusEvent status;
        // The server stream is not used by this test; only the resulting status matters.
        Login(result, out status);
        Assert.Equal(msg, status.msg);
        Assert.Equal(loginStatus, m_data.LoginStatus);
        if (loginStatus == 1)
        {
            // On success rdata is the same object as robotsData entry 3, not a copy, and Login.bin
            // holds the single seat byte 3.
            Assert.Same(m_data.robotsData[3], m_data.rdata);
            Assert.Equal((0, 46), (m_data.ClientTeamID, m_data.ClientUserID));
            Assert.Equal(new byte[] { 3 }, File.ReadAllBytes("./Login.bin"));
        }
    }

    [Fact]
    public void Login_NoServer_ReportsTcpFailure()
    {
        // With the listener stopped, the connection is refused and login reports a TCP failure.
        m_listener.Stop();
        UILoginManager.Instance.Login(3, "RED3");
        Assert.Equal("TCP连接失败", Pump<UILoginStatusEvent>().msg);
        Assert.Equal(0, m_data.LoginStatus);
    }

    [Fact]
    public void Logout_Manual_TellsServerThenResets()
    {
        UILoginStatusEvent status;
        NetworkStream server = Login(enumLoginRep.Succeed, out status);
        // Manual is cleared again once logout completes, as the last assertion checks.
        UILoginManager.Instance.Manual = true;
        UILoginManager.Instance.Logout();
        Assert.Equal((byte)3, ((ClientLogoutReq)Read(server).proto).seat);
        // The SpinUntil result is not asserted; the LoginStatus check that follows fails if logout
        // never finished.
        SpinWait.SpinUntil(() => !m_data.isLogouting, 5000);
        Assert.Equal(0, m_data.LoginStatus);
        Assert.False(UILoginManager.Instance.Manual);
    }

    [Fact]
    public void ServerDrop_LogsOut()
    {
        UILoginStatusEvent status;
        NetworkStream server = Login(enumLoginRep.Succeed, out status);
        // Closing the server's socket makes the client see the connection drop and log out without
        // a request.
        server.Socket.Close();
        Assert.True(SpinWait.SpinUntil(() => m_data.LoginStatus == 0 && !m_data.isLogouting, 5000));
    }
}
