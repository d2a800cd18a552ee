/*
 * Records the main camera to a video file through a native ffmpeg_writer library. StartRecord
 * picks a temp folder and a name built from the match data, initialises the writer at 1920x1080
 * and 30 fps with the NVENC or x264 H.264 encoder depending on the graphics vendor, and starts the
 * OnFrame coroutine. That coroutine renders the camera off-screen at the end of each frame, reads
 * the pixels back and feeds them to the writer. StopRecord finalises and releases the writer, then
 * moves the file from the temp folder to the video folder under a freshly built name on a worker
 * task. The isRecording state gates every step, and InitRecord must run from Start before any
 * recording begins.
 */
using DG.Tweening;
using System;
using System.Runtime.InteropServices;
using System.Collections;
using UnityEngine;
using System.IO;
using System.Threading.Tasks;

/// <summary>
/// Encoder names handed to the native writer; StartRecord only ever picks h264_nvenc or libx264.
/// </summary>
public class RecordEncoderType
{
    // NVidia GPU
    public static string h264_nvenc = "h264_nvenc";
    public static string hevc_nvenc = "hevc_nvenc";
    // CPU
    public static string libx264 = "libx264";
    public static string libx265 = "libx265";
}
//必须挂载在主相机上！
public class RmRecorder : MonoSingleton<RmRecorder>
{
    public const string TAG = "RmRecorder ";
    /// <summary>
    /// Seconds per output frame at 30 fps; OnFrame feeds one copy of the latest image for each such
    /// interval of accumulated frame time.
    /// </summary>
    private static float FPS30DELTATIME = 0.0333333333333f;

    public Camera targetCamera;

    /// <summary>
    /// Off-screen 1920x1080 BGRA target the camera renders into for capture, so the on-screen
    /// output is not what gets read back.
    /// </summary>
    RenderTexture frameBuffer;
    // 必须挂载主摄像机的原因是，主摄像机会将GL渲染到主屏幕。
    // 如果不挂载到主摄像机，测试时得到黑屏，因为别的相机把GL清空了。
    private static byte[] pixelBuffer = null;
    /// <summary>
    /// Staging texture for synchronous ReadPixels, created only when async GPU readback is
    /// unsupported and left null otherwise.
    /// </summary>
    Texture2D readbackBuffer;
    private string graphicsDeviceVendor;
    private float frame_timer;//用来记录多个帧用的，因为GPU输出30帧，但是输出帧率是60帧的
    private int _lastFrameCount;//单帧录制
    private Action StartRecoredEvent;
    private Action StopRecoredEvent;
    private int isRecording = 0;//1开始2结束0未开始
    /// <summary>
    /// Temp path of the file being written; StopRecord checks for this exact path before moving it.
    /// </summary>
    private string curRecordVideoFile;

    private ClientDataManager BattleData;

    // 录制的时间，单位秒
    float record_during = 0;
    #region ffmpeg_writer.dll
    /// <summary>
    /// StartRecord calls Init then Start, OnFrame calls FeedIMG with one whole BGRA frame, and
    /// StopRecord calls Stop, Finished and Release in that order.
    /// </summary>
    [DllImport("ffmpeg_writer", EntryPoint = "ffmpeg_writer_Init")]
    public static extern bool ffmpeg_writer_Init(int img_w, int img_h, FFMPEG_PixFormat img_type, float fps, [MarshalAs(UnmanagedType.LPStr)]string filepath, [MarshalAs(UnmanagedType.LPStr)]string filename, [MarshalAs(UnmanagedType.LPStr)]string encodername);
    [DllImport("ffmpeg_writer", EntryPoint = "ffmpeg_writer_SetVideoName")]
    public static extern bool ffmpeg_writer_SetVideoName(string name);
    [DllImport("ffmpeg_writer", EntryPoint = "ffmpeg_writer_Start")]
    public static extern bool ffmpeg_writer_Start();
    [DllImport("ffmpeg_writer", EntryPoint = "ffmpeg_writer_FeedIMG")]
    public static extern bool ffmpeg_writer_FeedIMG(byte[] data);
    [DllImport("ffmpeg_writer", EntryPoint = "ffmpeg_writer_Stop")]
    public static extern bool ffmpeg_writer_Stop();

