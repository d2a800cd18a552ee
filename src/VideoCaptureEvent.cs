/// <summary>
/// Holds a status value and passes 322 to BaseEvent, also kept in the readonly protoid field.
/// </summary>
public class VideoCaptureEvent : BaseEvent
{
    public int status;
    public readonly int protoid = 322;
    public VideoCaptureEvent() : base(322)
    {
    }
}
