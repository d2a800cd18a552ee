/// <summary>
/// Passes 321 to BaseEvent and keeps that same value in the readonly protoid field.
/// </summary>
public class ResetAllModuleEvent : BaseEvent
{
    public readonly int protoid = 321;

    public ResetAllModuleEvent() : base(321)
    {
        
    }
}
