/// <summary>
/// Holds a single robotid and passes 325 to the BaseEvent constructor.
/// </summary>
public class RightClieckMapEvent : BaseEvent
{
    public int robotid;
    public RightClieckMapEvent() : base(325)
    {
    }
}
