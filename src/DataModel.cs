/*
 * Declares the state classes that the server's JSON sync fills into ClientDataManager: per-robot
 * data, team data, field objects and the result screen. SyncArrayConverter is attached to the
 * manager's array fields so that sync JSON updates the existing elements in place instead of
 * building new arrays, which keeps previously taken references pointing at live data. Nested
 * objects are preallocated, so a partial update always has an object to write into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UI.AppCenter;

namespace model
{
    /// <summary>
    /// 一台机器人的数据, ClientDataManager.robotsData[机器人 id].
    /// </summary>
    public class RobotData
    {
        /// <summary>
        /// ClientDataManager's constructor sets this to the array index, so it matches its slot
        /// even before any sync arrives.
        /// </summary>
        public byte robotID;
        public int robotType;       //1 步兵 2 英雄 3 工程 4 哨兵 5 空中 6 飞镖 8 前哨站
        public int level;
        public float exp;
        public float levelUpExp;
        public int curHP;
        public int fixHP;
        public float curPower;
        public float fixPower;
        public float cachePower;
        public float fixCachePowerRecoverableThreshold;
        public float fixCachePowerUnrecoverableThreshold;
        public int warningCredit;
        public int expOffer;
        public int bigFixHeat;
        public int bigFixSpeed;
        public int smallFixHeat;
        public int smallFixSpeed;
        public int bulletSum;
        public int small_shooter1_left_sum;
        public int current_performance_point;
        public int hpLevel;
        public int chassisPowerLevel;
        public int shootSpeedLevel;
        public S2C_性能体系_Notify_数据 performance = new S2C_性能体系_Notify_数据();
        public RobotStatus robotStatus = new RobotStatus();
        public RobotModule robotModule = new RobotModule();
        /// <summary>
        /// 同步时整表替换, 不追加.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<BuffSlot> buffSlots = new List<BuffSlot>();
    }

    public class RobotStatus
    {
        public bool connState;
        public bool joinState;
        public bool survivalState;
        public int deathSubState;   //DeathSubState
        public bool isCanReliveByClient;
    }

    /// <summary>
    /// 模块在线状态, 各数组按模块序号.
    /// </summary>
    public class RobotModule
    {
        public int strikeNum;
        public bool[] strike = new bool[4];
        public int bloodNum;
        public bool[] blood = new bool[2];
        public bool hasExShooter;
        public bool bigShooterDetect;
        public int smallShooterDetectNum;
        public bool[] smallShooterDetect = new bool[2];
        public int rfidNum;
        public bool[] rfid = new bool[1];
        public int uwbNum;
        public bool uwb;
        public int cameraNum;
        public bool camera;
        public int capNum;
        public bool cap;
        public bool powerModule;
    }

    public class BuffSlot
    {
        public int buff_tid;        //BUFF
        public float buff_left_time;
        public float buff_max_time;
    }

    /// <summary>
    /// 同步 JSON 里的数组按下标填进已有元素: 可以是 JSON 数组, 也可以是 {"下标": {...}} 只给部分元素.
    /// 元素对象不换, 别处持有的引用 (rdata) 继续有效.
    /// </summary>
    public class SyncArrayConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Only array types are claimed; the converter is applied through the JsonConverter
            // attribute on specific fields.
            return objectType.IsArray;
        }

        public override bool CanWrite
        {
            // With writing disabled, Json.NET uses its default output when serializing these
            // fields, and WriteJson is not called.
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // This works on the array already held by the field, so the field must be initialised,
            // and the same instance is returned.
            Array arr = (Array)existingValue;
            JToken token = JToken.Load(reader);
            // A JSON array maps position i to index i. An object maps each property name, parsed
            // as an integer, to that index. Example: {"3":{"curHP":200}} touches only element 3
            // and sets only its curHP. A non-numeric key makes int.Parse throw.
            var items = token is JArray
                ? token.Select((t, i) => new KeyValuePair<int, JToken>(i, t))
                : ((JObject)token).Properties().Select(p => new KeyValuePair<int, JToken>(int.Parse(p.Name), p.Value));
            foreach (var item in items)
            {
                using (JsonReader r = item.Value.CreateReader())
                {
                    // Populate writes into the existing element, so the element must already
                    // exist. An index past the array's end makes GetValue throw.
                    serializer.Populate(r, arr.GetValue(item.Key));
                }
            }
            return arr;
        }
    }
}

namespace Procedure
{
    /// <summary>
    /// 队伍数据, ClientDataManager.teamInfos[0 红 / 1 蓝].
    /// </summary>
    public class TeamInfo
    {
        public string college_name = "";
        public int score;
        public int coinNum;
        public int totalHP;
        public int totalHurt;
        public int gainPointData;   //中心增益点能量, 百分比
        public int bloodPackNum;
        public int BigBulletCanBuyNum;
        public int BigBulletQuotaNum;
        public int SmallBulletCanBuyNum;
    }

    /// <summary>
    /// 空中支援状态, 时间单位秒.
    /// </summary>
    public class AirplaneStatus
    {
        public int isFire;
        public float curshoottime;
        public float cdleft;
        public int cooling;
        public int countleft;
        public int cfrefreshcost;
        public int curbullet;
    }

    /// <summary>
    /// 夺控区, 时间单位毫秒.
    /// </summary>
    public class ControlZoneInfo
    {
        public int isEffective;
        public int isContention;
        public int redOccupyTotalTime;
        public int blueOccupyTotalTime;
        public int redOccupyRate;
        public int blueOccupyRate;
        public float redOutpostSpeed;
        public float blueOutpostSpeed;
    }

    public class SiloData
    {
        public SiloDevStatus[] silotDevStatus;  //0 红 1 蓝, 未同步时为 null
    }

    public class SiloDevStatus
    {
        public int missile_hit_count;
    }

    public class BaseShield
    {
        public int redShield;
        public int blueShield;
    }
}

namespace RM_UI
{
    /// <summary>
    /// 结算界面的数据.
    /// </summary>
    public class GameResultInfo
    {
        public int durationTime;    //秒
    }
}
