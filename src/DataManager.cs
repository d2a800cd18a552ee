/// <summary>
/// 客户端设置 (设置面板的滑条) 和界面状态.
/// </summary>
public class DataManager
{
    private static DataManager m_ins;
    public static DataManager Instance
    {
        get
        {
            if (m_ins == null)
            {
                m_ins = new DataManager();
            }
            return m_ins;
        }
    }

    //初值同设置面板滑条的初值
    public int MouseSensitive = 5;
    public int currentVolume = 50;
    public int currentBGVolume = 50;
    /// <summary>
    /// 中间大地图是否显示; 显示时可以做地图标记, 空中支援面板隐藏.
    /// </summary>
    public bool isMiddleMapShow;
}