    [DllImport("ffmpeg_writer", EntryPoint = "ffmpeg_writer_Finished")]
    public static extern bool ffmpeg_writer_Finished();
    [DllImport("ffmpeg_writer", EntryPoint = "ffmpeg_writer_Release")]
    public static extern bool ffmpeg_writer_Release();
    /// <summary>
    /// Native log callbacks pass a pointer to an ANSI C string, decoded by the Output methods
    /// below.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void Output_ERRO(IntPtr log);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void Output_WARNING(IntPtr log);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void Output_INFO(IntPtr log);
    [DllImport("ffmpeg_writer", EntryPoint = "Regist_Log_Outpu_ERRO")]
    public static extern void Regist_Log_Outpu_ERRO(Output_ERRO callback);
    [DllImport("ffmpeg_writer", EntryPoint = "Regist_Log_Outpu_WARNING")]
    public static extern void Regist_Log_Outpu_WARNING(Output_WARNING callback);
    [DllImport("ffmpeg_writer", EntryPoint = "Regist_Log_Outpu_INFO")]
    public static extern void Regist_Log_Outpu_INFO(Output_INFO callback);
    static Output_ERRO logErro; static Output_WARNING logWarning; static Output_INFO logInfo;

    #endregion

    void Start()
    {
        BattleData = ClientDataManager.Instance;
        isRecording = 0;
        InitRecord();
    }

    //最先初始化，在Start()中，不可在构造函数中
    public void InitRecord()
    {
        // Every buffer is exactly 1920x1080 at 4 bytes per pixel, which gives 8,294,400 bytes and
        // matches the size passed to ffmpeg_writer_Init, so changing the resolution means changing
        // all of them together.
        frameBuffer = new RenderTexture(1920, 1080, 24, RenderTextureFormat.BGRA32);
        pixelBuffer = new byte[1920 * 1080 * 4];

        //如果支持异步回读，不需要暂存纹理Buffer
        readbackBuffer = SystemInfo.supportsAsyncGPUReadback ? null : new Texture2D(1920, 1080, TextureFormat.BGRA32, false, false);
        FPS30DELTATIME = 0.0333333333333f;
        isRecording = 0;
        record_during = 0;
        // The lower-cased vendor name is matched against "nvidia" in StartRecord to choose the
        // hardware encoder.
        graphicsDeviceVendor = SystemInfo.graphicsDeviceVendor.ToLower();
        Debuger.Log(DebugLogEnum.GAMESERVICE, "显卡类型：" + graphicsDeviceVendor);


        //注册输出日志 (delegates kept in fields so the collector does not free them while native holds them)
        Regist_Log_Outpu_ERRO(logErro = OutputERRO);
        Regist_Log_Outpu_WARNING(logWarning = OutputWarning);
        Regist_Log_Outpu_INFO(logInfo = OutputLog);
    }

