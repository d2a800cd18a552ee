/// <summary>
/// 机器人 id: 红方 1..11, 蓝方同位加 100. 每方从英雄到前哨站连续编号.
/// </summary>
public enum RobotCode
{
    Red_Hero = 1,
    Red_Dart = 8,
    Red_Base = 10,
    Red_Outpost = 11,
    Blue_Hero = 101,
    Blue_Dart = 108,
    Blue_Base = 110,
    Blue_Outpost = 111,
}

/// <summary>
/// RobotData.robotType 的取值.
/// </summary>
public enum RobotType
{
    Villain = 1,    //步兵
    Hero = 2,
    Engineer = 3,
    Guard = 4,      //哨兵
    Sentry = 4,
    Unmanned = 5,   //空中
    Outpost = 8,
}

public enum RobotTypeCode
{
    Robot_Type_Hero = 2,
    Robot_Type_Engineer = 3,
    Robot_Type_Guard = 4,
    Robot_Type_Dart = 6,
    Robot_Type_Outpost = 8,
}

/// <summary>
/// 队伍号, 即 ClientTeamID 和 teamInfos 的下标.
/// </summary>
public enum TeamCode
{
    RED = 0,
    BLUE = 1,
}

public enum TeamType
{
    Red = 0,
    Blue = 1,
    Spec = 2,   //无队伍
}

public enum RobotCamp
{
    Red = 0,
    Blue = 1,
}

/// <summary>
/// 阵营号, 与 ClientTeamID 直接比较, 所以是 int 常量.
/// </summary>
public static class RobotCampType
{
    public const int ROBOT_CAMP_TYPE_RED = 0;
    public const int ROBOT_CAMP_TYPE_BLUE = 1;
}

public enum DeathSubState
{
    Ban = 10,   //罚下
}

public enum CLI_ONLINE_STATUS
{
    CLI_ONLINE = 1,
}

public enum MineralCode
{
    Gold = 1,
    Silver = 2,
}

/// <summary>
/// 兑换结果, 0 为失败.
/// </summary>
public enum ExchangeResult
{
    Unknown = 0,
    Success = 1,
}

/// <summary>
/// 兑换物品, 与兑换结果里的物品号比较.
/// </summary>
public enum ExchangeType
{
    SmallBullet_Gold = 2,
}

/// <summary>
/// 需要鼠标的弹窗.
/// </summary>
public enum PopType
{
    Exchange,
}

namespace rv
{
    /// <summary>
    /// 增益 id (BuffSlot.buff_tid).
    /// </summary>
    public enum BUFF
    {
        BEGIN_TIME = 10001,         //开局保护
        ARMOR_FREE = 10002,         //装甲无敌
        RUNE = 10003,               //能量机关增益
        BASE_INVINCIBLE = 10004,    //基地无敌
        BASE_DEFENSE_INIT = 10005,  //基地初始护盾
        REBORN = 10006,             //复活中
        BASE_DEFENSE_SAFETY = 10007,//基地安全护盾
    }

    /// <summary>
    /// 伤害类型 (HitNotify.hit_type).
    /// </summary>
    public enum RobotStatusCode
    {
        HIT_GUIDE_SKY = 3,  //飞镖命中
    }
}

namespace match_student
{
    public enum RobotRole
    {
        RedSentry = 7,
        BlueSentry = 107,
    }
}
