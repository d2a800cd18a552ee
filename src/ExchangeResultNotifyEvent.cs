/// <summary>
/// Holds robotid, exchangeItem and result, and passes 327 to the BaseEvent constructor.
/// </summary>
public class ExchangeResultNotifyEvent : BaseEvent
{
    public int robotid;
    public int exchangeItem;
    public int result;
    public ExchangeResultNotifyEvent() : base(327)
    {
    }
}
