/*
 * Maps each server protocol id to the type its body is marshalled as, grouped by direction. A
 * receiver reads a ProtoHeader, asks GetProtoType for the body type, then converts the bytes with
 * ProtoManager.BytesToStruct. A sender uses the same constants with ProtoManager.StructToBytes.
 * ClientDataSync maps to string because its body is JSON text rather than a fixed struct.
 * IsRobotTransfer depends on the five robot passthrough ids being consecutive.
 */
using System;
using System.Collections.Generic;
using Assets._scripts.Proto;

/// <summary>
/// 服务器协议 id 和协议体类型. id 只用 1..320 和 500..999, 与客户端事件 id (321..327, 401..449,
/// 1000, 2503) 分开, 都小于 RecvProtoEventID.MAX_ID_NET.
/// </summary>
public static class ProtoDef
{
    #region 客户端 -> 服务器
    public const int LoginClientReq = 1;
    public const int LogoutClientReq = 3;
    public const int GMCommand = 60;
    public const int C2S_性能体系_Req_设置底盘类型 = 61;
    public const int CustomControlDataLenInfo = 62;
    #endregion

    #region 服务器 -> 客户端
    public const int LoginClientAck = 2;
    public const int CurGameProgressAck = 10;
    public const int FirstSyncAck = 11;
    /// <summary>
    /// 同步协议: 协议体是 ClientDataManager 状态的 JSON (UTF-8), 填进 ClientDataManager.
    /// </summary>
    public const int ClientDataSync = 12;
    public const int HitNotify = 20;
    public const int WarningAck = 21;
    public const int RobotDeathNotify = 22;
    public const int RobotResurgenceNotify = 23;
    public const int ShowMessage = 24;
    public const int MineralExchangeNotify = 25;
    public const int GuardWarningInfoNotify = 26;
    public const int HitRuneInfoNotify = 27;
    public const int HitRuneNotify = 28;
    public const int S2C_中心增益点_Notify_添加血包 = 40;
    public const int S2C_中心增益点_Notify_状态切换 = 41;
    public const int S2C_经济系统_Notify_数据 = 42;
    public const int S2C_性能体系_Ack_设置底盘类型 = 43;
    public const int S2C_性能体系_Notify_数据 = 44;
    #endregion

    #region 双向
    public const int MapClickInfo = 30;
    //机器人数据透传 (冗余链路), 服务器发来的交给 RedundancyDownLinkLoop
    public const int ClientTransferRobotProto32 = 70;
    public const int ClientTransferRobotProto64 = 71;
    public const int ClientTransferRobotProto128 = 72;
    public const int ClientTransferRobotProto256 = 73;
    public const int ClientTransferRobotProto512 = 74;
    #endregion

    /// <summary>
    /// 发往图传模块的自定义数据 (串口事件 id, 不走 TCP).
    /// </summary>
    public const int CMD_ID_SEND_CUSTOM_DATA = 500;

    /// <summary>
    /// Each id may appear only once, because the collection initializer throws on a duplicate key
    /// when the class is first used. Several constants share a name with their body type, so
    /// global:: is needed to name the type instead of the int constant.
    /// </summary>
    private static readonly Dictionary<int, Type> m_types = new Dictionary<int, Type>
    {
        { LoginClientReq, typeof(ClientLoginReq) },
        { LogoutClientReq, typeof(ClientLogoutReq) },
        { GMCommand, typeof(GameMangerCommand) },
        { C2S_性能体系_Req_设置底盘类型, typeof(C2S_性能体系_Req_设置性能类型) },
        { CustomControlDataLenInfo, typeof(global::CustomControlDataLenInfo) },
        { LoginClientAck, typeof(ClientLoginAck) },
        { CurGameProgressAck, typeof(CurrentProgress) },
        { FirstSyncAck, typeof(FirstSync) },
        { ClientDataSync, typeof(string) },
        { HitNotify, typeof(global::HitNotify) },
        { WarningAck, typeof(WarningNotify) },
        { RobotDeathNotify, typeof(global::RobotDeathNotify) },
        { RobotResurgenceNotify, typeof(global::RobotResurgenceNotify) },
        { ShowMessage, typeof(global::ShowMessage) },
        { MineralExchangeNotify, typeof(global::MineralExchangeNotify) },
        { GuardWarningInfoNotify, typeof(GuardInPatrolAreaInfoSync) },
        { HitRuneInfoNotify, typeof(HitRuneInfoSync) },
        { HitRuneNotify, typeof(HitRuneNotifySync) },
        { S2C_中心增益点_Notify_添加血包, typeof(global::S2C_中心增益点_Notify_添加血包) },
        { S2C_中心增益点_Notify_状态切换, typeof(global::S2C_中心增益点_Notify_状态切换) },
        { S2C_经济系统_Notify_数据, typeof(global::S2C_经济系统_Notify_数据) },
        { S2C_性能体系_Ack_设置底盘类型, typeof(S2C_性能体系_Ack_设置性能类型) },
        { S2C_性能体系_Notify_数据, typeof(global::S2C_性能体系_Notify_数据) },
        { MapClickInfo, typeof(MapClickInfoNotify) },
        { ClientTransferRobotProto32, typeof(global::ClientTransferRobotProto32) },
        { ClientTransferRobotProto64, typeof(global::ClientTransferRobotProto64) },
        { ClientTransferRobotProto128, typeof(global::ClientTransferRobotProto128) },
        { ClientTransferRobotProto256, typeof(global::ClientTransferRobotProto256) },
        { ClientTransferRobotProto512, typeof(global::ClientTransferRobotProto512) },
    };

    /// <summary>
    /// 协议体类型, 同步协议为 string (JSON); 不认识的 id 为 null.
    /// </summary>
    public static Type GetProtoType(int id)
    {
        Type t;
        // TryGetValue leaves t null on a miss, so an unknown id gives null rather than throwing.
        m_types.TryGetValue(id, out t);
        return t;
    }

    public static bool IsRobotTransfer(int id)
    {
        // Example: 72 gives true, while 69 and 75 give false.
        return id >= ClientTransferRobotProto32 && id <= ClientTransferRobotProto512;
    }
}
