/*
 * Gathers static helpers that read shared client state. Robot ids decide team and display name,
 * ClientDataManager robot data answers buff queries, and a set of open popup types decides whether
 * the cursor is visible. GM text is formatted into a GameMangerCommand body and sent. Chinese
 * protocol text is GB2312 then base64 through UserIDConvertor, whose encoding lookup depends on
 * CodePages registering the code page provider when the module loads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using model;
using rv;

public static class Utility
{
    /// <summary>
    /// Shared by every popup. Adding a type already present or removing one that is absent leaves
    /// the set unchanged, so show and hide calls need not be balanced.
    /// </summary>
    private static readonly HashSet<PopType> m_openPops = new HashSet<PopType>();

    /// <summary>
    /// buf 的前 len 个字节.
    /// </summary>
    public static byte[] GetSubData(byte[] buf, int len)
    {
        byte[] sub = new byte[len];
        // A len larger than buf.Length makes Array.Copy throw. A len of 0 returns an empty array.
        Array.Copy(buf, sub, len);
        return sub;
    }

    /// <summary>
    /// 发送 GM 指令, 例如 ("-drop {0}", 2) 发出 "-drop 2".
    /// </summary>
    public static void SendGMOrder(string order, params object[] args)
    {
        // Formatting happens before encoding, so the args are inserted into order as text.
        order = string.Format(order, args);
        GameMangerCommand gm = new GameMangerCommand();
        gm.cmd = Encoding.UTF8.GetBytes(order);
        gm.len = (byte)order.Length;
        UINetManager.Instance.SendProto(ProtoDef.GMCommand, ProtoManager.StructToBytes(gm));
    }

    public static void EnableCanvasGroup(CanvasGroup c, bool flag)
    {
        c.interactable = flag;
        // Alpha 0 hides the group, and clearing interactable and blocksRaycasts also stops it from
        // taking clicks.
        c.alpha = flag ? 1f : 0f;
        c.blocksRaycasts = flag;
    }

    /// <summary>
    /// 有弹窗打开时显示鼠标, 全部关闭后隐藏.
    /// </summary>
    public static void SetCursorVisible(PopType type, bool visible)
    {
        if (visible)
        {
            m_openPops.Add(type);
        }
        else
        {
            m_openPops.Remove(type);
        }
        Cursor.visible = m_openPops.Count > 0;
    }

    /// <summary>
    /// 蓝方 id 大于 100, 其余算红方.
    /// </summary>
    public static int GetTeamByRobotId(int robotId)
    {
        // Example: 103 gives BLUE, while 3, 100 and 0 give RED.
        return robotId > 100 ? (int)TeamCode.BLUE : (int)TeamCode.RED;
    }

    public static bool BelongSameTeam(int robotId1, int robotId2)
    {
        return GetTeamByRobotId(robotId1) == GetTeamByRobotId(robotId2);
    }

    /// <summary>
    /// 3 -> "R3", 103 -> "B3"; 不是 1..9 号机器人时为 "".
    /// </summary>
    public static string GetRobotNameFromRobotID(int robotId)
    {
        if (robotId >= 1 && robotId <= 9)
        {
            return "R" + robotId;
        }
        if (robotId >= 101 && robotId <= 109)
        {
            // Example: 105 gives "B" + 5 = "B5", while 100 and 110 fall through to the empty
            // string.
            return "B" + (robotId - 100);
        }
        return "";
    }

    /// <summary>
    /// 机器人身上 buffId 的增益, 没有时为 null.
    /// </summary>
    public static BuffSlot GetBuffByRobotID(int robotId, int buffId)
    {
        // robotsData is indexed directly by robot id, and Find returns the first slot with a
        // matching buff_tid.
        return ClientDataManager.Instance.robotsData[robotId].buffSlots.Find(b => b.buff_tid == buffId);
    }

    public static bool CheckBuffExist(int robotId, int buffId)
    {
        return GetBuffByRobotID(robotId, buffId) != null;
    }

    public static bool CheckRuneBuffExist(int robotId)
    {
        return CheckBuffExist(robotId, (int)BUFF.RUNE);
    }

    public static bool CheckInvincibleBuffExist(int robotId)
    {
        // Any one of the three buffs counts, and each check scans the slot list again.
        return CheckBuffExist(robotId, (int)BUFF.ARMOR_FREE) || CheckBuffExist(robotId, (int)BUFF.BEGIN_TIME)
            || CheckBuffExist(robotId, (int)BUFF.BASE_INVINCIBLE);
    }

    public static bool CheckRebornffExist(int robotId)
    {
        return CheckBuffExist(robotId, (int)BUFF.REBORN);
    }
}

/// <summary>
/// 协议里的中文文本 (性能类型, 消息参数): GB2312 编码后再 base64.
/// </summary>
public static class UserIDConvertor
{
    /// <summary>
    /// Initialised on first use of UserIDConvertor. The gb2312 lookup needs the provider that
    /// CodePages.Register installs.
    /// </summary>
    private static readonly Encoding GB2312 = Encoding.GetEncoding("gb2312");

    public static string GetBase64FromStr(string str)
    {
        return Convert.ToBase64String(GB2312.GetBytes(str));
    }

    public static string GetGB2312FromBase64(string base64)
    {
        // Invalid base64 makes Convert.FromBase64String throw FormatException.
        return GB2312.GetString(Convert.FromBase64String(base64));
    }
}

namespace UI.AppCenter
{
    static class CodePages
    {
        /// <summary>
        /// 引擎的运行时自带 GB2312 等代码页, .NET 要在程序集加载时注册.
        /// </summary>
#pragma warning disable CA2255
        [ModuleInitializer]
        internal static void Register()
        {
            // ModuleInitializer runs this when the module loads, before any other code in it, so
            // registration comes before the GB2312 field is initialised.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
#pragma warning restore CA2255
    }
}
