/*
 * Runs a client start-up end to end: builds the manager objects, runs one frame so they load
 * language, config and video settings, then checks that an event posted on the main loop reaches a
 * notifier on the next frame, and that destroying the object makes each worker thread print its
 * exit line.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    class PingEvent : BaseEvent
    {
        public PingEvent() : base(326) { }
    }

    [Fact]
    public void ClientStartsPumpsMainLoopEachFrameAndStopsItsThreadsOnDestroy()
    {
        var log = new StringWriter();
        TextWriter saved = Console.Out;
        // Console output is captured so the thread exit lines can be checked after destruction;
        // the finally block restores the original writer.
        Console.SetOut(log);
        try
        {
            var go = new GameObject("GameManager");
            go.AddComponent<GameManager>();
            go.AddComponent<ClientManager>();
            PlayerLoop.RunFrame();
            Assert.NotEqual("Message_PreparationStage", LanguageManager.GetString("Message_PreparationStage"));
            Assert.Equal(6001, ConfigManager.Instance.serverPort);
            Assert.Equal(2, VideoConfig.Instance.video_version);
            Assert.Equal(1, ClientDataManager.Instance.IsRecordVideo);

            int got = 0;
            var notifier = new Notifier(ThreadPool.MainLoop);
            notifier.AddEvent(326, new Action<PingEvent>(e => got++));
            ThreadPool.MainLoop.PostEvent(new PingEvent());
            PlayerLoop.RunFrame();
            // The handler is removed before asserting, so later frames cannot raise the count past
            // one.
            notifier.Clear();
            Assert.Equal(1, got);

            PlayerLoop.DestroyNow(go);
            string text = log.ToString();
            foreach (string exit in new[] { "PortThread Exit", "CCS PortThread Exit", "Video PortThread Exit",
                "RedundancyDownLinkThread Thread Exit", "RedundancyUpLinkThread Thread Exit", "All sub threads exited" })
            {
                Assert.Contains(exit, text);
            }
        }
        finally
        {
            Console.SetOut(saved);
            // The port loop queues are cleared even when an assertion fails.
            ThreadPool.PortLoop.ClearEventQueue();
            ThreadPool.CCSPortLoop.ClearEventQueue();
            ThreadPool.VideoPortLoop.ClearEventQueue();
        }
    }
}
