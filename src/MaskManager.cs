/*
 * Receives a dart hit's shooter and target ids and keeps only base and outpost targets. It logs
 * the hit, spawns the tip banner set up for a base or outpost with the target's team, and adds the
 * hit mask only when the target belongs to this client's team.
 */
using UnityEngine;

/// <summary>
/// 飞镖命中: 两方都看到飞镖横幅 (MissileTip), 被击中的一方再加一层命中遮罩 (MissileHitMask).
/// </summary>
public class MaskManager
{
    private static MaskManager m_ins;
    public static MaskManager Instance
    {
        get
        {
            if (m_ins == null)
            {
                m_ins = new MaskManager();
            }
            return m_ins;
        }
    }

    /// <summary>
    /// hiter 飞镖机器人 id, hitee 被击中的基地或前哨站 id; 其他目标不显示.
    /// </summary>
    public void OnMissleHitNotify(int hiter, int hitee)
    {
        bool isBase = hitee == (int)RobotCode.Red_Base || hitee == (int)RobotCode.Blue_Base;
        // Any other target id returns before logging, so hits on robots produce no UI at all.
        if (!isBase && hitee != (int)RobotCode.Red_Outpost && hitee != (int)RobotCode.Blue_Outpost) return;
        Debuger.Log(DebugLogEnum.GAMESERVICE, string.Format("飞镖 {0} 击中 {1}", hiter, hitee));
        // MissileItem 按被击中一方的队伍取攻击方的颜色: 1 (蓝方被击中) 显示红方.
        int team = Utility.GetTeamByRobotId(hitee);
        MissileItem tip = UIWidgetFactory.Instance.CreateMissleTipItem().GetComponent<MissileItem>();
        if (isBase)
        {
            tip.SetDartHitBase(team);
        }
        else
        {
            tip.SetDartHitOutpost(team);
        }
        // The hit team is compared with ClientTeamID (0 red, 1 blue), so the team returned for
        // hitee must use the same numbering.
        if (team == ClientDataManager.Instance.ClientTeamID)
        {
            UIWidgetFactory.Instance.CreateMissleMaskItem();
        }
    }
}