    /// <summary>
    /// Does nothing when video recording is switched off in the shared data or when the state is
    /// not idle, so a call during a recording or before a stop has finished is ignored.
    /// </summary>
    public void StartRecord()
    {
        try
        {
            if (BattleData.IsRecordVideo == 0)
            {
                return;
            }
            if (isRecording != 0)
            {
                return;
            }
            // The state becomes 1 before the callback and folder work; the catch below sets it
            // back to 0 if anything throws.
            isRecording = 1;
            record_during = 0;
            //回调
            if (StartRecoredEvent != null)
            {
                StartRecoredEvent();
            }
            Debuger.Log(DebugLogEnum.RECORD, $" ivoke func：StartRecord");

            //创建文件夹
            string parentFolder = "D:/";

            // Uses D:/video/.temp/ when a D: drive exists, otherwise video/.temp under the
            // application base directory.
            if (!Directory.Exists(parentFolder))
            {
                currentDirectory = AppDomain.CurrentDomain.BaseDirectory + "/video/" + $".temp/";
            }
            else
            {
                currentDirectory = "D:/video/" + $".temp/";
            }

            if (!Directory.Exists(currentDirectory))
            {
                Directory.CreateDirectory(currentDirectory);
            }

            //这里修改文件名
            //目标文件名
            filename = GetFilePath();
            curRecordVideoFile = currentDirectory + filename + ".mkv";

            // A missing camera returns the state to idle, but the start callback has already run
            // by this point.
            if (targetCamera == null)
            {
                Debuger.Error(DebugLogEnum.GAMESERVICE, "targetCamera is null");
                isRecording = 0;
                return;
            }

            frame_timer = 0;
            bool ret = false;
            // Both encoders produce H.264 at the same size, pixel format and 30 fps; only the
            // encoding hardware differs.
            if (graphicsDeviceVendor.Contains("nvidia"))
            {
                // GPU解决方案
                ret = ffmpeg_writer_Init(1920, 1080, FFMPEG_PixFormat.FORMATE_BGRA_FLIP, 30, currentDirectory, filename, RecordEncoderType.h264_nvenc);
            }
            else
            {
                // CPU解决方案
                ret = ffmpeg_writer_Init(1920, 1080, FFMPEG_PixFormat.FORMATE_BGRA_FLIP, 30, currentDirectory, filename, RecordEncoderType.libx264);
            }
            // Init and Start failures are only logged; the frame coroutine is started either way.
            if (!ret)
            {
                Debuger.Error(DebugLogEnum.GAMESERVICE, "ffmpeg_writer_Init error");
            }

            ret = ffmpeg_writer_Start();
            if (!ret)
            {
                Debuger.Error(DebugLogEnum.GAMESERVICE, "ffmpeg_writer_Start error");
            }

            StartCoroutine(OnFrame());
        }
        catch (Exception ex)
        {
            isRecording = 0;
            Debuger.Log(DebugLogEnum.RECORD, "还没开始录制就炸了，气人");
            Debuger.Log(DebugLogEnum.RECORD, ex.Message);
            Debuger.Log(DebugLogEnum.RECORD, ex.StackTrace);
        }

    }

