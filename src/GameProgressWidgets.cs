using System;
using Proto;
using UnityEngine;

/// <summary>
/// 随比赛阶段出现的界面 (BattlePanel 上): 准备和自检阶段 (2, 3) 的 GamePrepItem, 五秒倒计时 (4) 的冰冻效果,
/// 结算 (6) 的胜负动画, 动画销毁时再创建结算面板.
/// </summary>
public class GameProgressWidgets : MonoBehaviour
{
    private Notifier notifier;
    private GameObject prepItem;

    void Start()
    {
        notifier = new Notifier(ThreadPool.MainLoop);
        notifier.AddEvent(ProtoDef.FirstSyncAck, new Action<RecvProtoEvent>(ev => OnProgress(((FirstSync)ev.proto).battleFirstData.progress)));
        notifier.AddEvent(ProtoDef.CurGameProgressAck, new Action<RecvProtoEvent>(ev => OnProgress(((CurrentProgress)ev.proto).curProgress)));
    }

    void OnProgress(int progress)
    {
        UIWidgetFactory factory = UIWidgetFactory.Instance;
        if (progress == (int)GameProgressDef.PREPARE || progress == (int)GameProgressDef.SELF_CHECK)
        {
            if (prepItem == null)
            {
                prepItem = factory.CreateGamePreItem(factory.panel_1);
            }
        }
        else if (prepItem != null)
        {
            Destroy(prepItem);
        }

        if (progress == 4)
        {
            factory.CreateFreezeItem(transform);
        }
        if (progress == (int)GameStatus.End)
        {
            // WinTeamID: 0 无胜利方数据 1 红方胜利 2 蓝方胜利 3 平局
            switch (ClientDataManager.Instance.WinTeamID)
            {
                case 1: factory.CreateValidateAnimationRedWin(); break;
                case 2: factory.CreateValidateAnimationBlueWin(); break;
                case 3: factory.CreateValidateAnimationDraw(); break;
                default: factory.CreateValidateAnimationTermination(); break;
            }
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
