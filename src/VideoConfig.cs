using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 图传频道表: StreamingAssets/Config/videoChannelConfig.csv, "robotID,channel" rows.
/// </summary>
public class VideoRobotIDChannel
{
    private static VideoRobotIDChannel m_Ins;
    public Dictionary<int, int> channels = new Dictionary<int, int>();

    public static VideoRobotIDChannel Instance
    {
        get
        {
            if (m_Ins == null)
            {
                m_Ins = new VideoRobotIDChannel();
            }
            return m_Ins;
        }
    }

    public void LoadChannelsConfig(string path)
    {
        channels.Clear();
        foreach (var kv in ConfigManager.ReadPairs(path, ','))
        {
            channels[int.Parse(kv.Key)] = int.Parse(kv.Value);
        }
    }

    /// <summary>
    /// 0 when the robot has no channel.
    /// </summary>
    public int GetChannel(int robotID)
    {
        int channel;
        return channels.TryGetValue(robotID, out channel) ? channel : 0;
    }
}

/// <summary>
/// 图传配置: videoConfigData.csv holds "channel,frequency(MHz)" rows, videoConfig.csv this client's
/// "key,value" settings (video_version: 1 or 2 starts the video port thread, 0 none).
/// </summary>
public class VideoConfig
{
    private static VideoConfig m_Ins;
    public int video_version;
    public int currentChannel;
    public int currentFrequency;
    public Dictionary<int, int> channelFrequency = new Dictionary<int, int>();

    public static VideoConfig Instance
    {
        get
        {
            if (m_Ins == null)
            {
                m_Ins = new VideoConfig();
            }
            return m_Ins;
        }
    }

    public void LoadConfigData(string path)
    {
        channelFrequency.Clear();
        foreach (var kv in ConfigManager.ReadPairs(path, ','))
        {
            channelFrequency[int.Parse(kv.Key)] = int.Parse(kv.Value);
        }
    }

    public void LoadConfig(string path)
    {
        var cfg = ConfigManager.ReadPairs(path, ',');
        video_version = int.Parse(cfg["video_version"]);
    }

    /// <summary>
    /// Picks the channel of this client's robot and its frequency (0 while the robot has none).
    /// </summary>
    public void SetCurrentChannel()
    {
        currentChannel = VideoRobotIDChannel.Instance.GetChannel(ClientDataManager.Instance.robotID);
        channelFrequency.TryGetValue(currentChannel, out currentFrequency);
        Debuger.Log(DebugLogEnum.GAMESERVICE, string.Format("图传版本 {0} 频道 {1} 频点 {2}", video_version, currentChannel, currentFrequency));
    }
}
