/*
 * Starts the client's device side. Awake loads the video channel and video config CSV files from
 * StreamingAssets. Start creates the serial and custom controller threads and, for video versions
 * 1 and 2, the video serial thread, their managers and an event that switches automatic IP on.
 * OnDestroy posts the matching off event, a saver-off event when the NDI saver is enabled, and a
 * request to close the custom controller port. Start also reads the screen recording option from
 * Config/Record.txt.
 */
using System;
using UnityEngine;
using System.Net.Sockets;
using System.IO;
using Klak.Ndi;
using System.Threading;
using System.Net.NetworkInformation;
using UnityEngine.UI;
using RM_UI;

public class ClientManager : MonoBehaviour
{
    ClientDataManager m_data;
    Notifier m_notifier;
    public Camera clientCamera;

    void Awake()
    {
        m_data = ClientDataManager.Instance;
        m_data.isRMClient = true;

        VideoRobotIDChannel rcd = VideoRobotIDChannel.Instance;
        rcd.LoadChannelsConfig(Path.Combine(Application.streamingAssetsPath, "Config/videoChannelConfig.csv"));

        VideoConfig config = VideoConfig.Instance;
        config.LoadConfigData(Path.Combine(Application.streamingAssetsPath, "Config/videoConfigData.csv"));
        config.LoadConfig(Path.Combine(Application.streamingAssetsPath, "Config/videoConfig.csv"));
        config.SetCurrentChannel();

    }

    // Use this for initialization
    void Start()
    {
        
        m_notifier = new Notifier(ThreadPool.MainLoop);
        ThreadPool.Instance.InitSeriralThread();
        ThreadPool.Instance.InitCCSSeriralThread();

        // Reading Instance builds each manager, which registers its status handler on the main
        // loop that the threads started above report through.
        CCSPortManager ccsportmgr = CCSPortManager.Instance;
        SerialPortManager portmgr = SerialPortManager.Instance;
        if (VideoConfig.Instance.video_version == 1 || VideoConfig.Instance.video_version == 2)
        {
            ThreadPool.Instance.InitVideoSeriralThread();
            VideoSerialPortManager videoportmgr = VideoSerialPortManager.Instance;
            //视频ip协议
            SendOpenAutoIPEvent ev = new SendOpenAutoIPEvent();
            ev.isOpen = true;
            ev.path = Application.streamingAssetsPath;
            m_notifier.PostEvent(ThreadPool.VideoPortLoop, ev);

        }

        //检查是否需要录制本地视频文件用于录屏：
        try
        {
            string recordConfigPath = Path.Combine(Application.streamingAssetsPath, "Config/Record.txt");
            // A missing file means 0. A file that does not parse leaves IsRecordVideo unchanged;
            // the exception is logged.
            if (File.Exists(recordConfigPath))
            {
                string configData = File.ReadAllText(recordConfigPath);
                // int.Parse accepts only an integer such as "1"; any other text throws and is
                // caught below.
                m_data.IsRecordVideo = int.Parse(configData);
                Debuger.Log(DebugLogEnum.GAMESERVICE, string.Format("录屏选项为 {0}", m_data.IsRecordVideo));
            }
            else
            {
                m_data.IsRecordVideo = 0x00;
            }
        }
        catch (System.Exception e)
        {
            Debuger.Log(DebugLogEnum.GAMESERVICE, e.Message);
        }


    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnDestroy()
    {
        // Uses the same version test as Start, so the off event is only posted when the video
        // thread was started.
        if (VideoConfig.Instance.video_version == 1 || VideoConfig.Instance.video_version == 2)
        {
            //视频ip协议
            SendOpenAutoIPEvent ev = new SendOpenAutoIPEvent();
            ev.isOpen = false;
            ev.path = "";
            m_notifier.PostEvent(ThreadPool.VideoPortLoop, ev);
        }

        if (NDIConfig.Instance.enableSaver == 1)
        {
            //视频保存协议
            SendOpenNDISaverEvent evsaver = new SendOpenNDISaverEvent();
            evsaver.isOpen = false;
            evsaver.path = Application.streamingAssetsPath;
            m_notifier.PostEvent(ThreadPool.VideoPortLoop, evsaver);
        }

        m_notifier.Clear();

        // This only posts a close request; the custom controller thread closes the port when it
        // handles the event.
        CCSPortManager.Instance.ClosePort();
    }
}
