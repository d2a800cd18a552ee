/*
 * Drives the screen recorder from match progress messages. First-sync and progress-change events
 * start a recording when the match enters Prepare or Playing, and on first sync also
 * RefereeWaiting. They stop it five seconds after End and stop it at once on NotStarted. The local
 * progress field filters out repeated progress messages and gates the delayed stop. Each frame it
 * also stops a running recording once the client is no longer logged in, and OnDestroy stops
 * recording and clears the subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RMVideoRecoder : MonoBehaviour
{
    ClientDataManager mBattleData;
    private INotifier notifier;
    /// <summary>
    /// Last match progress seen, with -1 meaning none yet; it is reset to -1 on losing login so the
    /// next progress message is not dropped as a repeat.
    /// </summary>
    private int progress = -1;
    void Start()
    {
        mBattleData = ClientDataManager.Instance;
        notifier = new Notifier(ThreadPool.MainLoop);
        progress = -1;
        notifier.AddEvent(ProtoDef.CurGameProgressAck, OnCurGameProgress);
        notifier.AddEvent(ProtoDef.FirstSyncAck, OnFirstSync);
        RmRecorder.Instance.SetStartRecoredEvent(StartRecordingCallBack);
        RmRecorder.Instance.SetStopRecoredEvent(StopRecordingCallBack);
    }

    /// <summary>
    /// 开始录屏回调
    /// </summary>
    void StartRecordingCallBack()
    {
        Debuger.Log(DebugLogEnum.RECORD, "RmRecorder  callback开始录制视频");
    }
    /// <summary>
    /// 结束录屏回调
    /// </summary>
    void StopRecordingCallBack()
    {
        Debuger.Log(DebugLogEnum.RECORD, "RmRecorder  callback结束录制视频");
    }
    //连接状态中断 非下线也关闭录屏
    private void Update()
    {
        if (RmRecorder.Instance.IsRecording() == 1 && mBattleData.LoginStatus != (int)ConnectStatus.Logined)
        {
            progress = -1;
            StopRecording();
        }
    }

    /// <summary>
    /// Restarts rather than skips: a running recording is asked to stop, then the coroutine waits
    /// one frame at a time until the recorder reports idle (0) before starting, so each call begins
    /// a new file.
    /// </summary>
    public IEnumerator StartRecording()
    {
        if (RmRecorder.Instance.IsRecording() == 1)
        {
            RmRecorder.Instance.StopRecord();
        }
        while (RmRecorder.Instance.IsRecording() != 0)
        {
            yield return 0;
        }
        // The recorder itself also refuses to start when video recording is switched off in the
        // shared data.
        if (CanRecording())
        {
            RmRecorder.Instance.StartRecord();
        }
    }

    public IEnumerator StopRecordingDelay()
    {
        // Counts 5 s of scaled frame time so the end of the match is still captured. A progress
        // that has left End by then has started its own recording, which is kept.
        float elapsed = 0;
        while (elapsed < 5)
        {
            elapsed += UnityEngine.Time.deltaTime;
            yield return 0;
        }

        if (RmRecorder.Instance.IsRecording() == 1 && progress == (int)GameStatus.End)
        {
            Debuger.Log(DebugLogEnum.RECORD, $"fuc:StopRecordingDelay 录屏中，停止录屏");
            RmRecorder.Instance.StopRecord();
        }
    }

    public void StopRecording()
    {
        if (RmRecorder.Instance.IsRecording() == 1)
        {
            Debuger.Log(DebugLogEnum.RECORD, $"fuc:StopRecording 录屏中，停止录屏");
            RmRecorder.Instance.StopRecord();
        }
    }

    /// <summary>
    /// Stops any recording and clears the notifier so the handlers no longer run on a destroyed
    /// component.
    /// </summary>
    private void OnDestroy()
    {
        StopRecording();
        if (notifier != null)
        {
            notifier.Clear();
        }
    }

    #region 录屏逻辑

    //开始-比赛进行中，有一个结果了，停止——比赛结束后；
#pragma warning disable IDE0060 // Remove unused parameter
    private void OnFirstSync(RecvProtoEvent ev)
    {
        // Initial state sync: copies the pause flag and progress into the shared data, then maps
        // the progress to the same start and stop actions as a progress change. Unlike
        // OnCurGameProgress, it acts even when the progress equals the cached one.
        FirstSync proto = (FirstSync)ev.proto;

        mBattleData.isPaused = proto.battleFirstData.isPaused == 1;    //暂停状态
        mBattleData.GameProgressStatus = proto.battleFirstData.progress;
        progress = proto.battleFirstData.progress;

        Debuger.Log(DebugLogEnum.RECORD, $"*************OnFirstSync progress:{progress} *************");
        if (mBattleData.GameProgressStatus == (int)GameStatus.Playing)
        {
            StartCoroutine(StartRecording());
        }
        else if (mBattleData.GameProgressStatus == (int)GameStatus.End)
        {
            StartCoroutine(StopRecordingDelay());
        }
        else if (mBattleData.GameProgressStatus == (int)GameStatus.Prepare || mBattleData.GameProgressStatus == (int)GameStatus.RefereeWaiting)
        {
            StartCoroutine(StartRecording());
        }
        else if (mBattleData.GameProgressStatus == (int)GameStatus.NotStarted)
        {
            StopRecording();
        }
    }
#pragma warning restore IDE0060

    void OnCurGameProgress(RecvProtoEvent ev)
    {
        var nowdata = (CurrentProgress)ev.proto;

        //相同状态退出
        if (progress == nowdata.curProgress)
        {
            return;
        }

        // Stored before dispatch because StopRecordingDelay checks it five seconds later.
        progress = nowdata.curProgress;
        Debuger.Log(DebugLogEnum.RECORD, $"*************OnCurGameProgress progress:{progress} *************");
        if (nowdata.curProgress == (int)GameStatus.Playing)
        {
            StartCoroutine(StartRecording());

        }
        else if (nowdata.curProgress == (int)GameStatus.End)
        {
            StartCoroutine(StopRecordingDelay());
        }
        else if (nowdata.curProgress == (int)GameStatus.Prepare)
        {
            StartCoroutine(StartRecording());
        }
        else if (nowdata.curProgress == (int)GameStatus.NotStarted)
        {

            StopRecording();
        }
    }


    public bool CanRecording()
    {
        // Login status is the only condition checked here.
        if (mBattleData.LoginStatus != (int)ConnectStatus.Logined)
        {
            Debuger.Log(DebugLogEnum.RECORD, "客户端未登录，不录屏");
            return false;
        }
        return true;
    }

    #endregion


}
