/// <summary>
/// Registers handlers on one event loop and posts events to any loop.
/// </summary>
public interface INotifier
{
    void AddEvent(int id, System.Delegate del);
    void RemoveEvent(int id, System.Delegate del);
    void SendEvent(BaseEvent ev);
    void PostEvent(EventLoop loop, BaseEvent ev);
    void Clear();
}
