/*
 * RedundancyUpLinkThread runs the native decoder. Its handler, run from RedundancyUpLinkLoop,
 * pushes received data in. Whenever that loop's queue is empty, the thread drains each decoded
 * packet, wraps it in the smallest ClientTransferRobotProto size class that holds it (32, 64, 128,
 * 256 or 512 bytes) and sends it through UINetManager. Decoded byte counts are summed and
 * published once a second as the up speed. A QUIT_THREAD event ends the loop, after which the
 * handler is removed and the unmanaged buffer is freed.
 */
using System;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

public class RedundancyUpLinkThread : WorkerThread
{
    private INotifier notifier;
    private IntPtr desc;
    private IntPtr buf;
    private byte[] buf_output;

    private FileStream stream;
    private BinaryWriter writer1;
    Int64 cur_time_stap, last_time_stap;
    /// <summary>
    /// Unlike the down-link counter, this one is per instance.
    /// </summary>
    UInt32 bandwidth = 0;
    System.Random random;
    public RedundancyUpLinkThread(EventLoop loop):base(loop){}

    protected override void WorkerProc()
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, "RedundancyUpLinkThread Thread Start");
        notifier = new Notifier(ThreadPool.RedundancyUpLinkLoop);
        var thisLoop = ThreadPool.RedundancyUpLinkLoop;
        notifier.AddEvent((int)LocalNetEventID.REDU_UP_PROTO_REQ, new Action<RedundancyUpLinkEvent>(OnRedundancyUpLink));

        desc = RmProtoOptimizer.rm_proto_optim_encode_init();
        // The decoder writes each packet into this 350-byte unmanaged block, which OnDestroy
        // frees.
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
                        // ret is the decoded packet's byte count; 0 means nothing is pending and
                        // ends the drain.
                        var ret = RmProtoOptimizer.rm_proto_optim_decode_out(desc, buf);
                        if (ret == 0)
                        {
                            break;
                        }
                        bandwidth += (UInt32)ret;
                        // Only ret bytes are copied, so bytes past ret in buf_output still hold an
                        // earlier packet's data.
                        Marshal.Copy(buf, buf_output, 0, ret);
                        // The first size class not smaller than ret is chosen. For example, ret =
                        // 100 fails the 32 and 64 checks and becomes a 128-byte proto with
                        // robot_protodata_len 100.
                        if (ret <= 32)
                        {
                            ClientTransferRobotProto32 client = new ClientTransferRobotProto32();
                            client.robot_protodata = Utility.GetSubData(buf_output,32);
                            // robot_protodata_len carries the real size, and the receiver trims
                            // the fixed array with it.
                            client.robot_protodata_len = (UInt16)ret;
                            var data = ProtoManager.StructToBytes(client);
                            UINetManager.Instance.SendProto(ProtoDef.ClientTransferRobotProto32,data,data.Length);
                        }
                        else if (ret <= 64)
                        {
                            ClientTransferRobotProto64 client = new ClientTransferRobotProto64();
                            client.robot_protodata = Utility.GetSubData(buf_output,64);
                            client.robot_protodata_len = (UInt16)ret;
                            var data = ProtoManager.StructToBytes(client);
                            UINetManager.Instance.SendProto(ProtoDef.ClientTransferRobotProto64, data, data.Length);
                        }
                        else if (ret <= 128)
                        {
                            ClientTransferRobotProto128 client = new ClientTransferRobotProto128();
                            client.robot_protodata = Utility.GetSubData(buf_output,128);
                            client.robot_protodata_len = (UInt16)ret;
                            var data = ProtoManager.StructToBytes(client);
                            UINetManager.Instance.SendProto(ProtoDef.ClientTransferRobotProto128, data, data.Length);
                        }
                        else if (ret <= 256)
                        {
                            ClientTransferRobotProto256 client = new ClientTransferRobotProto256();
                            client.robot_protodata = Utility.GetSubData(buf_output,256);
                            client.robot_protodata_len = (UInt16)ret;
                            var data = ProtoManager.StructToBytes(client);
                            UINetManager.Instance.SendProto(ProtoDef.ClientTransferRobotProto256, data, data.Length);
                        }
                        else if (ret <= 512)
                        {
                            ClientTransferRobotProto512 client = new ClientTransferRobotProto512();
                            // buf_output holds only 350 bytes, so this case allocates the full
                            // 512-byte array and copies just ret bytes into it.
                            client.robot_protodata = new byte[512];
                            Array.Copy(buf_output, client.robot_protodata, ret);
                            client.robot_protodata_len = (UInt16)ret;
                            var data = ProtoManager.StructToBytes(client);
                            UINetManager.Instance.SendProto(ProtoDef.ClientTransferRobotProto512, data, data.Length);
                        }
                    }
                    Thread.Sleep(1);
                }
                else
                {
                    if (baseEvent.id == (int)NetEventID.QUIT_THREAD)
                    {
                        break;
                    }
                    thisLoop.SendEvent(baseEvent);
                }
                // 每1秒计算带宽
                cur_time_stap = DateTime.Now.Ticks;
                // 10,000,000 ticks is one second; with last_time_stap starting at 0, the first
                // pass publishes immediately.
                if (cur_time_stap - last_time_stap > 10000000)
                {
                    last_time_stap = cur_time_stap;
                    // The published value is the number of decoded bytes output since the previous
                    // publish.
                    ClientDataManager.Instance.vtm_up_speed = bandwidth;
                    bandwidth = 0;
                }
            }
            catch (Exception e)
            {
                // A failure is logged and the loop continues; only QUIT_THREAD ends it.
                Debuger.Log(DebugLogEnum.GAMESERVICE, e.Message);
                Debuger.Log(DebugLogEnum.GAMESERVICE, e.Source);
                Debuger.Log(DebugLogEnum.GAMESERVICE, e.StackTrace);
            }
        }

        OnDestroy();
        Debuger.Log(DebugLogEnum.GAMESERVICE, "RedundancyUpLinkThread Thread Exit");
    }

    //start private function
    private void OnRedundancyUpLink(RedundancyUpLinkEvent ev)
    {
        // The data length is cast to UInt16, so inputs over 65535 bytes wrap to a smaller length.
        RmProtoOptimizer.rm_proto_optim_decode_in(desc, ev.data, (UInt16)ev.data.Length);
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
}
