/*
 * Shows a guard patrol-area countdown. Sync messages for the client's own team store the remaining
 * time and whether the countdown is active. Each frame, Update shows the panel through CanvasGroup
 * alpha only if four conditions all hold: the countdown is active, the client is logged in, the
 * game is playing, and the user id is 46 or 56. It also picks a tip line from the team's base
 * shield and writes the stored time.
 */
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// 警告哨兵超时。在守卫区内剩余时间小于某个值时，将此界面置顶，显示剩余时间
/// 只有ClientUserID = 46 或 56 的客户端可见
/// </summary>
public class GuardWarning : MonoBehaviour
{
    private Text lefttime;
    private Text tip;
    private CanvasGroup c;
    private Notifier notify;
    private int left_time;
    private int display;

    private ClientDataManager m_data;
    private float hide_timer;
    private float guardLeftPatrolAreatime;
    private byte isCountDownActive = 0;// 倒计是否激活
    void Start()
    {
        lefttime = transform.Find("LeftTime").GetComponent<Text>();
        tip = transform.Find("Tip2").GetComponent<Text>();
        c = GetComponent<CanvasGroup>();

        notify = new Notifier(ThreadPool.MainLoop);
        notify.AddEvent(ProtoDef.GuardWarningInfoNotify, OnGuardWarningInfoNotify);

        display = 0;
        m_data = ClientDataManager.Instance;
    }


    void OnGuardWarningInfoNotify(RecvProtoEvent ev)
    {
        GuardInPatrolAreaInfoSync synData = ev.proto as GuardInPatrolAreaInfoSync;
        // Messages for the other team's guard are ignored, so the stored values always belong to
        // the client's team.
        if (Utility.GetTeamByRobotId(synData.robotId) == m_data.ClientTeamID)
        {
            guardLeftPatrolAreatime = synData.leavePatrolAreaLeftTime;
            isCountDownActive = synData.isCountDownActive;
        }
    }


    void Update()
    {
        // Display starts at 1 and any failing condition drops it to 0. Alpha is written only when
        // it changes.
        display = 1;
        if (isCountDownActive == 0) display = 0;
        if (m_data.LoginStatus != (int)ConnectStatus.Logined) display = 0;
        if (m_data.GameProgressStatus != (int)GameStatus.Playing) display = 0;
        if (m_data.ClientUserID != 46 && m_data.ClientUserID != 56) display = 0;
        if (c.alpha != display)
        {
            c.alpha = display;
        }

        // The second tip text is used when the client team's base shield is at or below zero.
        string tipsstr = "距离扣除基地虚拟护盾值";
        if (ClientDataManager.Instance.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
        {
            if (m_data.baseShield.redShield <= 0)
                tipsstr = "距离基地护甲展开";
        }
        else if (ClientDataManager.Instance.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_BLUE)
        {
            if (m_data.baseShield.blueShield <= 0)
                tipsstr = "距离基地护甲展开";
        }
        tip.text = tipsstr;
        lefttime.text = guardLeftPatrolAreatime + "";
        
    }

    private void OnDestroy()
    {
        if (notify != null)
        {
            notify.RemoveEvent(ProtoDef.GuardWarningInfoNotify, OnGuardWarningInfoNotify);
        }
    }
}
