using System.Collections.Generic;

/// <summary>
/// 线程池: holds every event loop of the client and starts the worker threads that serve them.
/// MainLoop is pumped by GameManager on the main thread; each other loop is run by its own thread.
/// </summary>
public class ThreadPool
{
    private static ThreadPool m_ins;
    public static EventLoop MainLoop = new EventLoop { name = "MainLoop" };
    public static EventLoop PortLoop = new EventLoop { name = "PortLoop" };
    public static EventLoop CCSPortLoop = new EventLoop { name = "CCSPortLoop" };
    public static EventLoop VideoPortLoop = new EventLoop { name = "VideoPortLoop" };
    public static EventLoop RedundancyDownLinkLoop = new EventLoop { name = "RedundancyDownLinkLoop" };
    public static EventLoop RedundancyUpLinkLoop = new EventLoop { name = "RedundancyUpLinkLoop" };

    private List<WorkerThread> m_threads = new List<WorkerThread>();

    public static ThreadPool Instance
    {
        get
        {
            if (m_ins == null)
            {
                m_ins = new ThreadPool();
            }
            return m_ins;
        }
    }

    /// <summary>
    /// The redundancy threads run for the whole life of the client; the serial threads start on request.
    /// </summary>
    private ThreadPool()
    {
        StartThread(new RedundancyDownLinkThread(RedundancyDownLinkLoop));
        StartThread(new RedundancyUpLinkThread(RedundancyUpLinkLoop));
    }

    private void StartThread(WorkerThread thread)
    {
        lock (m_threads)
        {
            m_threads.Add(thread);
        }
        thread.Start();
    }

    //遥控器串口线程
    public void InitSeriralThread()
    {
        StartThread(new SerialPortThread(PortLoop));
    }

    //自定义控制器串口线程
    public void InitCCSSeriralThread()
    {
        StartThread(new CCSPortThread(CCSPortLoop));
    }

    //图传串口线程
    public void InitVideoSeriralThread()
    {
        StartThread(new VideoSerialPortThread(VideoPortLoop));
    }

    /// <summary>
    /// Closes the server connection (its reader thread ends), posts the quit event to every worker
    /// loop and waits for each thread to end.
    /// </summary>
    public void ExitAllSubThread()
    {
        UINetManager.Shutdown();
        lock (m_threads)
        {
            foreach (var thread in m_threads)
            {
                thread.Loop.PostEvent(new QuitAllThreadEvent());
            }
            foreach (var thread in m_threads)
            {
                thread.Join();
            }
            m_threads.Clear();
        }
        m_ins = null;
        Debuger.Log(DebugLogEnum.GAMESERVICE, "All sub threads exited");
    }
}
