/*
 * Drives client login and logout. Login connects and sends the request on a worker task. The ack
 * arrives on the main loop, where OnLoginAck stores the robot, team and user ids and posts a
 * UILoginStatusEvent for the UI. Logout is also the network disconnect callback; it sends a logout
 * request only when Manual was set, then closes the connection and resets LoginStatus. The ack
 * listener and the disconnect hook are both installed in the private constructor, so Instance must
 * be created before any login.
 */
using System.IO;
using System.Threading.Tasks;
using Assets._scripts.Proto;

/// <summary>
/// 登录结果提示 (id 2503): 登录成功, 服务器拒绝, 登录角色已存在, 未知错误, TCP连接失败.
/// </summary>
public class UILoginStatusEvent : BaseEvent
{
    public string msg;
    public UILoginStatusEvent(string _msg) : base(2503)
    {
        msg = _msg;
    }
}

/// <summary>
/// 登录管理. Login 连接服务器并发登录协议, 登录回包 (主线程) 设置 ClientDataManager 的登录数据;
/// Logout 断开连接, LoginStatus 回到 0. 服务器断开连接时也一样登出.
/// </summary>
public class UILoginManager
{
    private static UILoginManager m_ins;
    public static UILoginManager Instance
    {
        get
        {
            // Created lazily without locking. The first access also registers the ack listener and
            // the disconnect hook.
            if (m_ins == null)
            {
                m_ins = new UILoginManager();
            }
            return m_ins;
        }
    }

    /// <summary>
    /// 用户点的登出: 先告诉服务器让出座位再断开. 每次登出后复位.
    /// </summary>
    public bool Manual;
    private byte m_seat;
    private ClientDataManager m_data = ClientDataManager.Instance;
    private NetManager m_net = UINetManager.Instance;

    private UILoginManager()
    {
        ThreadPool.MainLoop.AddEvent<RecvProtoEvent>(ProtoDef.LoginClientAck, OnLoginAck);
        m_net.OnDisconnected = Logout;
    }

    public void Login(byte seat, string name)
    {
        // Kept for the ack log line, the Login.bin file and a later manual logout request.
        m_seat = seat;
        ConfigManager cfg = ConfigManager.Instance;
        // Connecting runs off the calling thread. Only failure reports status here; success waits
        // for OnLoginAck.
        Task.Run(() =>
        {
            if (!m_net.Connect(cfg.serverIP, cfg.serverPort))
            {
                ThreadPool.MainLoop.PostEvent(new UILoginStatusEvent("TCP连接失败"));
                return;
            }
            m_net.SendProto(ProtoDef.LoginClientReq, ProtoManager.StructToBytes(new ClientLoginReq { seat = seat, name = name }));
        });
    }

    public void Logout()
    {
        m_data.isLogouting = true;
        // Manual is copied and cleared synchronously, so it applies to this logout only and the
        // next one does not notify the server unless Manual is set again.
        bool manual = Manual;
        Manual = false;
        Task.Run(() =>
        {
            if (manual)
            {
                m_net.SendProto(ProtoDef.LogoutClientReq, ProtoManager.StructToBytes(new ClientLogoutReq { seat = m_seat }));
            }
            m_net.Close();
            // LoginStatus is reset only after Close, so isLogouting stays true for the whole time
            // the connection is being torn down.
            m_data.LoginStatus = (int)ConnectStatus.Unlogined;
            m_data.isLogouting = false;
            Debuger.Log(DebugLogEnum.GAMESERVICE, "已登出");
        });
    }

    private void OnLoginAck(RecvProtoEvent ev)
    {
        ClientLoginAck ack = (ClientLoginAck)ev.proto;
        string msg;
        switch ((enumLoginRep)ack.result)
        {
            case enumLoginRep.Succeed:
                // rdata 就是 robotsData[robotID]
                m_data.robotID = ack.robotId;
                m_data.ClientTeamID = ack.teamId;
                m_data.ClientUserID = ack.userId;
                m_data.LoginStatus = (int)enumLoginRep.Succeed;
                // Only on success, Login.bin in the working directory is overwritten with the
                // single seat byte.
                File.WriteAllBytes("./Login.bin", new byte[] { m_seat });
                msg = "登录成功";
                break;
            case enumLoginRep.Refused:
                msg = "服务器拒绝";
                break;
            case enumLoginRep.RoleExist:
                msg = "登录角色已存在";
                break;
            default:
                msg = "未知错误";
                break;
        }
        // This tests LoginStatus rather than the reply, so the connection stays open whenever
        // LoginStatus already equals Succeed.
        if (m_data.LoginStatus != (int)enumLoginRep.Succeed)
        {
            m_net.Close();
        }
        Debuger.Log(DebugLogEnum.GAMESERVICE, string.Format("登录座位 {0}: {1}", m_seat, msg));
        ThreadPool.MainLoop.PostEvent(new UILoginStatusEvent(msg));
    }
}
