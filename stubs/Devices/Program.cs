// Device stand-ins for the client's three serial links: remote controller (rc), custom controller (ccs)
// and video transmission module (vtm). Each makes a socat pseudo-terminal pair linked as COM<n> in the
// working folder (the client's side; DeviceInfo reports the device while that link exists) and
// COM<n>.dev (this program's side), then speaks the device's frames, using the client's own CRCs and
// frame structs.
//   Devices rc <n>           prints the RC input status frames it receives and checks their CRCs
//   Devices ccs <n> [rate]   writes 0x0306 (keys, mouse) and 0x0302 (30 data bytes) frames, rate a second
//        stdin: key <vk> [vk2] | mouse <x> <y> <left> <right> | rate <n> | bad | short | noise
//   Devices vtm <n>          prints the V1 frames it receives (custom data decoded), sends link status
//                            each second and custom data on request
//        stdin: status <tx_connect> <freq> <country> <speed> | up <text>
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

public static class Devices
{
    static readonly object consoleLock = new object();
    static readonly List<PosixSignalRegistration> signals = new List<PosixSignalRegistration>();

    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: Devices rc|ccs|vtm <port number> [rate]");
            return 1;
        }
        using (Pty pty = new Pty(int.Parse(args[1])))
        {
            //on a signal stop socat, which removes its links, so the client sees the device go
            foreach (PosixSignal sig in new[] { PosixSignal.SIGINT, PosixSignal.SIGTERM, PosixSignal.SIGHUP })
                signals.Add(PosixSignalRegistration.Create(sig, c => pty.Dispose()));
            Say(args[0] + " on " + pty.Name);
            if (args[0] == "rc") RunRC(pty.Port);
            else if (args[0] == "ccs") RunCCS(pty.Port, args.Length > 2 ? int.Parse(args[2]) : 10);
            else if (args[0] == "vtm") RunVTM(pty.Port);
        }
        return 0;
    }

    static void Say(string line)
    {
        lock (consoleLock)
        {
            Console.WriteLine(line);
        }
    }

    static string Hex(byte[] data, int offset, int len)
    {
        return BitConverter.ToString(data, offset, len).Replace("-", " ");
    }

    //读到的字节追加到 cache; 超时返回 0
    static int ReadSome(SerialPort port, byte[] cache, ref int len)
    {
        try
        {
            int n = port.Read(cache, len, cache.Length - len);
            len += n;
            return n;
        }
        catch (TimeoutException)
        {
            return 0;
        }
    }

    static void RunRC(SerialPort port)
    {
        byte[] cache = new byte[4096];
        int len = 0, frames = 0, bad = 0;
        string last = "";
        DateTime tick = DateTime.Now;
        int head = Marshal.SizeOf(typeof(CommonHeader_V1)), prefix = Marshal.SizeOf(typeof(Data_Body_Prefix));
        while (true)
        {
            ReadSome(port, cache, ref len);
            while (len > 0)
            {
                if (cache[0] != 0x5A || (len >= head && CRCCheck.GetCRC8(cache, 0, head - 1) != cache[head - 1]))
                {
                    if (cache[0] == 0x5A) bad++;
                    Array.Copy(cache, 1, cache, 0, --len);
                    continue;
                }
                if (len < head || len < head + cache[1] + 2)
                {
                    break;
                }
                int total = head + cache[1] + 2;
                ushort crc = CRCCheck.GetCRC16(cache, 0, total - 2);
                if (cache[total - 2] == (byte)crc && cache[total - 1] == (byte)(crc >> 8))
                {
                    frames++;
                    Data_Body_Prefix p = (Data_Body_Prefix)ProtoManager.BytesToStruct(cache, head, typeof(Data_Body_Prefix));
                    Input_Device_Status_RC s = (Input_Device_Status_RC)ProtoManager.BytesToStruct(cache, head + prefix, typeof(Input_Device_Status_RC));
                    string line = string.Format("RC frame cmd=0x{0:X4} len={1} crc8 ok crc16 ok mouse=({2},{3}) left={4} right={5} keys=0x{6:X4}",
                        p.cmd_id, total, s.mouse_x, s.mouse_y, s.left_button_down, s.right_button_down, s.keyboard_value);
                    if (line != last) Say(line + "  [" + Hex(cache, 0, total) + "]");
                    last = line;
                }
                else
                {
                    bad++;
                    Say("RC frame crc16 BAD");
                }
                Array.Copy(cache, total, cache, 0, len - total);
                len -= total;
            }
            if ((DateTime.Now - tick).TotalSeconds >= 1)
            {
                if (frames > 0 || bad > 0) Say(string.Format("RC {0} frames/s, {1} bad", frames, bad));
                tick = DateTime.Now;
                frames = bad = 0;
            }
        }
    }

    /// <summary>
    /// 自定义控制器帧: 0xA5, datalen, seq, CRC8 | cmd id | data | CRC16 (低字节在前).
    /// </summary>
    public static byte[] StudentFrame(ushort cmdid, byte seq, byte[] data)
    {
        byte[] f = new byte[5 + 2 + data.Length + 2];
        f[0] = 0xA5;
        f[1] = (byte)data.Length;
        f[2] = (byte)(data.Length >> 8);
        f[3] = seq;
        f[4] = CRCCheck_StudentSerialPort.GetCRC8(f, 4);
        f[5] = (byte)cmdid;
        f[6] = (byte)(cmdid >> 8);
        Array.Copy(data, 0, f, 7, data.Length);
        ushort crc = CRCCheck_StudentSerialPort.GetCRC16(f, f.Length - 2);
        f[f.Length - 2] = (byte)crc;
        f[f.Length - 1] = (byte)(crc >> 8);
        return f;
    }

    //0x0306 数据: 两个键值, 鼠标字 (低 12 位坐标, 高 4 位按键), 保留
    public static byte[] KeyMouse(byte key1, byte key2, int x, int y, int left, int right)
    {
        byte[] d = new byte[8];
        d[0] = key1;
        d[1] = key2;
        BitConverter.TryWriteBytes(new Span<byte>(d, 2, 2), (ushort)((x & 0xFFF) | (left << 12)));
        BitConverter.TryWriteBytes(new Span<byte>(d, 4, 2), (ushort)((y & 0xFFF) | (right << 12)));
        return d;
    }

    static void RunCCS(SerialPort port, int rate)
    {
        byte key1 = 0, key2 = 0, seq = 0, counter = 0;
        int x = 0, y = 0, left = 0, right = 0;
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (a.Length == 0) continue;
                lock (port)
                {
                    if (a[0] == "key") { key1 = Convert.ToByte(a[1], 16); key2 = a.Length > 2 ? Convert.ToByte(a[2], 16) : (byte)0; }
                    else if (a[0] == "mouse") { x = int.Parse(a[1]); y = int.Parse(a[2]); left = int.Parse(a[3]); right = int.Parse(a[4]); }
                    else if (a[0] == "rate") rate = int.Parse(a[1]);
                    else if (a[0] == "bad") { byte[] f = StudentFrame(0x0306, seq++, KeyMouse(key1, key2, x, y, left, right)); f[f.Length - 1] ^= 0xFF; port.Write(f, 0, f.Length); }
                    else if (a[0] == "short") { byte[] f = StudentFrame(0x0306, seq++, new byte[6]); port.Write(f, 0, f.Length); }
                    else if (a[0] == "noise") port.Write(new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05 }, 0, 5);
                    else { Say("unknown: " + line); continue; }
                }
                Say("CCS " + line);
            }
        }) { IsBackground = true }.Start();
        int sent = 0;
        DateTime tick = DateTime.Now;
        while (true)
        {
            lock (port)
            {
                byte[] f = StudentFrame(0x0306, seq++, KeyMouse(key1, key2, x, y, left, right));
                port.Write(f, 0, f.Length);
                byte[] data = new byte[30];
                for (int i = 0; i < data.Length; i++) data[i] = (byte)(counter + i);
                f = StudentFrame(0x0302, seq++, data);
                port.Write(f, 0, f.Length);
                counter++;
            }
            sent++;
            if ((DateTime.Now - tick).TotalSeconds >= 1)
            {
                Say(string.Format("CCS sent {0} x (0x0306 + 0x0302) in the last second, keys=0x{1:X2} 0x{2:X2} mouse=({3},{4}) {5} {6}", sent, key1, key2, x, y, left, right));
                tick = DateTime.Now;
                sent = 0;
            }
            Thread.Sleep(Math.Max(1, 1000 / Math.Max(1, rate)));
        }
    }

    static void RunVTM(SerialPort port)
    {
        VideoLinkStatus status = new VideoLinkStatus { tx_connect = 4, freq = 3, country_code = 0, speed_rate = 8 };
        IntPtr up = RmProtoOptimizer.rm_proto_optim_encode_init(), down = RmProtoOptimizer.rm_proto_optim_encode_init();
        IntPtr buf = Marshal.AllocHGlobal(1024);
        ushort seq = 0;
        Action<ushort, byte[]> send = (cmdid, data) =>
        {
            CmdId cmd = new CmdId { cmd_set = Video2019ProtoIDConvertor.CMD_SET, cmd_id = cmdid };
            byte[] f = VideoSerialPortThread.BuildFrame(cmd, seq++, data, VideoSerialPortThread.VTM_TYPE, VideoSerialPortThread.VTM_ID,
                VideoSerialPortThread.CLIENT_TYPE, VideoSerialPortThread.CLIENT_ID);
            port.Write(f, 0, f.Length);
        };
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] a = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (a.Length == 0) continue;
                lock (port)
                {
                    if (a[0] == "status")
                    {
                        string[] v = a[1].Split(' ');
                        status = new VideoLinkStatus { tx_connect = byte.Parse(v[0]), freq = byte.Parse(v[1]), country_code = byte.Parse(v[2]), speed_rate = float.Parse(v[3]) };
                    }
                    else if (a[0] == "up")
                    {
                        byte[] msg = Encoding.UTF8.GetBytes(a[1]);
                        RmProtoOptimizer.rm_proto_optim_encode_in(up, msg, (ushort)msg.Length, (ulong)DateTime.Now.Ticks / 10);
                        int n;
                        while ((n = RmProtoOptimizer.rm_proto_optim_encode_out(up, buf, (ulong)DateTime.Now.Ticks / 10)) > 0)
                        {
                            byte[] piece = new byte[n];
                            Marshal.Copy(buf, piece, 0, n);
                            send(Video2019ProtoIDConvertor.CUSTOM_DATA, piece);
                            Say("VTM sent custom data piece " + n + " bytes (message " + msg.Length + " bytes)");
                        }
                        continue;
                    }
                    else { Say("unknown: " + line); continue; }
                }
                Say("VTM " + line);
            }
        }) { IsBackground = true }.Start();
        byte[] cache = new byte[10240];
        int len = 0;
        DateTime tick = DateTime.MinValue;
        while (true)
        {
            ReadSome(port, cache, ref len);
            T_V1_HEADER h;
            byte[] body;
            while (VideoSerialPortThread.ParseFrame(cache, ref len, out h, out body))
            {
                string what = string.Format("VTM frame seq={0} len={1} from {2}/{3} cmd {4}/0x{5:X2}", h.seqnum, h.sof.v1.Length,
                    h.sender.Moudle_Type, h.sender.Moudle_Id, h.cmd_set_id.Cmd_Set, h.cmd_set_id.Cmd_Id);
                if (h.cmd_set_id.Cmd_Id == Video2019ProtoIDConvertor.CUSTOM_DATA)
                {
                    Say(what + " custom data piece " + body.Length + " bytes");
                    RmProtoOptimizer.rm_proto_optim_decode_in(down, body, (ushort)body.Length);
                    int n;
                    while ((n = RmProtoOptimizer.rm_proto_optim_decode_out(down, buf)) > 0)
                    {
                        byte[] msg = new byte[n];
                        Marshal.Copy(buf, msg, 0, n);
                        string kind = n == 39 && msg[0] == 0xA5 && msg[5] == 0x02 && msg[6] == 0x03 ? "0x0302 frame" : "data";
                        Say("  decoded " + kind + " " + n + " bytes: " + Hex(msg, 0, n));
                    }
                }
                else if (h.cmd_set_id.Cmd_Id == Video2019ProtoIDConvertor.AUTO_IP) Say(what + " auto IP " + (body[0] == 1 ? "on" : "off"));
                else if (h.cmd_set_id.Cmd_Id == Video2019ProtoIDConvertor.NDI_SAVER) Say(what + " NDI saver " + (body[0] == 1 ? "on" : "off"));
                else Say(what + " " + Hex(body, 0, body.Length));
            }
            if ((DateTime.Now - tick).TotalSeconds >= 1)
            {
                tick = DateTime.Now;
                lock (port)
                {
                    send(Video2019ProtoIDConvertor.LINK_STATUS, ProtoManager.StructToBytes(status));
                }
            }
        }
    }
}

/// <summary>
/// socat 伪终端对: COM{n} 给客户端, COM{n}.dev 给本程序.
/// </summary>
public class Pty : IDisposable
{
    Process socat;
    public SerialPort Port;
    public string Name;

    [DllImport("libc")]
    static extern int kill(int pid, int sig);

    public Pty(int n, string folder = ".")
    {
        Name = Path.Combine(folder, "COM" + n);
        File.Delete(Name);
        File.Delete(Name + ".dev");
        socat = Process.Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={0}.dev", Name));
        for (int i = 0; i < 100 && !(File.Exists(Name) && File.Exists(Name + ".dev")); i++)
        {
            Thread.Sleep(50);
        }
        Port = new SerialPort(Name + ".dev");
        Port.ReadTimeout = 50;
        Port.Open();
    }

    public void Dispose()
    {
        try
        {
            if (!socat.HasExited) kill(socat.Id, 15);
            socat.WaitForExit();
            //等发送循环写完这一帧 (它在 lock (port) 里写) 再关; 写到一半时关, 那次 Write 永不返回, Dispose 又等它的锁
            lock (Port) Port.Dispose();
        }
        catch { }
    }
}
