/*
 * Declares the fixed-layout protocol bodies and the frame header that comes before them. Every
 * layout type is sequential with Pack = 1, so a body's byte count is the sum of its field sizes
 * with no padding. Strings and arrays are inlined at their SizeConst lengths. A body is found by
 * id through ProtoDef and decoded with ProtoManager.BytesToStruct. SupplySync has no layout
 * attributes because it travels inside the JSON of the sync protocol instead.
 */
using System;
using System.Runtime.InteropServices;
using Assets._scripts.Proto;
using Proto;

// 服务器协议体: 线上字节就是 ProtoManager.StructToBytes 的结果 (顺序布局, 1 字节对齐, 定长数组).
// 每个协议的 id 见 ProtoDef.

namespace Assets._scripts.Proto
{
    /// <summary>
    /// 帧头: 协议 id 和后面协议体的字节数.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ProtoHeader
    {
        /// <summary>
        /// With Pack = 1 the header is 6 bytes: 2 for protoId and 4 for len.
        /// </summary>
        public UInt16 protoId;
        public UInt32 len;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ClientLoginReq
    {
        public byte seat;   //1..7 红方, 101..107 蓝方
        /// <summary>
        /// Marshalled inline as a fixed 32-byte field, so the struct's size does not depend on how
        /// long the name is.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string name;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ClientLogoutReq
    {
        public byte seat;
    }
}

namespace Proto
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BattleFirstData
    {
        public byte progress;   //比赛阶段
        public byte isPaused;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PerformanceTypeData
    {
        /// <summary>
        /// Holds base64 text, which is plain ASCII, so the GB2312 bytes survive the marshaller's
        /// string conversion. Read it back with UserIDConvertor.GetGB2312FromBase64.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string 性能类型;    //GB2312 文本的 Base64
    }
}

/// <summary>
/// result 为 enumLoginRep; 成功时带本机机器人 id, 队伍 (0 红 1 蓝) 和用户 id.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ClientLoginAck
{
    /// <summary>
    /// The body is 7 bytes: a 4-byte result followed by three single bytes. OnLoginAck casts result
    /// to enumLoginRep.
    /// </summary>
    public int result;
    public byte robotId;
    public byte teamId;
    public byte userId;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct CurrentProgress
{
    public byte curProgress;
}

/// <summary>
/// 登录后的第一次同步.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct FirstSync
{
    /// <summary>
    /// The nested struct is inlined, so FirstSync is 2 bytes on the wire: progress, then isPaused.
    /// </summary>
    public BattleFirstData battleFirstData;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct HitNotify
{
    public byte robot_id;
    public byte hit_type;   //5 超射速 6 超热量 7 超功率
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct WarningNotify
{
    public byte robotID;
    public byte leftcredit; //剩余违规分
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct RobotDeathNotify
{
    public byte robotid_death;
    public byte deathReason;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct RobotResurgenceNotify
{
    public byte robotId;
}

/// <summary>
/// msg_params: GB2312 字节, 内容是逗号分隔字段的 GB2312 文本的 Base64, 末尾补 0.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ShowMessage
{
    /// <summary>
    /// Packing puts msg_enum directly after this byte, at offset 1, with no alignment gap. The body
    /// is 1 + 4 + 256 = 261 bytes.
    /// </summary>
    public byte teamid;     //255 为双方
    public int msg_enum;    //MarqueeType
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public byte[] msg_params;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MineralExchangeNotify
{
    public byte teamId;
    public byte mineralType;
    public byte level;
    public int value;
}

/// <summary>
/// A class rather than a struct, but with sequential layout the marshaller reads it the same way: 1
/// + 1 + 4 = 6 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class GuardInPatrolAreaInfoSync
{
    public byte robotId;
    public byte isCountDownActive;
    public float leavePatrolAreaLeftTime;   //秒
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct HitRuneInfoSync
{
    public byte teamId;
    public byte robotId;
    public byte isCanHit;
    public byte totalRingNumber;
    public byte curTargetArm;
    /// <summary>
    /// Decoding always yields a 5-element array.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
    public byte[] ringNumber;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct HitRuneNotifySync
{
    public byte robotId;
    public byte curTargetArm;
    public byte curRingNumber;
}

/// <summary>
/// 地图标记: type 1 地图点 2 机器人; isSendAll 为 0 时只发给 robotid 里非 0 的机器人.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MapClickInfoNotify
{
    public int teamid;
    public byte isSendAll;
    /// <summary>
    /// The fields sit back to back in declaration order, so the body is 4 + 1 + 7 + 4 + 2 + 2 + 4 +
    /// 4 = 28 bytes.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
    public byte[] robotid;
    public byte type;
    public byte mode;
    public byte enemy_id;
    public byte ascii;
    public UInt16 screen_x;
    public UInt16 screen_y;
    public float map_x;
    public float map_y;
}

/// <summary>
/// A class with a single byte field, read by the marshaller as 1 byte like the struct bodies.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class S2C_中心增益点_Notify_添加血包
{
    public byte teamid;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct S2C_中心增益点_Notify_状态切换
{
    public byte state;  //1 生效
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct S2C_经济系统_Notify_数据
{
    public byte teamid;
    public int coinNum;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct C2S_性能体系_Req_设置性能类型
{
    public int clientid;
    /// <summary>
    /// Both strings are fixed 32-byte inline fields, so the body is 4 + 32 + 32 + 1 = 69 bytes.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string 性能类型;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string 目标类型;
    public byte 是否设置副武器;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct S2C_性能体系_Ack_设置性能类型
{
    public int clientid;
}

/// <summary>
/// 一台机器人的性能类型: data[0] 底盘, data[1] 发射机构 1, data[2] 发射机构 2.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct S2C_性能体系_Notify_数据
{
    public int clientid;
    /// <summary>
    /// Three inline PerformanceTypeData records of 32 bytes each follow clientid, giving 4 + 96 =
    /// 100 bytes.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
    public PerformanceTypeData[] data;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct CustomControlDataLenInfo
{
    public int robotId;
    public UInt32 recvBPS302;   //字节/秒
    public UInt32 recvBPS306;
    /// <summary>
    /// A 16-bit field, which brings the struct to 4 + 4 + 4 + 2 = 14 bytes.
    /// </summary>
    public UInt16 gameLeftTime;
}

// 机器人数据透传, 按长度选最小能装下的一种; robot_protodata_len 为有效字节数.
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ClientTransferRobotProto32
{
    /// <summary>
    /// This body is 2 + 32 = 34 bytes. A 20-byte payload fits here with robot_protodata_len = 20,
    /// while a 40-byte payload needs the 64 variant.
    /// </summary>
    public UInt16 robot_protodata_len;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] robot_protodata;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ClientTransferRobotProto64
{
    public UInt16 robot_protodata_len;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[] robot_protodata;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ClientTransferRobotProto128
{
    public UInt16 robot_protodata_len;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
    public byte[] robot_protodata;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ClientTransferRobotProto256
{
    public UInt16 robot_protodata_len;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public byte[] robot_protodata;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ClientTransferRobotProto512
{
    public UInt16 robot_protodata_len;
    /// <summary>
    /// This is the largest variant, so a payload over 512 bytes fits none of the five.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
    public byte[] robot_protodata;
}

/// <summary>
/// 补给站状态, 随同步协议到 ClientDataManager.supplyStatus[supplyId].
/// </summary>
public class SupplySync
{
    public int supplyId;
    public int state;           //SupplyStateDef
    public int readyBox;        //准备区弹丸箱数
    public int usableBullets;   //还能补的弹丸
    public int[] rfid_robotIdArr;   //站上的机器人, 0 为空
}
