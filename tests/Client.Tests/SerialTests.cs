/*
 * Exercises the three serial threads end to end: RC output from keyboard and mouse, CCS input
 * frames turned into key and mouse actions, and VTM traffic between CCS, the server and the video
 * link. The fixture starts the threads once for the whole class and redirects file descriptor 1 to
 * serial-out.txt, so the key and mouse lines can be read back with Output. CcsWrite bounds each
 * CCS check by appending a marker key and waiting until its release appears. Tests sharing the
 * fixture also share the static VTM read cache and the RC pseudo-terminal, which one test
 * replaces.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Assets._scripts.Proto;
using UnityEngine;
using Xunit;

/// <summary>
/// The three serial threads made as ThreadPool's Init*SeriralThread make them (here, so the test
/// holds the CCS thread), on socat pseudo-terminals COM41 (RC), COM42 (CCS), COM43 (VTM) that the
/// test plays as the devices. The user32 stand-in's lines are read
/// from the process output, which the fixture sends to a file.
/// </summary>
public class SerialFixture : IDisposable
{
    [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
    [DllImport("libc")] static extern int dup(int fd);
    [DllImport("libc")] static extern int dup2(int fd, int fd2);

    public Pty Rc, Ccs, Vtm;
    public CCSPortThread CcsThread;
    readonly WorkerThread[] threads;
    readonly FileStream output = new FileStream("serial-out.txt", FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
    readonly int savedOut;

    public SerialFixture()
    {
        // Port numbers are set before any thread starts, so the managers open COM41, COM42 and
        // COM43.
        setenv("RM_RC_PORT", "41", 1);
        setenv("RM_CCS_PORT", "42", 1);
        setenv("RM_VTM_PORT", "43", 1);
        // Flushes buffered console text first so it is written to the real stdout, not to the
        // file.
        Console.Out.Flush();
        // Keeps a duplicate of the original stdout so Dispose can restore it.
        savedOut = dup(1);
        // Replacing descriptor 1 itself captures native writes as well as Console output.
        dup2((int)output.SafeFileHandle.DangerousGetHandle(), 1);
        Rc = new Pty(41);
        Ccs = new Pty(42);
        Vtm = new Pty(43);
        // Only creates a GameManager if no earlier test class left one behind.
        if (GameManager.Instance == null)
        {
            new GameObject("GameManager").AddComponent<GameManager>();
        }
        var pool = ThreadPool.Instance;
        CcsThread = new CCSPortThread(ThreadPool.CCSPortLoop);
        threads = new WorkerThread[] { new SerialPortThread(ThreadPool.PortLoop), CcsThread, new VideoSerialPortThread(ThreadPool.VideoPortLoop) };
        foreach (var t in threads) t.Start();
        var managers = new object[] { SerialPortManager.Instance, CCSPortManager.Instance, VideoSerialPortManager.Instance };
        // The class's tests start only after all three managers report a connected port.
        SerialTests.WaitFor(() => SerialPortManager.Instance.IsConnected && CCSPortManager.Instance.IsConnected && VideoSerialPortManager.Instance.IsConnected);
    }

    public string Output()
    {
        // Flushes first so the file holds everything printed so far; a second read-only stream
        // opened with ReadWrite sharing works while the fixture's writer keeps the file open.
        Console.Out.Flush();
        using (var r = new StreamReader(new FileStream("serial-out.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            return r.ReadToEnd();
    }

    public void Dispose()
    {
        // Each thread is asked to quit and joined in turn before the pseudo-terminals are closed.
        foreach (var t in threads)
        {
            t.Loop.PostEvent(new QuitAllThreadEvent());
            t.Join();
        }
        Rc.Dispose();
        Ccs.Dispose();
        Vtm.Dispose();
        Console.Out.Flush();
        // Restores the original stdout, which was saved with dup in the constructor.
        dup2(savedOut, 1);
    }
}

/// <summary>
/// Shares the non-parallel "Net" collection because the uplink tests use UINetManager and MainLoop,
/// as NetTests does.
/// </summary>
[Collection("Net")]
public class SerialTests : IClassFixture<SerialFixture>
{
    readonly SerialFixture f;
    public SerialTests(SerialFixture fixture) { f = fixture; }

    /// <summary>
    /// Pumps MainLoop as GameManager does until the condition holds.
    /// </summary>
    public static void WaitFor(Func<bool> cond, int ms = 5000)
    {
        // Between checks MainLoop is pumped, so events that the serial threads post are handled;
        // the Assert fails once the time is up.
        DateTime end = DateTime.Now.AddMilliseconds(ms);
        while (!cond())
        {
            Assert.True(DateTime.Now < end, "timed out");
            TestLoop.Pump(ThreadPool.MainLoop);
            Thread.Sleep(10);
        }
    }

    static byte[] ReadBytes(System.IO.Ports.SerialPort port, int n)
    {
        byte[] buf = new byte[n];
        int got = 0;
        DateTime end = DateTime.Now.AddSeconds(5);
        // A single Read can return fewer bytes than asked for, so reads repeat and timeouts are
        // ignored until n bytes arrive or 5 s pass.
        while (got < n && DateTime.Now < end)
        {
            try { got += port.Read(buf, got, n - got); } catch (TimeoutException) { }
        }
        Assert.Equal(n, got);
        return buf;
    }

    /// <summary>
    /// The cache and its fill length persist between ReadV1 calls, so frames that arrived behind an
    /// earlier match are still found; a test that discards input must also reset vtmLen to 0.
    /// </summary>
    static byte[] vtmCache = new byte[10240];
    static int vtmLen;

    /// <summary>
    /// Reads V1 frames from the VTM side until one with the command arrives; returns its body.
    /// </summary>
    static byte[] ReadV1(System.IO.Ports.SerialPort port, ushort cmd)
    {
        byte[] cache = vtmCache;
        DateTime end = DateTime.Now.AddSeconds(5);
        while (DateTime.Now < end)
        {
            T_V1_HEADER h;
            byte[] body;
            // Parses frames already buffered before reading more; ParseFrame consumes bytes
            // through vtmLen, and frames with other commands are skipped.
            while (VideoSerialPortThread.ParseFrame(cache, ref vtmLen, out h, out body))
                if (h.cmd_set_id.Cmd_Id == cmd) return body;
            try { vtmLen += port.Read(cache, vtmLen, cache.Length - vtmLen); } catch (TimeoutException) { }
            while (VideoSerialPortThread.ParseFrame(cache, ref vtmLen, out h, out body))
                if (h.cmd_set_id.Cmd_Id == cmd) return body;
        }
        throw new TimeoutException("no V1 frame " + cmd);
    }

    static void VtmSend(System.IO.Ports.SerialPort port, ushort cmd, byte[] data)
    {
        // Built with the VTM as source and the client as destination, as a frame coming from the
        // device.
        byte[] frame = VideoSerialPortThread.BuildFrame(new CmdId { cmd_set = 9, cmd_id = cmd }, 1, data,
            VideoSerialPortThread.VTM_TYPE, VideoSerialPortThread.VTM_ID, VideoSerialPortThread.CLIENT_TYPE, VideoSerialPortThread.CLIENT_ID);
        port.Write(frame, 0, frame.Length);
    }

    /// <summary>
    /// A 0x0306 key frame for one key; Key(0) is sent after a key to release it.
    /// </summary>
    static byte[] Key(byte vk) => Devices.StudentFrame(0x0306, 0, Devices.KeyMouse(vk, 0, 0, 0, 0, 0));

    /// <summary>
    /// Counts occurrences by the length lost on removal, for example "ab ab" with "ab" gives (5 -
    /// 1) / 2 = 2.
    /// </summary>
    static int Count(string text, string what) => (text.Length - text.Replace(what, "").Length) / what.Length;

    /// <summary>
    /// Writes the bytes as the CCS device and returns the user32 lines printed until the marker key
    /// (sent last) has been pressed.
    /// </summary>
    string CcsWrite(byte[] data, byte marker)
    {
        // Only output after this point is examined, so lines from earlier tests are ignored.
        int mark = f.Output().Length;
        // Appends the marker key and a release frame; the marker's "up" line shows that everything
        // written before it has been handled.
        byte[] all = data.Concat(Key(marker)).Concat(Key(0)).ToArray();
        f.Ccs.Port.Write(all, 0, all.Length);
        string marked = string.Format("vk=0x{0:X2} up", marker);
        string text = "";
        WaitFor(() => (text = f.Output().Substring(mark)).Contains(marked));
        return text;
    }

    [Fact]
    public void RcInputFromKeyboardAndMouseBySensitivityReachesDeviceWithValidCrcs()
    {
        Assert.Equal("COM41", SerialPortManager.Instance.CurPortName);
        var input = GameManager.Instance.gameObject.GetComponent<RobotInput>() ?? GameManager.Instance.gameObject.AddComponent<RobotInput>();
        f.Rc.Port.DiscardInBuffer();
        // At sensitivity 10 the mouse move (5, -3) is sent as (10, -6).
        DataManager.Instance.MouseSensitive = 10;
        PlayerLoop.MoveMouse(0, 0);
        PlayerLoop.RunFrame();
        PlayerLoop.PressKey(KeyCode.A);
        PlayerLoop.MoveMouse(5, -3);
        PlayerLoop.RunFrame();
        // Stops input so that no further frames follow the two that are read.
        input.enabled = false;
        // The first frame comes from the frame with no input and is skipped; the second carries
        // the key and the mouse move.
        byte[] first = ReadBytes(f.Rc.Port, 18);
        byte[] frame = ReadBytes(f.Rc.Port, 18);
        Assert.Equal(new byte[] { 0x5A, 12, 1 }, frame.Take(3));
        // CRC8 covers bytes 0 to 2, and CRC16 over bytes 0 to 15 sits in bytes 16 and 17.
        Assert.Equal(CRCCheck.GetCRC8(frame, 0, 3), frame[3]);
        Assert.Equal(0x0304, BitConverter.ToUInt16(frame, 4));
        Assert.Equal(10, BitConverter.ToInt16(frame, 8));
        Assert.Equal(-6, BitConverter.ToInt16(frame, 10));
        // Key A is bit 2 of the key word.
        Assert.Equal(1 << 2, BitConverter.ToUInt16(frame, 14));
        Assert.Equal(CRCCheck.GetCRC16(frame, 0, 16), BitConverter.ToUInt16(frame, 16));
    }

    [Fact]
    public void RcDeviceRemovedClosesPortAndReplugReopens()
    {
        f.Rc.Dispose();
        WaitFor(() => !SerialPortManager.Instance.IsConnected, 3000);
        // After the device disappears the port is closed and its name cleared.
        Assert.Equal("", SerialPortManager.Instance.CurPortName);
        // Replaces the fixture's RC terminal on the same number, so later tests and Dispose use
        // the new one.
        f.Rc = new Pty(41);
        WaitFor(() => SerialPortManager.Instance.IsConnected, 3000);
    }

    [Fact]
    public void CcsKeyAndMouseFramesDriveKeysAndMouse()
    {
        string text = CcsWrite(Key(0x57), 0x41);
        Assert.Contains("keybd_event vk=0x57 down", text);
        Assert.Contains("keybd_event vk=0x57 up", text);
        Assert.DoesNotContain("SetCursorPos", text);
        // Input reading is turned off only for the mouse frame and restored in finally so later
        // tests still read input.
        GameManager.Instance.bReadUserInput = false;
        try
        {
            text = CcsWrite(Devices.StudentFrame(0x0306, 0, Devices.KeyMouse(0, 0, 300, 200, 1, 0)), 0x41);
        }
        finally
        {
            GameManager.Instance.bReadUserInput = true;
        }
        Assert.Contains("SetCursorPos 300 200", text);
        Assert.Contains("mouse_event LeftDown", text);
        Assert.Contains("mouse_event RightUp", text);
    }

    [Fact]
    public void CcsNoiseBeforeStartByteIsSkipped()
    {
        // The leading bytes do not form a frame and must be skipped before the key frame.
        string text = CcsWrite(new byte[] { 0x01, 0xA5, 0x02, 0x03 }.Concat(Key(0x53)).ToArray(), 0x41);
        Assert.Contains("vk=0x53 down", text);
    }

    [Fact]
    public void CcsWrongLengthFrameIsCutOutAndNextIsParsed()
    {
        // A six-byte body is not the length a key frame has, so its key 0x45 must never be
        // pressed.
        byte[] six = Devices.StudentFrame(0x0306, 0, new byte[] { 0x45, 0, 0, 0, 0, 0 });
        string text = CcsWrite(six.Concat(Key(0x44)).ToArray(), 0x41);
        Assert.DoesNotContain("vk=0x45", text);
        Assert.Contains("vk=0x44 down", text);
    }

    [Fact]
    public void CcsBadCrcDropsOneFrame()
    {
        byte[] bad = Key(0x51);
        // Flipping every bit of the last byte spoils the CRC of this frame only.
        bad[bad.Length - 1] ^= 0xFF;
        string text = CcsWrite(bad.Concat(Key(0x52)).ToArray(), 0x41);
        Assert.DoesNotContain("vk=0x51", text);
        Assert.Contains("vk=0x52 down", text);
    }

    [Fact]
    public void CcsHoldsBackMoreThan31FramesASecond()
    {
        // Waits over a second so the burst starts in a fresh per-second window.
        Thread.Sleep(1100);
        int mark = f.Output().Length;
        byte[] burst = Enumerable.Range(0, 70).SelectMany(i => Key(0x43)).ToArray();
        f.Ccs.Port.Write(burst, 0, burst.Length);
        Thread.Sleep(900);
        // At most one reset of the per-second count can fall in 0.9 s.
        int early = Count(f.Output().Substring(mark), "vk=0x43 down");
        // The first 0.9 s lets through 31 frames, or up to 62 if a second window begins.
        Assert.InRange(early, 31, 62);
        // Held frames are parsed again once more bytes arrive, as from a device that keeps sending.
        byte[] idle = { 0 };
        // Writes one idle byte on every check so held frames are parsed until all 70 presses
        // appear.
        WaitFor(() => { f.Ccs.Port.Write(idle, 0, 1); return Count(f.Output().Substring(mark), "vk=0x43 down") == 70; }, 4000);
        // Drains the rest of the burst so no held frames carry into the next test.
        CcsWrite(new byte[0], 0x41);
    }

    [Fact]
    public void DownlinkCarriesCcsDataAndServerTransfersToVtm()
    {
        var data = ClientDataManager.Instance;
        // Set so that CCS and server data are passed on to the VTM; cleared again in finally.
        data.rdata.robotStatus.connState = true;
        try
        {
            byte[] custom = Devices.StudentFrame(0x0302, 9, Enumerable.Range(0, 30).Select(i => (byte)i).ToArray());
            f.Vtm.Port.DiscardInBuffer();
            // Input was discarded, so the cached frame length must be reset too.
            vtmLen = 0;
            f.Ccs.Port.Write(custom, 0, custom.Length);
            IntPtr desc = RmProtoOptimizer.rm_proto_optim_encode_init(), buf = Marshal.AllocHGlobal(1024);
            // The CCS frame reaches the VTM encoded by RmProtoOptimizer; decoding it gives back
            // the exact bytes written.
            byte[] first = ReadV1(f.Vtm.Port, Video2019ProtoIDConvertor.CUSTOM_DATA);
            RmProtoOptimizer.rm_proto_optim_decode_in(desc, first, (ushort)first.Length);
            int n = RmProtoOptimizer.rm_proto_optim_decode_out(desc, buf);
            byte[] got = new byte[n];
            Marshal.Copy(buf, got, 0, n);
            Assert.Equal(custom, got);

            // A 350-byte server transfer (the most that the codec gives out) goes out in two pieces and comes out whole.
            var proto = new ClientTransferRobotProto512 { robot_protodata = new byte[512], robot_protodata_len = 350 };
            for (int i = 0; i < 350; i++) proto.robot_protodata[i] = (byte)(i * 7);
            // Posted straight to the downlink loop, as the net layer routes transfer protos.
            ThreadPool.RedundancyDownLinkLoop.PostEvent(new RecvProtoEvent(ProtoDef.ClientTransferRobotProto512) { proto = proto });
            for (int i = 0; i < 2; i++)
            {
                byte[] piece = ReadV1(f.Vtm.Port, Video2019ProtoIDConvertor.CUSTOM_DATA);
                Assert.True(piece.Length <= 350);
                RmProtoOptimizer.rm_proto_optim_decode_in(desc, piece, (ushort)piece.Length);
            }
            n = RmProtoOptimizer.rm_proto_optim_decode_out(desc, buf);
            got = new byte[n];
            Marshal.Copy(buf, got, 0, n);
            Assert.Equal(proto.robot_protodata.Take(350), got);
            // The downlink speed figure counts the bytes sent, so it passes 350 after the
            // transfer.
            WaitFor(() => data.vtm_down_speed > 350, 2500);
        }
        finally
        {
            data.rdata.robotStatus.connState = false;
        }
    }

    [Fact]
    public void UplinkSendsVtmCustomDataToServerInSmallestTransferProto()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            Assert.True(UINetManager.Instance.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
            NetworkStream server = listener.AcceptTcpClient().GetStream();
            byte[] msg = Enumerable.Range(0, 40).Select(i => (byte)(i + 100)).ToArray();
            IntPtr desc = RmProtoOptimizer.rm_proto_optim_encode_init(), buf = Marshal.AllocHGlobal(350);
            // Encodes 40 bytes into one piece that the VTM sends as CUSTOM_DATA.
            RmProtoOptimizer.rm_proto_optim_encode_in(desc, msg, 40, 0);
            int n = RmProtoOptimizer.rm_proto_optim_encode_out(desc, buf, 0);
            byte[] piece = new byte[n];
            Marshal.Copy(buf, piece, 0, n);
            VtmSend(f.Vtm.Port, Video2019ProtoIDConvertor.CUSTOM_DATA, piece);
            ProtoHeader header;
            byte[] body = NetManager.ReadFrame(server, out header);
            // 40 bytes fit the 64-byte transfer proto, which is chosen over the larger ones.
            Assert.Equal(ProtoDef.ClientTransferRobotProto64, header.protoId);
            var proto = (ClientTransferRobotProto64)NetManager.Decode(header, body).proto;
            Assert.Equal(40, proto.robot_protodata_len);
            Assert.Equal(msg, proto.robot_protodata.Take(40));
            // The uplink speed figure equals the 40 bytes forwarded.
            WaitFor(() => ClientDataManager.Instance.vtm_up_speed == 40, 2500);
        }
        finally
        {
            UINetManager.Instance.Close();
            listener.Stop();
        }
    }

    [Fact]
    public void UplinkDropsMessageOver350BytesAndSendsTheNext()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var log = new System.Collections.Concurrent.ConcurrentQueue<string>();
        Action<string> oldLog = Debuger.LogOutput;
        Debuger.LogOutput = log.Enqueue;
        try
        {
            Assert.True(UINetManager.Instance.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
            NetworkStream server = listener.AcceptTcpClient().GetStream();
            IntPtr desc = RmProtoOptimizer.rm_proto_optim_encode_init(), buf = Marshal.AllocHGlobal(350);
            // A 400-byte message is sent first as pieces, then a 40-byte one; the loop sends every
            // piece the encoder gives out.
            foreach (int len in new[] { 400, 40 })
            {
                RmProtoOptimizer.rm_proto_optim_encode_in(desc, new byte[len], (ushort)len, 0);
                int n;
                while ((n = RmProtoOptimizer.rm_proto_optim_encode_out(desc, buf, 0)) > 0)
                {
                    byte[] piece = new byte[n];
                    Marshal.Copy(buf, piece, 0, n);
                    VtmSend(f.Vtm.Port, Video2019ProtoIDConvertor.CUSTOM_DATA, piece);
                }
            }
            ProtoHeader header;
            byte[] body = NetManager.ReadFrame(server, out header);
            // The first frame the server gets is the 40-byte message, so the 400-byte one was
            // dropped.
            Assert.Equal(40, ((ClientTransferRobotProto64)NetManager.Decode(header, body).proto).robot_protodata_len);
            // The drop must not produce any RedundancyUpLinkThread log line.
            Assert.DoesNotContain(log, l => l.Contains("RedundancyUpLinkThread"));
        }
        finally
        {
            Debuger.LogOutput = oldLog;
            UINetManager.Instance.Close();
            listener.Stop();
        }
    }

    [Fact]
    public void VtmLinkStatusFillsLinkFigures()
    {
        Assert.True(VideoSerialPortManager.Instance.IsConnected);
        var status = new VideoLinkStatus { tx_connect = 4, freq = 7, country_code = 1, speed_rate = 12.5f };
        VtmSend(f.Vtm.Port, Video2019ProtoIDConvertor.LINK_STATUS, ProtoManager.StructToBytes(status));
        var data = ClientDataManager.Instance;
        // Waits on the frequency, then checks the other fields of the same status.
        WaitFor(() => data.current_freq == 7);
        Assert.Equal(4, data.tx_connect);
        Assert.Equal(1, data.current_country_code);
        Assert.Equal(12.5f, data.current_speed_rate);
    }

    [Fact]
    public void VideoThreadFramesMatchCcsSendVideoProto()
    {
        byte[] data = { 1, 2, 3, 4, 5 };
        f.Vtm.Port.DiscardInBuffer();
        // Command set 9 and sequence 7 with five data bytes.
        f.CcsThread.SendVideoProto(9, Video2019ProtoIDConvertor.CUSTOM_DATA, 7, data, 5, VideoSerialPortThread.VTM_TYPE, VideoSerialPortThread.VTM_ID);
        // 12 header bytes, 5 data bytes and 2 CRC bytes make a 19-byte frame.
        byte[] frame = ReadBytes(f.Vtm.Port, 12 + 5 + 2);
        var cmd = Video2019ProtoIDConvertor.GetVideoCmdID(ProtoDef.CMD_ID_SEND_CUSTOM_DATA);
        // Built with the client as source and the VTM as destination, it must match the sent bytes
        // exactly.
        Assert.Equal(VideoSerialPortThread.BuildFrame(cmd, 7, data, VideoSerialPortThread.CLIENT_TYPE, VideoSerialPortThread.CLIENT_ID,
            VideoSerialPortThread.VTM_TYPE, VideoSerialPortThread.VTM_ID), frame);
        // The second byte is the whole frame length, 19.
        Assert.Equal(new byte[] { 0x55, 19, 1 << 2 }, frame.Take(3));
        Assert.Equal(CRCCheck.GetCRC8(frame, 0, 3), frame[3]);
        // CRC8 covers bytes 0 to 2 and CRC16 covers bytes 0 to 16.
        Assert.Equal(CRCCheck.GetCRC16(frame, 0, 17), BitConverter.ToUInt16(frame, 17));
    }
}
