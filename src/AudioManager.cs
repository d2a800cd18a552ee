/// <summary>
/// 音效: 按名字播放. 这里的引擎没有声音输出 (静音), 只记下播放的名字和音量.
/// </summary>
public class AudioManager
{
    private static AudioManager m_ins;
    /// <summary>
    /// Creates the shared instance on the first call and returns that same one afterwards.
    /// </summary>
    public static AudioManager GetInstance()
    {
        if (m_ins == null)
        {
            m_ins = new AudioManager();
        }
        return m_ins;
    }

    public void PlayByName(string name, bool loop = false)
    {
        // Only writes a log line with the name, the current DataManager volume and a loop marker.
        Debuger.Log(DebugLogEnum.GAMESERVICE, "播放音效 " + name + " 音量 " + DataManager.Instance.currentVolume + (loop ? " (循环)" : ""));
    }
}
