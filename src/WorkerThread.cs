using System.Threading;

/// <summary>
/// A background thread that serves one event loop; WorkerProc runs until it reads the quit event.
/// </summary>
public abstract class WorkerThread
{
    protected EventLoop m_loop;
    private Thread m_thread;

    public WorkerThread(EventLoop loop)
    {
        m_loop = loop;
    }

    public EventLoop Loop
    {
        get { return m_loop; }
    }

    protected abstract void WorkerProc();

    public void Start()
    {
        m_thread = new Thread(WorkerProc);
        m_thread.IsBackground = true;
        m_thread.Name = GetType().Name;
        m_thread.Start();
    }

    public void Join()
    {
        m_thread.Join();
    }
}