    //获取录制视频的vitural active协程
    IEnumerator OnFrame()
    {
        // Each pass runs after the frame has rendered while the state is 1. It renders the camera
        // into frameBuffer, copies the pixels to pixelBuffer, then feeds one copy per 1/30 s of
        // accumulated frame time, repeating the image when the game runs slower than 30 fps. For
        // example, starting from 0, a 0.05 s frame feeds once and leaves about 0.0167 s for the
        // next pass.
        WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
        while (true)
        {
            yield return endOfFrame;

            if (isRecording != 1)
            {
                yield break;
            }
            record_during += Time.deltaTime;
            //渲染摄像机
            var prevTarget = targetCamera.targetTexture;
            targetCamera.targetTexture = frameBuffer;
            targetCamera.Render();
            targetCamera.targetTexture = prevTarget;

            if (SystemInfo.supportsAsyncGPUReadback)
            {
                //异步回读
                var req = UnityEngine.Rendering.AsyncGPUReadback.Request(frameBuffer);
                // While waiting for the readback, each new frame adds its delta once;
                // _lastFrameCount stops repeated evaluations within one frame from counting it
                // twice.
                yield return new WaitUntil(() =>
                {
                    if (_lastFrameCount != Time.frameCount)
                    {
                        frame_timer += Time.deltaTime;
                        _lastFrameCount = Time.frameCount;
                    }

                    return req.done;
                });
                // The recording may have stopped while the readback was pending.
                if (isRecording != 1)
                {
                    yield break;
                }

                //获取RGB数据
                if (!req.hasError) req.GetData<byte>().CopyTo(pixelBuffer);
                // After a stall longer than one second the backlog is dropped: the timer resets
                // and a single frame is fed.
                if (frame_timer > 1)
                {
                    frame_timer = 0;
                    ffmpeg_writer_FeedIMG(pixelBuffer);
                }

                //维持60FPS
                if (frame_timer < FPS30DELTATIME)
                {
                    yield return 1;
                }

                //60FPS以上帧数
                while (frame_timer > FPS30DELTATIME && isRecording == 1)
                {
                    ffmpeg_writer_FeedIMG(pixelBuffer);
                    frame_timer -= FPS30DELTATIME;
                }
                continue;
            }
            else
            {
                //直接回读
                var prevActive = RenderTexture.active;
                // ReadPixels reads from the active render texture, so frameBuffer is made active
                // here and the previous one is restored at the end of this branch.
                RenderTexture.active = frameBuffer;
                readbackBuffer.ReadPixels(new Rect(0, 0, frameBuffer.width, frameBuffer.height), 0, 0, false);
                readbackBuffer.GetRawTextureData<byte>().CopyTo(pixelBuffer);

                frame_timer += Time.deltaTime;

                //输出帧率以上循环输出
                if (frame_timer > 1)
                {
                    frame_timer = 0;
                    ffmpeg_writer_FeedIMG(pixelBuffer);
                }

                //维持60FPS
                if (frame_timer < FPS30DELTATIME)
                {
                    yield return 1;
                }

                //60FPS以上帧数
                while (frame_timer > FPS30DELTATIME && isRecording == 1)
                {
                    ffmpeg_writer_FeedIMG(pixelBuffer);
                    frame_timer -= FPS30DELTATIME;
                }
                RenderTexture.active = prevActive;
            }
        }
    }
    /// <summary>
    /// Returns without changing anything when recording is switched off, when the state is not 1,
    /// or when under one second of frames has been counted. In those cases the writer keeps running
    /// and the stop callback does not fire.
    /// </summary>
    public void StopRecord()
    {
        try
        {
            if (BattleData.IsRecordVideo == 0)
            {
                Debuger.Log(DebugLogEnum.RECORD, $"未在录屏中，停止失败");
                return;
            }
            if (isRecording != 1)
            {
                return;
            }
            if (record_during < 1)
            {
                Debuger.Log(DebugLogEnum.RECORD, "录屏时间不足1s,停止失败");
                return;
            }
            // State 2 makes OnFrame exit at its next check, so no frame is fed after the writer is
            // stopped.
            isRecording = 2;
            Debuger.Log(DebugLogEnum.RECORD, "结束录屏");

            ffmpeg_writer_Stop();
            ffmpeg_writer_Finished();

            bool retValue = ffmpeg_writer_Release();
            if (!retValue)
            {
                Debuger.Error(DebugLogEnum.GAMESERVICE, "ffmpeg_writer_Release error");
            }
        }
        catch
        {
            Debuger.Log(DebugLogEnum.RECORD, "录制异常，异常终止");
        }
        if (StopRecoredEvent != null)
        {
            StopRecoredEvent();
        }
        if (curRecordVideoFile == null || !File.Exists(curRecordVideoFile))
        {
            Debuger.Error(DebugLogEnum.RECORD, "录屏文件不存在,无法更新命名");
        }
        else
        {
            // The destination follows the same D: drive test as the temp folder in StartRecord.
            string videoFolder = "D:/video/";
            if (!Directory.Exists("D:/"))
            {
                videoFolder = AppDomain.CurrentDomain.BaseDirectory + "/video/";
            }
            else
            {
                videoFolder = "D:/video/";
            }
            // The final name is rebuilt from the current time and match data, so it can differ
            // from the temp file's name.
            string newFilename = GetFilePath();
            if (newFilename == null)
            {
                Debuger.Error(DebugLogEnum.RECORD, "无法获得新文件名,使用默认文件名");
                newFilename = DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss ") + "Red VS Blue";
            }
            string newRecordVideoFile = videoFolder + newFilename + ".mkv";

            //耗时较长，使用异步线程操作
            string curVideo = curRecordVideoFile;
            Task.Factory.StartNew(() =>
            {
                MoveToVideo(curVideo, newRecordVideoFile);
            });
        }

        // The state returns to idle before the move finishes, so a new recording can start
        // straight away.
        isRecording = 0;
        Debuger.Log(DebugLogEnum.RECORD, "*************录屏结束流程End*************");
    }

    /// <summary>
    /// Runs on a thread-pool task. File.Move throws an IOException if the destination already
    /// exists, which is logged and leaves the video in the temp folder.
    /// </summary>
    private void MoveToVideo(string oldPath, string newPath)
    {
        //重命名
        try
        {
            File.Move(oldPath, newPath);
            Debuger.Log(DebugLogEnum.RECORD, "录屏文件已更新命名并转移至VIDEO文件夹");
        }
        catch (IOException ex)
        {
            Debuger.Error(DebugLogEnum.RECORD, "录屏文件访问异常：" + ex.Message);
        }
        catch (Exception ex)
        {
            Debuger.Error(DebugLogEnum.RECORD, "录屏文件重命名操作异常：" + ex.Message);
        }
    }

