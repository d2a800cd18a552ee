using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// 客户端配置: StreamingAssets/Config/config.txt, "key=value" lines. serverIP/serverPort are the
/// referee server that NetManager connects to.
/// </summary>
public class ConfigManager
{
    private static ConfigManager m_Ins;
    public string serverIP = "127.0.0.1";
    public int serverPort = 6001;

    public static ConfigManager Instance
    {
        get
        {
            if (m_Ins == null)
            {
                m_Ins = new ConfigManager();
            }
            return m_Ins;
        }
    }

    public void LoadConfig()
    {
        var cfg = ReadPairs(Path.Combine(Application.streamingAssetsPath, "Config/config.txt"), '=');
        serverIP = cfg["serverIP"];
        serverPort = int.Parse(cfg["serverPort"]);
        Debuger.Log(DebugLogEnum.GAMESERVICE, string.Format("服务器地址 {0}:{1}", serverIP, serverPort));
    }

    /// <summary>
    /// Reads "key{sep}value" lines of a config file; blank lines and lines starting with '#' are skipped.
    /// </summary>
    public static Dictionary<string, string> ReadPairs(string path, char sep)
    {
        var pairs = new Dictionary<string, string>();
        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.Trim();
            int i = line.IndexOf(sep);
            if (line.StartsWith("#") || i < 0)
            {
                continue;
            }
            pairs[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
        }
        return pairs;
    }
}

/// <summary>
/// NDI 录像保存开关: enableSaver from StreamingAssets/Config/ndiConfig.txt (1 on, 0 off).
/// </summary>
public class NDIConfig
{
    private static NDIConfig m_Ins;
    public int enableSaver;

    public static NDIConfig Instance
    {
        get
        {
            if (m_Ins == null)
            {
                m_Ins = new NDIConfig();
                var cfg = ConfigManager.ReadPairs(Path.Combine(Application.streamingAssetsPath, "Config/ndiConfig.txt"), '=');
                m_Ins.enableSaver = int.Parse(cfg["enableSaver"]);
            }
            return m_Ins;
        }
    }
}

// GameManager only creates these three; nothing reads them yet.
public class PrefabConfig
{
    private static PrefabConfig m_Ins;
    public static PrefabConfig Instance { get { return m_Ins ?? (m_Ins = new PrefabConfig()); } }
}

public class NasConfig
{
    private static NasConfig m_Ins;
    public static NasConfig Instance { get { return m_Ins ?? (m_Ins = new NasConfig()); } }
}

public class GameModeConfig
{
    private static GameModeConfig m_Ins;
    public static GameModeConfig Instance { get { return m_Ins ?? (m_Ins = new GameModeConfig()); } }
}
