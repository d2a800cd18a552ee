using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 插槽Tab上一方的远程兑换次数: counts the successful remote exchanges (event 327, items 3..5:
/// 42mm/17mm 弹丸包 and 远程回血) made by robots of the team given to SetTeamID.
/// </summary>
public class RemoteExchangeOnTab : MonoBehaviour
{
    public Text count;

    private TeamType team;
    private int num;
    private Notifier notifier;

    public void SetTeamID(TeamType _team)
    {
        team = _team;
    }

    // 从创建起就计数, Tab 面板还没显示过时也是
    void Awake()
    {
        count.text = num.ToString();
        notifier = new Notifier(ThreadPool.MainLoop);
        notifier.AddEvent(327, new Action<ExchangeResultNotifyEvent>(OnExchangeResult));
    }

    void OnExchangeResult(ExchangeResultNotifyEvent ev)
    {
        if (ev.result != (int)ExchangeResult.Success || ev.exchangeItem < 3 || ev.exchangeItem > 5)
        {
            return;
        }
        if (Utility.GetTeamByRobotId(ev.robotid) == (int)team)
        {
            count.text = (++num).ToString();
        }
    }

    void OnDestroy()
    {
        if (notifier != null)
        {
            notifier.Clear();
        }
    }
}
