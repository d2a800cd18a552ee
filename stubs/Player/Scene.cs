// The engine's player (stand-in): the scene the engine would load, built in code.
using UnityEngine;

public static class Scene
{
    /// <summary>The roots with their components; Awake runs on all once every field is set.</summary>
    public static void Build()
    {
        var camera = Root("Main Camera");
        var cam = camera.AddComponent<Camera>();
        camera.AddComponent<RmRecorder>().targetCamera = cam;
        camera.AddComponent<RMVideoRecoder>();
        var gm = Root("GameManager");
        // GameManager.bReadUserInput is set in the scene; RM_READ_USER_INPUT=0 turns it off.
        gm.AddComponent<GameManager>().bReadUserInput = System.Environment.GetEnvironmentVariable("RM_READ_USER_INPUT") != "0";
        gm.AddComponent<ClientManager>();
        gm.AddComponent<SpriteManager>();
        gm.AddComponent<MessageListener>();
        gm.AddComponent<MapManager>();
        gm.AddComponent<RobotInput>();
        var canvas = Root("Canvas");
        foreach (var name in new[] { "BattlePanel", "Panel_0", "Panel_1", "Panel_2", "CustomUICanvas" })
            new GameObject(name).transform.SetParent(canvas.transform, false);
        canvas.transform.Find("CustomUICanvas").gameObject.AddComponent<CustomUICtl>();
        foreach (var root in new[] { camera, gm, canvas }) root.SetActive(true);
    }

    static GameObject Root(string name)
    {
        var g = new GameObject(name);
        g.SetActive(false);
        return g;
    }

    /// <summary>The HUD widgets, made after the roots' Start.</summary>
    public static void CreateWidgets()
    {
        Transform canvas = GameObject.Find("Canvas").transform, battlePanel = canvas.Find("BattlePanel"),
            panel_0 = canvas.Find("Panel_0"), panel_1 = canvas.Find("Panel_1"), panel_2 = canvas.Find("Panel_2");
        // ---- widgets: each helper adds its own lines below ----
        UIWidgetFactory.Instance.CreateBattleMessage(battlePanel);
        UIWidgetFactory.Instance.CreateRuneTabPanel(battlePanel);
        UIWidgetFactory.Instance.CreateMapPanel(panel_1);
        UIWidgetFactory.Instance.CreateMessageCenter(panel_1);
        // hud: 比赛阶段的界面由 GameProgressWidgets 创建
        battlePanel.gameObject.AddComponent<GameProgressWidgets>();
        UIWidgetFactory.Instance.CreateTopWidget(battlePanel);
        UIWidgetFactory.Instance.CreateStatusbar(battlePanel);
        UIWidgetFactory.Instance.CreateTeammateItem(battlePanel);
        UIWidgetFactory.Instance.CreateGuardItem(battlePanel);
        UIWidgetFactory.Instance.CreateOutpostItem(battlePanel);
        UIWidgetFactory.Instance.CreateCoinItem(battlePanel);
        UIWidgetFactory.Instance.CreateGainPointItem(battlePanel);
        UIWidgetFactory.Instance.CreateControlZone(battlePanel);
        UIWidgetFactory.Instance.CreateSundryItem(battlePanel);
        UIWidgetFactory.Instance.CreateSkillUpItem(battlePanel);
        UIWidgetFactory.Instance.CreateMinerCountItem(battlePanel);
        UIWidgetFactory.Instance.CreateGuardWarningPanel(battlePanel);
        UIWidgetFactory.Instance.CreateTabItem(panel_1);
        // actions: 操作手功能 (空中支援、补给、释放矿石、矿石兑换) 和设置面板
        UIWidgetFactory.Instance.CreateAirplaneStatusbar(battlePanel);
        UIWidgetFactory.Instance.CreateSupplyItem(battlePanel);
        UIWidgetFactory.Instance.CreateSupplyHeroItem(battlePanel);
        UIWidgetFactory.Instance.CreateGripperItem(battlePanel);
        UIWidgetFactory.Instance.CreateExchangeItem(battlePanel);
        UIWidgetFactory.Instance.CreateSettingPanel(panel_2);
    }
}