    /// <summary>
    /// Single callback slot; each call replaces the previous action.
    /// </summary>
    public void SetStartRecoredEvent(Action action)
    {
        StartRecoredEvent = action;
    }

    public void SetStopRecoredEvent(Action action)
    {
        StopRecoredEvent = action;
    }

    /// <summary>
    /// Errors and warnings from the native library go to the RECORD channel, while info messages go
    /// to GAMESERVICE.
    /// </summary>
    public static void OutputERRO(IntPtr log)
    {
        string Message = Marshal.PtrToStringAnsi(log);
        Debuger.Error(DebugLogEnum.RECORD, Message);
    }
    public static void OutputWarning(IntPtr log)
    {
        string Message = Marshal.PtrToStringAnsi(log);
        Debuger.Warning(DebugLogEnum.RECORD, Message);
    }
    public static void OutputLog(IntPtr log)
    {
        string Message = Marshal.PtrToStringAnsi(log);
        Debuger.Log(DebugLogEnum.GAMESERVICE, Message);
    }

    public int IsRecording()
    {
        return isRecording;
    }
    static string currentDirectory;
    static string filename;
    /// <summary>
    /// Builds the timestamp, red and blue college names each cut to 18 characters joined by "VS",
    /// the round info, and a side tag. For example, round 2 of 3 gives " 第2OF3局 ", and blue robot
    /// 103 gives "B3". Empty college names get placeholders.
    /// </summary>
    public string GetFilePath()
    {
        string currtime = DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss ");

        string redTeam = BattleData.teamInfos[RobotCampType.ROBOT_CAMP_TYPE_RED].college_name;
        string blueteam = BattleData.teamInfos[RobotCampType.ROBOT_CAMP_TYPE_BLUE].college_name;
#pragma warning disable CA1820 // Test for empty strings using string length
        if (redTeam == null || redTeam == "")
            redTeam = "red_college";
        if (blueteam == null || blueteam == "")
            blueteam = "blue_college";


        string roundinfo = " 第" + BattleData.currentRound + "OF" + BattleData.totalRound + "局 ";

        // N marks a client on neither side; blue robot ids are shown minus 100.
        string myself = "N";
        if (BattleData.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
        {
            myself = "R";
            myself += BattleData.rdata.robotID.ToString();

        }
        else if (BattleData.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_BLUE)
        {
            myself = "B";
            myself += (BattleData.rdata.robotID - 100).ToString();
        }

        string filename = currtime + (redTeam.Length > 18 ? redTeam.Substring(0, 18) : redTeam) + "VS" + (blueteam.Length > 18 ? blueteam.Substring(0, 18) : blueteam) + roundinfo + myself;

        // If either college name has a rejected character, both names are replaced by a fixed "Red
        // VS Blue" label.
        if (!IsFileNameValid(filename))
        {
            filename = currtime + "Red VS Blue" + roundinfo + myself;
        }
        filename = filename.Replace('/', '-');
        return filename;
    }
#pragma warning restore CA1820
    /// <summary>
    /// Returns false for a null or empty name, or as soon as any listed character is found,
    /// including the comma.
    /// </summary>
    bool IsFileNameValid(string name)
    {
        bool check = true;
        string[] invalidChars = { "/", @"\", ":", ",", "*", "?", "\"", "<", ">", "|" };

        if (string.IsNullOrEmpty(name))
        {
            check = false;
        }
        else
        {
            for (int i = 0; i < invalidChars.Length; i++)
            {
                if (name.Contains(invalidChars[i]))
                {
                    check = false;
                    break;
                }
            }
        }
        return check;
    }
    /// <summary>
    /// Singleton teardown stops a recording that is still in state 1.
    /// </summary>
    protected override void UnInitlize()
    {
        StopRecording();
    }

    void StopRecording()
    {
        if (MonoSingleton<RmRecorder>.Instance.IsRecording() == 1)
        {
            StopRecord();
        }
    }
}
