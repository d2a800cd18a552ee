/// <summary>
/// Id 2001. 自己的基地被击中时 MessageListener 发出; teamId 0 红, 1 蓝.
/// </summary>
public class UIBaseBeHitEvent : BaseEvent
{
    public int teamId;
    public UIBaseBeHitEvent(int _teamId) : base(2001)
    {
        teamId = _teamId;
    }
}
