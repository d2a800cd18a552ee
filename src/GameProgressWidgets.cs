/*
 * Decides which battle UI exists on BattlePanel. Start creates the setting panel and subscribes to
 * the two progress protocols on the main loop. Update polls login state each frame to build or
 * tear down the HUD, shows the Tab panel while Tab is held and toggles the setting panel on P.
 * OnProgress reacts to each progress value. The hud list is the only record of created HUD
 * objects, so its count also serves as the flag for whether a HUD exists.
 */
using System;
using System.Collections.Generic;
using Proto;
using UnityEngine;

/// <summary>
/// BattlePanel 上创建界面: 启动时的设置面板 (登录在上面, P 键显示和隐藏); 登录后本机机器人的 HUD, 登出时销毁;
/// 按住 Tab 时显示的 Tab 面板. 以及随比赛阶段出现的界面: 准备和自检阶段 (2, 3) 的 GamePrepItem,
/// 五秒倒计时 (4) 的冰冻效果, 结算 (6) 的胜负动画, 动画销毁时再创建结算面板.
/// </summary>
public class GameProgressWidgets : MonoBehaviour
{
    private Notifier notifier;
    private GameObject prepItem;
    private GameObject settingPanel;
    private GameObject tabItem;
    private List<GameObject> hud = new List<GameObject>();
    private ClientDataManager m_data;

    void Start()
    {
        m_data = ClientDataManager.Instance;
        settingPanel = UIWidgetFactory.Instance.CreateSettingPanel(UIWidgetFactory.Instance.panel_2);
        notifier = new Notifier(ThreadPool.MainLoop);
        // Both the first full sync and later progress changes route to OnProgress, so a client
        // receiving its first sync mid-match still builds the UI for the current stage.
        notifier.AddEvent(ProtoDef.FirstSyncAck, new Action<RecvProtoEvent>(ev => OnProgress(((FirstSync)ev.proto).battleFirstData.progress)));
        notifier.AddEvent(ProtoDef.CurGameProgressAck, new Action<RecvProtoEvent>(ev => OnProgress(((CurrentProgress)ev.proto).curProgress)));
    }

    void Update()
    {
        // 本机机器人的数据 (robotType) 在登录后的同步里才到, 到了再按机器人类型创建
        bool logined = m_data.LoginStatus == (int)ConnectStatus.Logined && m_data.rdata.robotType != 0;
        // Each transition runs once per change: an empty list while logged in means build, and a
        // non-empty list after logout means destroy and clear. Logging in again therefore builds a
        // fresh HUD.
        if (logined && hud.Count == 0)
        {
            CreateHud();
        }
        else if (!logined && hud.Count > 0)
        {
            foreach (GameObject g in hud)
            {
                Destroy(g);
            }
            hud.Clear();
        }
        if (tabItem != null)
        {
            // tabItem is also in hud. Once the HUD is destroyed, Unity's == reports it as null and
            // this step is skipped.
            tabItem.SetActive(Input.GetKey(KeyCode.Tab));
        }
        if (Input.GetKeyDown(KeyCode.P))
        {
            settingPanel.SetActive(!settingPanel.activeSelf);
        }
    }

    /// <summary>
    /// 每个座位都有的 HUD, 再加本机机器人类型的操作手界面: 空中支援 (空中机器人), 英雄补给 (英雄),
    /// 夹矿、矿石数和矿石兑换 (工程).
    /// </summary>
    void CreateHud()
    {
        UIWidgetFactory factory = UIWidgetFactory.Instance;
        Transform battlePanel = transform;
        // robotType is read only once here, so a type change while logged in does not rebuild the
        // type-specific widgets.
        int robotType = m_data.rdata.robotType;
        hud.Add(factory.CreateBattleMessage(battlePanel));
        hud.Add(factory.CreateRuneTabPanel(battlePanel));
        hud.Add(factory.CreateMapPanel(factory.panel_1));
        hud.Add(factory.CreateMessageCenter(factory.panel_1));
        hud.Add(factory.CreateTopWidget(battlePanel));
        hud.Add(factory.CreateStatusbar(battlePanel));
        hud.Add(factory.CreateTeammateItem(battlePanel));
        // 哨塔和前哨站不返回对象: 红蓝各一, 是 BattlePanel 最后的四个子对象
        factory.CreateGuardItem(battlePanel);
        factory.CreateOutpostItem(battlePanel);
        // The two calls above append four children, so indices childCount - 1 down to childCount -
        // 4 are exactly those objects. Creating anything between those calls and this loop would
        // shift the indices.
        for (int i = 1; i <= 4; i++)
        {
            hud.Add(battlePanel.GetChild(battlePanel.childCount - i).gameObject);
        }
        hud.Add(factory.CreateCoinItem(battlePanel));
        hud.Add(factory.CreateGainPointItem(battlePanel));
        hud.Add(factory.CreateControlZone(battlePanel));
        hud.Add(factory.CreateSundryItem(battlePanel));
        hud.Add(factory.CreateSkillUpItem(battlePanel));
        hud.Add(factory.CreateGuardWarningPanel(battlePanel));
        // The Tab panel is kept in tabItem for the Tab key handling in Update, and also in hud so
        // it is destroyed with the rest.
        hud.Add(tabItem = factory.CreateTabItem(factory.panel_1));
        hud.Add(factory.CreateSupplyItem(battlePanel));
        if (robotType == (int)RobotType.Unmanned)
        {
            hud.Add(factory.CreateAirplaneStatusbar(battlePanel));
        }
        if (robotType == (int)RobotType.Hero)
        {
            hud.Add(factory.CreateSupplyHeroItem(battlePanel));
        }
        if (robotType == (int)RobotType.Engineer)
        {
            hud.Add(factory.CreateGripperItem(battlePanel));
            hud.Add(factory.CreateMinerCountItem(battlePanel));
            hud.Add(factory.CreateExchangeItem(battlePanel));
        }
    }

    void OnProgress(int progress)
    {
        UIWidgetFactory factory = UIWidgetFactory.Instance;
        if (progress == (int)GameProgressDef.PREPARE || progress == (int)GameProgressDef.SELF_CHECK)
        {
            // Repeated prepare or self-check notifications reuse the existing item. Destroy does
            // not null the field, but Unity's == reports a destroyed object as null, so a later
            // prepare stage creates a new one.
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
        // The animation is chosen from WinTeamID as it stands when the end progress arrives. Any
        // value other than 1 to 3 shows the termination animation.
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
            // Unsubscribes both handlers so the main loop stops calling into a destroyed
            // component.
            notifier.Clear();
        }
    }
}
