/*
 * Holds the whole client-side match state in one lazily created singleton. The server sync JSON is
 * populated straight onto its public fields, UI code reads them every frame, and the client itself
 * writes local fields such as the marker cooldown. The private constructor preallocates every
 * robot and supply element, because SyncArrayConverter only fills elements that already exist.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using model;
using Procedure;
using RM_UI;

/// <summary>
/// 客户端数据中心. 服务器的同步协议把比赛状态写成 JSON, 直接填充 (JsonConvert.PopulateObject) 到这些
/// 公有字段; 数组按下标就地填充, 元素对象不换, 所以 rdata 一直是 robotsData[robotID].
/// 机器人 id 红方 1..11, 蓝方 101..111, robotsData 按 id 下标.
/// </summary>
public class ClientDataManager
{
    private static ClientDataManager m_ins;
    public static ClientDataManager Instance
    {
        get
        {
            if (m_ins == null)
            {
                m_ins = new ClientDataManager();
            }
            return m_ins;
        }
    }

    public const int MAX_ROBOT_ID = 111;

    /// <summary>
    /// 地图标记的字母键 (A, B, I 有自己的标记模式, 不在表里).
    /// </summary>
    public static readonly Dictionary<KeyCode, string> Alphabet = new Dictionary<KeyCode, string>();

    static ClientDataManager()
    {
        for (int i = 0; i < 26; i++)
        {
            string letter = ((char)('A' + i)).ToString();
            if (letter != "A" && letter != "B" && letter != "I")
            {
                Alphabet[KeyCode.A + i] = letter;
            }
        }
    }

    #region 登录
    /// <summary>
    /// 1 为已登录 (与各登录枚举的成功值相同), 0 为未登录.
    /// </summary>
    public int LoginStatus;
    public bool isLogouting;
    public int ClientTeamID;    //0 红方 1 蓝方
    public int ClientUserID;
    /// <summary>
    /// 本机机器人 id, 登录时设置; rdata 就是 robotsData[robotID].
    /// </summary>
    public int robotID;
    public RobotData rdata
    {
        // Before robotID is set it is 0, which returns slot 0, an index no robot id uses. An id
        // above MAX_ROBOT_ID throws IndexOutOfRangeException.
        get { return robotsData[robotID]; }
    }
    #endregion

    #region 比赛
    /// <summary>
    /// The array has 112 slots, so ids 0 to 111 index it directly, and the slots between the red
    /// and blue ranges are never matched by a robot.
    /// </summary>
    [JsonConverter(typeof(SyncArrayConverter))]
    public RobotData[] robotsData = new RobotData[MAX_ROBOT_ID + 1];
    /// <summary>
    /// 下标 0 红方, 1 蓝方.
    /// </summary>
    [JsonConverter(typeof(SyncArrayConverter))]
    public TeamInfo[] teamInfos = { new TeamInfo(), new TeamInfo() };
    /// <summary>
    /// 补给站 1, 2 红方, 3, 4 蓝方.
    /// </summary>
    [JsonConverter(typeof(SyncArrayConverter))]
    public SupplySync[] supplyStatus = new SupplySync[5];
    [JsonConverter(typeof(SyncArrayConverter))]
    public Exchange2023DataPro[] exchange_pro_data = { new Exchange2023DataPro(), new Exchange2023DataPro() };
    public SiloData siloData = new SiloData();
    public BaseShield baseShield = new BaseShield();
    public ControlZoneInfo controlZoneInfo = new ControlZoneInfo();
    public AirplaneStatus redAirplaneStatus = new AirplaneStatus();
    public AirplaneStatus blueAirplaneStatus = new AirplaneStatus();
    public float 中心增益点冷却时间;

    public int GameProgressStatus;      //2 准备倒计时 3 自检 5 比赛中 6 结算
    public bool isPaused;
    public int PrepareCountDownTime;    //秒
    public float GamePassTime;          //秒
    public int GameCountDownTime;       //秒
    public int currentRound;
    public int totalRound;
    public int WinTeamID;               //0 无 1 红方胜 2 蓝方胜 3 平局
    public GameResultInfo ResultInfo = new GameResultInfo();
    #endregion

    #region 图传链路 (VTM)
    public uint vtm_down_speed;         //字节/秒
    public uint vtm_up_speed;
    public float current_speed_rate;
    public int current_freq;
    public int current_country_code;
    public int tx_connect;              //4 为已连接
    #endregion

    #region 本地
    public bool isRMClient;
    public int IsRecordVideo;
    public bool setGunSight;
    public bool setControlType;

    /// <summary>
    /// 地图标记冷却: 发送标记后 allowClick 为 false, clickTime 为剩余秒数.
    /// </summary>
    public bool allowClick = true;
    public float clickTime;
    #endregion

    private ClientDataManager()
    {
        // Every slot, used or not, gets an object whose robotID equals its index. This means an
        // index-based sync always has a target and rdata is never null.
        for (int i = 0; i < robotsData.Length; i++)
        {
            robotsData[i] = new RobotData();
            robotsData[i].robotID = (byte)i;
        }
        for (int i = 0; i < supplyStatus.Length; i++)
        {
            // Slot 0 also gets an object, even though supply stations are numbered from 1.
            supplyStatus[i] = new SupplySync { supplyId = i };
        }
    }
}
