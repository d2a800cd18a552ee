using UnityEngine;

/// <summary>
/// Frames as the player runs them, the main loop pumped first as GameManager.Update does.
/// </summary>
static class TestLoop
{
    public static void Pump(EventLoop loop)
    {
        BaseEvent ev;
        while ((ev = loop.GetEvent()) != null)
        {
            loop.SendEvent(ev);
        }
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Pump(ThreadPool.MainLoop);
            PlayerLoop.RunFrame();
        }
    }

    // Posts a proto on the main loop as the net reader does.
    public static void Post(int id, object proto) => ThreadPool.MainLoop.PostEvent(new RecvProtoEvent(id) { proto = proto });
}
