// 裁判系统服务器的替身 (stand-in), 不是比赛服务器: 在回环地址上监听, 应答登录 (座位已有人则拒绝为
// "已存在"), 登录成功后把场景文件里的协议依次发给该客户端, 客户端发来的每个协议打印一行 (GM 指令打印文本).
// 用法: RefereeServer <回环地址> <端口> <场景文件>
// 场景文件每行: <延时秒> <ProtoDef 里的协议名> [字段 JSON]; 延时从上一行算起; # 开头为注释.
// ClientDataSync 的 JSON 原样发送 (客户端填进 ClientDataManager).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Assets._scripts.Proto;
using Newtonsoft.Json;

static class Program
{
    static readonly Dictionary<string, int> Ids = typeof(ProtoDef).GetFields(BindingFlags.Public | BindingFlags.Static)
        .Where(f => f.IsLiteral && ProtoDef.GetProtoType((int)f.GetRawConstantValue()) != null)
        .ToDictionary(f => f.Name, f => (int)f.GetRawConstantValue());
    static readonly HashSet<byte> Seats = new HashSet<byte>();
    static string[] Scenario;

    static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: RefereeServer <loopback address> <port> <scenario file>");
            return 2;
        }
        IPAddress address = IPAddress.Parse(args[0]);
        if (!IPAddress.IsLoopback(address))
        {
            Console.Error.WriteLine("only a loopback address is allowed");
            return 2;
        }
        Scenario = File.ReadAllLines(args[2]);
        TcpListener listener = new TcpListener(address, int.Parse(args[1]));
        listener.Start();
        Console.WriteLine("referee server stand-in listening on {0}:{1}, scenario {2}", args[0], args[1], args[2]);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        NetworkStream stream = client.GetStream();
        object sendLock = new object();
        Action<int, byte[]> send = (id, data) => { lock (sendLock) NetManager.WriteFrame(stream, id, data, data.Length); };
        byte seat = 0;
        try
        {
            ProtoHeader header;
            byte[] body;
            while ((body = NetManager.ReadFrame(stream, out header)) != null)
            {
                RecvProtoEvent ev = NetManager.Decode(header, body);
                Console.WriteLine("[seat {0}] recv {1}", seat, Describe(header.protoId, ev == null ? null : ev.proto));
                if (ev == null)
                {
                    continue;
                }
                if (ev.id == ProtoDef.LoginClientReq && seat == 0)
                {
                    seat = Login((ClientLoginReq)ev.proto, send);
                }
                else if (ev.id == ProtoDef.LogoutClientReq)
                {
                    Release(ref seat);
                }
            }
        }
        catch (IOException)
        {
        }
        Console.WriteLine("[seat {0}] disconnected", seat);
        Release(ref seat);
        client.Close();
    }

    /// <summary>
    /// 座位 1..7, 101..107 可登录; 成功时机器人 id 和用户 id 都是座位号. 返回登录的座位, 失败为 0.
    /// </summary>
    static byte Login(ClientLoginReq req, Action<int, byte[]> send)
    {
        byte s = req.seat;
        ClientLoginAck ack = new ClientLoginAck { robotId = s, teamId = (byte)(s > 100 ? 1 : 0), userId = s };
        lock (Seats)
        {
            if (!((s >= 1 && s <= 7) || (s >= 101 && s <= 107)))
                ack.result = (int)enumLoginRep.Refused;
            else if (!Seats.Add(s))
                ack.result = (int)enumLoginRep.RoleExist;
            else
                ack.result = (int)enumLoginRep.Succeed;
        }
        send(ProtoDef.LoginClientAck, ProtoManager.StructToBytes(ack));
        Console.WriteLine("[seat {0}] login {1}: {2}", s, req.name, (enumLoginRep)ack.result);
        if (ack.result != (int)enumLoginRep.Succeed)
        {
            return 0;
        }
        new Thread(() => Play(s, send)) { IsBackground = true }.Start();
        return s;
    }

    static void Release(ref byte seat)
    {
        lock (Seats)
        {
            Seats.Remove(seat);
        }
        seat = 0;
    }

    static void Play(byte seat, Action<int, byte[]> send)
    {
        foreach (string raw in Scenario)
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            string[] parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
            Thread.Sleep((int)(double.Parse(parts[0], CultureInfo.InvariantCulture) * 1000));
            try
            {
                int id = Ids[parts[1]];
                string json = parts.Length > 2 ? parts[2] : "{}";
                Type type = ProtoDef.GetProtoType(id);
                send(id, type == typeof(string) ? Encoding.UTF8.GetBytes(json) : ProtoManager.StructToBytes(Fit(JsonConvert.DeserializeObject(json, type))));
                Console.WriteLine("[seat {0}] send {1} {2}", seat, parts[1], json);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                return;
            }
            catch (Exception e)
            {
                Console.WriteLine("[seat {0}] bad scenario line \"{1}\": {2}", seat, line, e.Message);
            }
        }
    }

    /// <summary>
    /// 定长数组字段不足长度时补 0 (JSON 里可以只写前几个).
    /// </summary>
    static object Fit(object proto)
    {
        foreach (FieldInfo f in proto.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            MarshalAsAttribute m = f.GetCustomAttribute<MarshalAsAttribute>();
            Array a = f.GetValue(proto) as Array;
            if (m != null && m.Value == UnmanagedType.ByValArray && a != null && a.Length < m.SizeConst)
            {
                Array full = Array.CreateInstance(f.FieldType.GetElementType(), m.SizeConst);
                Array.Copy(a, full, a.Length);
                f.SetValue(proto, full);
            }
        }
        return proto;
    }

    static string Describe(int id, object proto)
    {
        string name = Ids.FirstOrDefault(p => p.Value == id).Key ?? ("unknown proto " + id);
        if (proto is GameMangerCommand)
        {
            return name + " " + Encoding.UTF8.GetString(((GameMangerCommand)proto).cmd).TrimEnd('\0');
        }
        return proto == null ? name : name + " " + JsonConvert.SerializeObject(proto);
    }
}
