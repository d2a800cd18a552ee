/*
 * Holds the shared definitions for marquee messages: the MarqueeType numbers carried in
 * ShowMessage.msg_enum, each with the comma-separated parameters it expects, and MessageInfo, one
 * entry in the battle message list.
 */
namespace MessageEventDefine
{
    /// <summary>
    /// ShowMessage.msg_enum: 跑马灯消息的种类, msg_params 里是逗号分隔的参数.
    /// </summary>
    public enum MarqueeType
    {
        AddGoldAuto = 1,            //时间,金币
        ExchangeBullet = 2,         //机器人id,弹丸,金币
        beHitedByMissile = 3,       //飞镖id,被击中id
        /// <summary>
        /// Numbering jumps to 10 here and every later member counts up by one from it, so inserting
        /// a member in the middle shifts all later values sent over the network.
        /// </summary>
        S0_ReleaseOre = 10,         //矿石号
        S0_AddTeamGoldByReason,     //队伍,原因,金币
        S0_OpenSilo,                //队伍
        S0_WarningCretNofty,        //机器人id,剩余分
        S0_RobotUpgrade,            //机器人id,等级
        S0_BaseGet42mmDenfenceBuff, //阵营
        S0_RuneRoundNofitfy,        //队伍,支架数
        S0_GuardBulletExhausted,    //机器人id
        S0_AutoRobotUseBullets,     //机器人id,弹丸,金币
        S0_UavOverSpeed,            //机器人id
        S0_GuardChassisPowerOff,    //机器人id,0断电/1上电
        S0_LostVirtualShield,       //队伍
        S0_WarningCount,            //机器人id,黄牌数
        S0_GainEx,                  //机器人id,经验
        S0_OutPostStop,             //队伍
        S0_ClientExchangeItemResult,//机器人id,物品,结果
        S0_OccupyControlZoneNotify, //队伍
        S0_LoseControlZoneNotify,   //队伍
        S0_EnterControlZoneNotify,  //队伍
        S0_RuneShareExpNotify,      //机器人id,经验
        S0_BaseArmorExpandedNotify, //队伍
        S0_RobotOverBulletNotify,   //机器人id
        /// <summary>
        /// MessageCenter handles only the range from S0_SmallRuneActivated to S0_RobotDestroyed, so
        /// these three members must stay adjacent and in this order.
        /// </summary>
        S0_SmallRuneActivated,      //队伍 (小能量机关横幅)
        S0_BigRuneActivated,        //队伍,总环数,攻击加成,防御加成 (大能量机关横幅)
        S0_RobotDestroyed,          //被击毁id[,击杀者id] (击毁横幅)
    }

    /// <summary>
    /// 战斗信息一条: 文字消息按 outlineColor (1 红 2 蓝 3 绿) 着色, 机器人消息显示 robotid_death 的阵亡.
    /// </summary>
    public class MessageInfo
    {
        public bool isRobotMessage;
        public string message;
        public int outlineColor;
        public int robotid_death;
    }
}
