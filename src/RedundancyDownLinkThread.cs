/*
 * RedundancyDownLinkThread feeds outgoing robot data into a native encoder and forwards the
 * encoded output to the video port loop. Its handlers, run from RedundancyDownLinkLoop, push data
 * into the encoder. Whenever that loop's queue is empty, the thread drains every ready encoder
 * output through a 350-byte unmanaged buffer, wraps the first ret bytes in a
 * VideoSendSerialProtoEvent and posts it to VideoPortLoop. Output byte counts accumulate in
 * bandwidth and are published once a second. A QUIT_THREAD event ends the loop, after which the
 * handlers are removed and the buffer is freed.
 */
using System;
using System.IO;
using System.Threading;

using System.Runtime.InteropServices;
public class RedundancyDownLinkThread : WorkerThread
{
    private INotifier notifier;
    private IntPtr desc;
    private IntPtr buf;
    private byte[] buf_output;
    /// <summary>
    /// The field is static, so every instance of this thread adds to, and resets, the same counter.
    /// </summary>
    public static UInt32 bandwidth;
    
    Int64 last_time_stap, cur_time_stap;

    System.Random random;
    private FileStream stream;
    private BinaryWriter writer1;
    public RedundancyDownLinkThread(EventLoop loop):base(loop){}

    protected override void WorkerProc()
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, "RedundancyDownLinkThread Thread Start");
        notifier = new Notifier(ThreadPool.RedundancyDownLinkLoop);
        var thisLoop = ThreadPool.RedundancyDownLinkLoop;
        notifier.AddEvent((int)LocalNetEventID.REDU_DOWN_PROTO_REQ, new Action<RedundancyDownLinkEvent>(OnRedundancyDownLink));
        // These handlers go on the same loop, RedundancyDownLinkLoop, which this thread is built
        // with; all go through the notifier so OnDestroy takes them off. Both feed the same encoder.
        notifier.AddEvent(ProtoDef.ClientTransferRobotProto32, new Action<RecvProtoEvent>(ClientTransferRobotProto));
        notifier.AddEvent(ProtoDef.ClientTransferRobotProto64, new Action<RecvProtoEvent>(ClientTransferRobotProto));
        notifier.AddEvent(ProtoDef.ClientTransferRobotProto128, new Action<RecvProtoEvent>(ClientTransferRobotProto));
        notifier.AddEvent(ProtoDef.ClientTransferRobotProto256, new Action<RecvProtoEvent>(ClientTransferRobotProto));
        notifier.AddEvent(ProtoDef.ClientTransferRobotProto512, new Action<RecvProtoEvent>(ClientTransferRobotProto));

        desc = RmProtoOptimizer.rm_proto_optim_encode_init();
        // The encoder writes into this unmanaged block; OnDestroy frees it after the loop ends.
        buf = Marshal.AllocHGlobal(350 * Marshal.SizeOf(typeof(byte)));
        buf_output = new byte[350];
        random = new System.Random();
        

        while (true)
        {
            try
            {
                // poll for output
                var baseEvent = thisLoop.GetEvent();
                if (baseEvent == null)
                {
                    while (true)
                    {
                        // DateTime ticks are 100 ns each, so ticks / 10 gives a microsecond
                        // timestamp; the same clock is passed to encode_in.
                        var ret = RmProtoOptimizer.rm_proto_optim_encode_out(desc, buf, (UInt64)DateTime.Now.Ticks / 10);
                        // ret is the number of bytes produced, and 0 means no output is ready,
                        // which ends the drain.
                        if (ret == 0)
                        {
                            break;
                        }
                        // All 350 bytes are copied regardless of ret; GetSubData then keeps only
                        // the first ret bytes.
                        Marshal.Copy(buf, buf_output, 0, buf_output.Length);

                        bandwidth += (UInt32)ret;

                        VideoSendSerialProtoEvent e = new VideoSendSerialProtoEvent(ProtoDef.CMD_ID_SEND_CUSTOM_DATA);
                        e.proto = Utility.GetSubData(buf_output,ret);
                        ThreadPool.VideoPortLoop.PostEvent(e);
                    }
                    // The 1 ms sleep happens only after output is drained and no event was
                    // waiting.
                    Thread.Sleep(1);
                }
                else
                {
                    // QUIT_THREAD is checked before dispatch and never reaches a handler.
                    if (baseEvent.id == (int)NetEventID.QUIT_THREAD)
                    {
                        break;
                    }
                    thisLoop.SendEvent(baseEvent);
                }
                // 每1秒计算带宽
                cur_time_stap = DateTime.Now.Ticks;
                // 10,000,000 ticks is one second. last_time_stap starts at 0, so the first pass
                // publishes at once.
                if(cur_time_stap - last_time_stap > 10000000)
                {
                    last_time_stap = cur_time_stap;
                    // The published value is the number of encoded bytes output since the previous
                    // publish, roughly one second earlier.
                    ClientDataManager.Instance.vtm_down_speed = bandwidth;
                    bandwidth = 0;
                }
            }
            catch (Exception e)
            {
                // A failure is logged and the loop keeps running, so only QUIT_THREAD stops the
                // thread.
                Debuger.Log(DebugLogEnum.GAMESERVICE, e.Message);
                Debuger.Log(DebugLogEnum.GAMESERVICE, e.Source);
                Debuger.Log(DebugLogEnum.GAMESERVICE, e.StackTrace);
            }
        }

        // This is reached only through the QUIT_THREAD break.
        OnDestroy();
        Debuger.Log(DebugLogEnum.GAMESERVICE, "RedundancyDownLinkThread Thread Exit");
    }

    //start private function
    private void OnRedundancyDownLink(RedundancyDownLinkEvent ev)
    {
        if(ev.data != null)
        {
            // The length is cast to UInt16, so data longer than 65535 bytes wraps to a smaller
            // length.
            RmProtoOptimizer.rm_proto_optim_encode_in(desc, ev.data,(UInt16)ev.data.Length,(UInt64)DateTime.Now.Ticks / 10);
        }
        
    }
    //end private function

    private void OnDestroy()
    {
        if (notifier != null)
        {
            notifier.Clear();
        }
        Marshal.FreeHGlobal(buf);
    }


    private void ClientTransferRobotProto(RecvProtoEvent ev)
    {
        byte[] data;
        // The event id selects which fixed-size struct ev.proto holds; all five ids are registered
        // to this handler.
        if (ev.id == ProtoDef.ClientTransferRobotProto32)
        {
            var dataBuf = (ClientTransferRobotProto32)(ev.proto);
            // Only robot_protodata_len bytes go to the encoder; for example, a length of 20 in a
            // 32-byte array passes 20 bytes.
            data = GetSubData(dataBuf.robot_protodata, dataBuf.robot_protodata_len);
        }
        else if (ev.id == ProtoDef.ClientTransferRobotProto64)
        {
            var dataBuf = (ClientTransferRobotProto64)(ev.proto);
            data = GetSubData(dataBuf.robot_protodata, dataBuf.robot_protodata_len);
        }
        else if (ev.id == ProtoDef.ClientTransferRobotProto128)
        {
            var dataBuf = (ClientTransferRobotProto128)(ev.proto);
            data = GetSubData(dataBuf.robot_protodata, dataBuf.robot_protodata_len);
        }
        else if (ev.id == ProtoDef.ClientTransferRobotProto256)
        {
            var dataBuf = (ClientTransferRobotProto256)(ev.proto);
            data = GetSubData(dataBuf.robot_protodata, dataBuf.robot_protodata_len);
        }
        else if (ev.id == ProtoDef.ClientTransferRobotProto512)
        {
            var dataBuf = (ClientTransferRobotProto512)(ev.proto);
            data = GetSubData(dataBuf.robot_protodata, dataBuf.robot_protodata_len);
        }
        else
        {
            data = null;
        }
        RmProtoOptimizer.rm_proto_optim_encode_in(desc, data,(UInt16)data.Length, (UInt64)DateTime.Now.Ticks / 10);
    }

    /// <summary>
    /// GetSubData copies the first len bytes into a new array; if len exceeds input.Length,
    /// Array.Copy throws ArgumentException.
    /// </summary>
    public byte[] GetSubData(byte[] input, int len)
    {
        byte[] data = new byte[len];
        Array.Copy(input, data, len);
        return data;
    }
}
