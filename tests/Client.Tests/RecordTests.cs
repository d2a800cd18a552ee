/*
 * Drives RmRecorder through game-progress events posted to ThreadPool.MainLoop and delivered by
 * TestLoop frames, checking when recording starts and stops, how the file is named, and that a
 * non-empty file lands in the video folder. The class fixture builds the camera scene once, while
 * the test constructor resets the shared ClientDataManager fields that the file name depends on.
 * Dispose leaves the recorder stopped, using two NotStarted syncs because a stop less than a
 * second after a start is refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using static TestLoop;

/// <summary>
/// Recording tests touch the RmRecorder singleton and the shared data, so they never run in
/// parallel.
/// </summary>
[CollectionDefinition("Record", DisableParallelization = true)]
public class RecordCollection { }

/// <summary>
/// "Main Camera" with RmRecorder (targetCamera set) and RMVideoRecoder, as the scene has them; kept for
/// the whole class.
/// </summary>
public class RecordScene : IDisposable
{
    public readonly GameObject cam = new GameObject("Main Camera");

    public RecordScene()
    {
        RmRecorder rec = cam.AddComponent<RmRecorder>();
        rec.targetCamera = cam.AddComponent<Camera>();
        cam.AddComponent<RMVideoRecoder>();
        // The client has been running for a while before a match.
        PlayerLoop.RunFrames(60);
    }

    public void Dispose()
    {
        // Removes the camera and its recorders once the whole class has run.
        PlayerLoop.DestroyNow(cam);
    }
}

[Collection("Record")]
public class RecordTests : IClassFixture<RecordScene>, IDisposable
{
    private readonly ClientDataManager m_data = ClientDataManager.Instance;
    /// <summary>
    /// RmRecorder writes its output to this folder under the test base directory.
    /// </summary>
    private static readonly string VideoDir = AppDomain.CurrentDomain.BaseDirectory + "/video/";

    public RecordTests(RecordScene scene)
    {
        // A new instance is built for each test, so these shared singleton fields start from the
        // same values every time.
        m_data.IsRecordVideo = 1;
        m_data.LoginStatus = (int)ConnectStatus.Logined;
        m_data.teamInfos[0].college_name = "红方大学";
        m_data.teamInfos[1].college_name = "Blue";
        m_data.currentRound = 1;
        m_data.totalRound = 3;
        m_data.ClientTeamID = 0;
        m_data.robotID = 3;
    }

    public void Dispose()
    {
        // The first NotStarted may be refused if recording began less than a second ago; after 40
        // frames the second stop is accepted.
        Sync(GameStatus.NotStarted);
        Frames(40);
        Sync(GameStatus.NotStarted);
        m_data.LoginStatus = 0;
    }

    private static void Progress(GameStatus s)
    {
        // Delivers progress through the CurGameProgressAck path; Sync uses the FirstSyncAck path,
        // and both need one frame for the handler to run.
        ThreadPool.MainLoop.PostEvent(new RecvProtoEvent(ProtoDef.CurGameProgressAck) { proto = new CurrentProgress { curProgress = (byte)s } });
        Frames(1);
    }

    private static void Sync(GameStatus s)
    {
        var first = new FirstSync();
        first.battleFirstData.progress = (byte)s;
        ThreadPool.MainLoop.PostEvent(new RecvProtoEvent(ProtoDef.FirstSyncAck) { proto = first });
        Frames(1);
    }

    /// <summary>
    /// 1 while recording, 0 otherwise.
    /// </summary>
    private static int Recording => RmRecorder.Instance.IsRecording();

    [Fact]
    public void FileNameHasTimeCollegesCutTo18RoundAndRedSeat()
    {
        m_data.teamInfos[1].college_name = "ABCDEFGHIJKLMNOPQRSTUV";
        string name = RmRecorder.Instance.GetFilePath();
        // The blue name is 22 characters long and is cut to its first 18; red seat 3 gives the
        // suffix R3.
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d_\d\d_\d\d 红方大学VSABCDEFGHIJKLMNOPQR 第1OF3局 R3$", name);
    }

    [Fact]
    public void ReservedCharacterInANameGivesRedVsBlueAndBlueSeat()
    {
        // The ':' in the red name makes both names fall back to Red and Blue; team 1 with robot
        // 104 gives the suffix B4.
        m_data.teamInfos[0].college_name = "A:B";
        m_data.ClientTeamID = 1;
        m_data.robotID = 104;
        Assert.EndsWith(" Red VS Blue 第1OF3局 B4", RmRecorder.Instance.GetFilePath());
    }

    [Fact]
    public void BattleRecordsAndResultStopsFiveSecondsLaterIntoVideoFolder()
    {
        m_data.teamInfos[0].college_name = "RecRed";
        Progress(GameStatus.Playing);
        Assert.Equal(1, Recording);
        // Lets recording run for a while before the match ends.
        Frames(45);
        Progress(GameStatus.End);
        // Still recording 140 frames after End, and stopped 15 frames later.
        Frames(140);
        Assert.Equal(1, Recording);
        Frames(15);
        Assert.Equal(0, Recording);
        string file = null;
        // Polls for up to about ten seconds for the finished file, matched by its college, round
        // and seat suffix.
        for (int i = 0; i < 100 && file == null; i++, Thread.Sleep(100))
        {
            file = Directory.GetFiles(VideoDir, "*RecRedVSBlue 第1OF3局 R3.mkv").FirstOrDefault();
        }
        Assert.NotNull(file);
        Assert.True(new FileInfo(file).Length > 0);
    }

    [Fact]
    public void StopUnderOneSecondIsRefusedThenNotStartedStopsAtOnce()
    {
        Sync(GameStatus.Playing);
        // Five frames is too soon for a stop, so the first NotStarted is ignored.
        Frames(5);
        Sync(GameStatus.NotStarted);
        Assert.Equal(1, Recording);
        Frames(40);
        Sync(GameStatus.NotStarted);
        Assert.Equal(0, Recording);
    }

    [Fact]
    public void LogoutStopsRecording()
    {
        // Prepare starts recording as well, not only Playing.
        Sync(GameStatus.Prepare);
        Frames(40);
        Assert.Equal(1, Recording);
        var log = new List<string>();
        Action<string> old = Debuger.LogOutput;
        // Captures Debuger output while LoginStatus drops to 0; the previous output is restored
        // before any assertion can throw.
        Debuger.LogOutput = log.Add;
        m_data.LoginStatus = 0;
        Frames(3);
        Debuger.LogOutput = old;
        Assert.Equal(0, Recording);
        // No frame reaches the writer once it is released.
        Assert.DoesNotContain(log, l => l.Contains("not written"));
    }

    [Fact]
    public void DestroyedRecorderNoLongerFollowsProgress()
    {
        // A second recorder runs one frame and is destroyed, so the progress log line must then
        // appear only once, from the scene's recorder.
        var other = new GameObject("Other Camera").AddComponent<RMVideoRecoder>();
        PlayerLoop.RunFrame();
        PlayerLoop.DestroyNow(other.gameObject);
        var log = new List<string>();
        Action<string> old = Debuger.LogOutput;
        Debuger.LogOutput = log.Add;
        Progress(GameStatus.Prepare);
        Debuger.LogOutput = old;
        Assert.Single(log, l => l.Contains("OnCurGameProgress progress:2"));
    }

    [Fact]
    public void RecordOffRecordsNothing()
    {
        // With IsRecordVideo off, neither sync path starts a recording.
        m_data.IsRecordVideo = 0;
        Sync(GameStatus.Playing);
        Frames(2);
        Assert.Equal(0, Recording);
    }
}
