/*
 * Checks the event loop's dispatch rules. PostEvent queues until the loop is pumped, while
 * SendEvent dispatches at once. A handler whose parameter type does not match the event is logged
 * as an error and dispatch goes on. Notifier.Clear removes only what that notifier registered.
 */
using System;
using Xunit;

// The engine stand-in holds one scene and the event loops are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EventLoopTests
{
    class PingEvent : BaseEvent
    {
        /// <summary>
        /// The handlers are registered under the same id 326, which routes this event to them.
        /// </summary>
        public PingEvent() : base(326) { }
    }

    [Fact]
    public void PostedEventReachesHandlerWhenPumped()
    {
        var loop = new EventLoop();
        int got = 0;
        new Notifier(loop).AddEvent(326, new Action<PingEvent>(e => got++));
        loop.PostEvent(new PingEvent());
        Assert.Equal(0, got);
        TestLoop.Pump(loop);
        Assert.Equal(1, got);
    }

    [Fact]
    public void HandlerThatCannotTakeTheEventIsLoggedAndTheLoopGoesOn()
    {
        var loop = new EventLoop();
        var errors = new System.Collections.Generic.List<string>();
        Action<string> old = Debuger.ErrorOutput;
        Debuger.ErrorOutput = errors.Add;
        // The handler takes a RecvProtoEvent, so calling it with a PingEvent fails. The error line
        // naming the event id is expected, and SendEvent returns without throwing.
        loop.AddEvent(326, new Action<RecvProtoEvent>(e => { }));
        try
        {
            loop.SendEvent(new PingEvent());
        }
        finally
        {
            Debuger.ErrorOutput = old;
        }
        Assert.Contains("[GAMESERVICE] ERROR 事件ID : 326", errors);
    }

    [Fact]
    public void ClearRemovesOnlyItsOwnRegistrations()
    {
        var loop = new EventLoop();
        int mine = 0, other = 0;
        var a = new Notifier(loop);
        a.AddEvent(326, new Action<PingEvent>(e => mine++));
        new Notifier(loop).AddEvent(326, new Action<PingEvent>(e => other++));
        a.Clear();
        loop.PostEvent(new PingEvent());
        TestLoop.Pump(loop);
        Assert.Equal(0, mine);
        Assert.Equal(1, other);
    }
}
