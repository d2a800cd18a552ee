/// <summary>
/// Holds curProgress and an isPause flag, and passes 326 to the BaseEvent constructor.
/// </summary>
public class GameProgressNotifyEvent : BaseEvent
{
    public int curProgress;
    public bool isPause;
    public GameProgressNotifyEvent() : base(326)
    {
    }
}
