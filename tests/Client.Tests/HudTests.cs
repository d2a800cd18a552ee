/*
 * Builds the HUD widgets one at a time through UIWidgetFactory, sets the shared ClientDataManager
 * fields they read, runs frames, and checks sprites, texts, sizes and what gets made or destroyed.
 * Protos go through Post, which also pumps MainLoop so the handlers have run when it returns. Some
 * tests instead add GameProgressWidgets, which builds the whole HUD from login, progress and key
 * state, or open a loopback socket to read what the client sends. Dispose empties all four panels
 * and resets every ClientDataManager field the tests touch, since the singleton outlives each
 * test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Assets._scripts.Proto;
using model;
using Procedure;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[CollectionDefinition("Hud", DisableParallelization = true)]
public class HudCollection { }

/// <summary>
/// The HUD widgets made by UIWidgetFactory on the scene's panels (made when no earlier test left
/// them), fed through ClientDataManager or protos on MainLoop, with frames run by PlayerLoop.
/// Client: red robot 3, logged in.
/// </summary>
[Collection("Hud")]
public class HudTests : IDisposable
{
    private readonly ClientDataManager m_data = ClientDataManager.Instance;
    /// <summary>
    /// Objects the tests make directly; widgets that factory calls add beyond the returned one are
    /// removed when Dispose empties the panels.
    /// </summary>
    private readonly List<UnityEngine.Object> m_made = new List<UnityEngine.Object>();
    private readonly UIWidgetFactory m_factory;

    public HudTests()
    {
        // Reuses the Canvas if an earlier class built it; otherwise it makes the four panels the
        // factory finds by name.
        if (GameObject.Find("Canvas") == null)
        {
            var canvas = new GameObject("Canvas");
            foreach (var n in new[] { "BattlePanel", "Panel_0", "Panel_1", "Panel_2" })
                new GameObject(n).transform.SetParent(canvas.transform, false);
        }
        if (SpriteManager.Instance == null) new GameObject("Sprites").AddComponent<SpriteManager>();
        m_factory = UIWidgetFactory.Instance;
        m_data.LoginStatus = 1;
        m_data.ClientTeamID = 0;
        m_data.robotID = 3;
        // Robot 3 becomes a connected type-1 robot at 200 of 200 HP, the baseline the statusbar
        // and tab tests change.
        Robot(3, 1, 200, 200);
    }

    /// <summary>
    /// Destroys the tracked objects, then every panel child, since some tests call factory methods
    /// whose results are not tracked.
    /// </summary>
    public void Dispose()
    {
        m_made.ForEach(PlayerLoop.DestroyNow);
        foreach (var name in new[] { "BattlePanel", "Panel_0", "Panel_1", "Panel_2" })
            for (Transform panel = GameObject.Find(name).transform; panel.childCount > 0;)
                PlayerLoop.DestroyNow(panel.GetChild(0).gameObject);
        // A fresh RobotData per slot, with robotID kept equal to the slot's index, clears the HP,
        // buffs and modules the tests set.
        for (int i = 0; i < m_data.robotsData.Length; i++) m_data.robotsData[i] = new RobotData { robotID = (byte)i };
        m_data.teamInfos = new[] { new TeamInfo(), new TeamInfo() };
        m_data.controlZoneInfo = new ControlZoneInfo();
        m_data.exchange_pro_data[0].goldCount = 0;
        m_data.中心增益点冷却时间 = 0;
        m_data.isPaused = false;
        m_data.LoginStatus = m_data.GameProgressStatus = m_data.WinTeamID = m_data.ClientUserID = 0;
    }

    /// <summary>
    /// Unlike AlertTests, no frame runs here; each test runs the frames it needs.
    /// </summary>
    private T Make<T>(Func<UIWidgetFactory, GameObject> create)
    {
        GameObject g = create(m_factory);
        m_made.Add(g);
        return g.GetComponent<T>();
    }

    /// <summary>
    /// Writes straight into the shared record for id and returns it, so callers can set more
    /// fields.
    /// </summary>
    private RobotData Robot(int id, int type, int hp, int fix, bool conn = true)
    {
        RobotData r = m_data.robotsData[id];
        r.robotType = type;
        r.curHP = hp;
        r.fixHP = fix;
        r.robotStatus.connState = conn;
        r.robotStatus.joinState = r.robotStatus.survivalState = true;
        return r;
    }

    // Posts as the net reader does and pumps MainLoop as GameManager does.
    private static void Post(int id, object proto)
    {
        TestLoop.Post(id, proto);
        TestLoop.Pump(ThreadPool.MainLoop);
    }

    private static T At<T>(Component root, string path) => root.transform.Find(path).GetComponent<T>();

    [Fact]
    public void StatusbarSwitchesToLowHealthBelowOneFifth()
    {
        // 39 of 200 is under one fifth, so the low-health slider and effect show, and the bar
        // width is 39/200 × 380 = 74.1. The rune buff with 5 of 20 seconds left shows a fill of
        // 0.25.
        m_data.rdata.curHP = 39;
        m_data.rdata.buffSlots.Add(new BuffSlot { buff_tid = (int)rv.BUFF.RUNE, buff_left_time = 5, buff_max_time = 20 });
        var bar = Make<StatusbarItem>(f => f.CreateStatusbar(f.panel_1));
        PlayerLoop.RunFrames(4);
        Assert.Equal("red_statusbar_blood_slid_low", bar.blood.sprite.name);
        Assert.True(bar.lowBloodEffect.running);
        Assert.Equal(39 / 200f * 380, bar.blood.rectTransform.sizeDelta.x, 3);
        Assert.True(bar.addbuff.gameObject.activeSelf);
        Image buff = bar.buffgrid.transform.GetChild(1).GetComponent<Image>();
        Assert.Equal(("buff_10003", 0.25f), (buff.sprite.name, buff.fillAmount));

        // At 40, exactly one fifth, the normal slider returns and the effect stops.
        m_data.rdata.curHP = 40;
        PlayerLoop.RunFrames(4);
        Assert.Equal("red_statusbar_blood_slid", bar.blood.sprite.name);
        Assert.False(bar.lowBloodEffect.running);
    }

    [Fact]
    public void ClockIsRedFromTenSecondsDownToOne()
    {
        m_data.GameProgressStatus = 5;
        m_data.totalRound = 3;
        m_data.currentRound = 2;
        m_data.teamInfos[1].score = 4;
        var top = Make<TopRoundItem>(f => f.CreateTopWidget(f.panel_1));
        // 11 seconds left shows in the normal color, 10 seconds in red, and 0 seconds in the
        // normal color again.
        foreach (var (left, text, red) in new[] { (11, "0:11", false), (10, "0:10", true), (0, "0:00", false) })
        {
            m_data.GameCountDownTime = left;
            PlayerLoop.RunFrames(4);
            Assert.Equal(text, top.time.text);
            Assert.Equal(red ? top.redColor : top.normalColor, top.time.color);
        }
        // Blue's score 4 comes from teamInfos[1], and round 2 of 3 from the round fields.
        Assert.Equal(("Round  2/3", "4"), (top.round.text, top.bluescore.text));
    }

    [Fact]
    public void PrepItemCountsDownThenShowsSelfCheck()
    {
        m_data.GameProgressStatus = 2;
        // 75 seconds shows as "1 : 15" on cyan; at 15 seconds the background turns red and the
        // pause-window text shows.
        m_data.PrepareCountDownTime = 75;
        var prep = Make<GamePrepItem>(f => f.CreateGamePreItem(f.panel_1));
        PlayerLoop.RunFrame();
        Assert.Equal(("1 : 15", "gamestatus_cyan"), (prep.title.text, prep.background.sprite.name));
        m_data.PrepareCountDownTime = 15;
        PlayerLoop.RunFrame();
        Assert.Equal(("gamestatus_red", LanguageManager.GetString("Message_PauseWindowClosed")), (prep.background.sprite.name, prep.tips.text));

        // Status 3 while paused shows the mask and the yellow item, and with GamePassTime 6 the
        // top fill is expected at 0.4.
        m_data.GameProgressStatus = 3;
        m_data.isPaused = true;
        m_data.GamePassTime = 6;
        PlayerLoop.RunFrame();
        Assert.True(prep.mask.gameObject.activeSelf && prep.yellowItem.activeSelf);
        Assert.Equal(0.4f, prep.yellowTopItem.fillAmount, 3);
    }

    [Fact]
    public void TeammatesShowAllBeforePreparationAndOnlyConnectedAfter()
    {
        // Robot 1 is the hero type, and only robots 1 and 2 are connected; this loop also clears
        // robot 3's link set in the constructor.
        for (int i = 1; i <= 6; i++) Robot(i, i == 1 ? 2 : 1, 100, 200, conn: i <= 2);
        var list = Make<TeammateItem>(f => f.CreateTeammateItem(f.panel_1));
        PlayerLoop.RunFrame();
        Assert.Equal(6, list.redGrid.childCount);

        // From PREPARE on, only connected robots are listed; going back to NOT_READY lists all six
        // again.
        list.OnProgressChange((int)GameProgressDef.PREPARE);
        PlayerLoop.RunFrames(5);
        Assert.Equal(2, list.redGrid.childCount);
        var hero = list.redGrid.GetChild(1).GetComponent<TeammateRobot>();
        // 100 of 200 HP gives the hero a blood fill of 0.5.
        Assert.Equal(("red_teammate_avatar_hero", 0.5f), (hero.avatar.sprite.name, hero.blood_slid.fillAmount));
        // 100/200 over five 100-wide segments: two full, the third half.
        Assert.Equal(50, At<Image>(hero, "Segments/S3").rectTransform.sizeDelta.x);
        // A warning for robot 1 turns the hero's tip yellow.
        Post(ProtoDef.WarningAck, new WarningNotify { robotID = 1 });
        PlayerLoop.RunFrames(4);
        Assert.Equal("statusbar_warning_yellow", hero.tip.sprite.name);

        list.OnProgressChange((int)GameProgressDef.NOT_READY);
        PlayerLoop.RunFrame();
        Assert.Equal(6, list.redGrid.childCount);
    }

    [Fact]
    public void TabRowsAndRemoteExchangeCount()
    {
        // Robot 1 at 300 of 400 gives "300 / 400" and a 0.75 fill, and the tab lists five red rows
        // whatever their connections.
        Robot(1, 2, 300, 400).bigFixHeat = 200;
        m_data.teamInfos[0].totalHP = 1150;
        var tab = Make<TabItem>(f => f.CreateTabItem(f.panel_1));
        PlayerLoop.RunFrames(4);
        Assert.Equal(5, tab.red_robotGrid.childCount);
        var row = tab.red_robotGrid.GetChild(0).GetComponent<TabRobot>();
        Assert.Equal(("300 / 400", 0.75f, "200"), (row.bloodValue.text, row.blood.fillAmount, row.skill_heat.text));
        Assert.Equal(("red_tab_hero", "1150"), (row.avatar.sprite.name, tab.red_totalBlood.text));

        // Only successful remote exchanges (items 3..5) count, for the robot's team.
        foreach (var (robot, item, result) in new[] { (3, 5, 1), (4, 1, 1), (103, 4, 1), (3, 4, 0) })
            ThreadPool.MainLoop.SendEvent(new ExchangeResultNotifyEvent { robotid = robot, exchangeItem = item, result = result });
        // Of the four results, (3,5,1) counts for red and (103,4,1) for blue. Item 1 is not remote
        // and result 0 failed, so each side shows 1.
        Assert.Equal("1", At<Text>(tab, "ExchangeCount/Red/RemotExchangeTip(Clone)/Count").text);
        Assert.Equal("1", At<Text>(tab, "ExchangeCount/Blue/RemotExchangeTip(Clone)/Count").text);
    }

    [Fact]
    public void CoinsAndOreCounts()
    {
        m_data.teamInfos[1].coinNum = 350;
        m_data.exchange_pro_data[0].goldCount = 2;
        var coins = Make<CoinItem>(f => f.CreateCoinItem(f.panel_1));
        var ore = Make<RMUTIRO>(f => f.CreateMinerCountItem(f.panel_1));
        PlayerLoop.RunFrame();
        // A gold count of 2 shows against a fixed 5.
        Assert.Equal(("350", "2/5"), (coins.BlueCoin.text, ore.iro_num.text));
    }

    [Fact]
    public void BloodPackFlashesItsTeamFullThenEnergyShows()
    {
        m_data.teamInfos[0].gainPointData = 45;
        m_data.teamInfos[0].bloodPackNum = 2;
        // The 4.2-second cool-down shows as "5S", and energy 45 scales the red bar to 0.45.
        m_data.中心增益点冷却时间 = 4.2f;
        var gain = Make<GainPoint>(f => f.CreateGainPointItem(f.panel_1));
        PlayerLoop.RunFrame();
        Assert.Equal(("45", "2", "5S"), (gain.redEnergyLable.text, gain.redBloodPackNumLable.text, gain.gainPonitCoolTimeLabel.text));
        Assert.Equal(0.45f, gain.redBar.rectTransform.localScale.x, 3);

        // Adding a blood pack flashes red's energy as 100 with the active icon; 30 frames later
        // the energy and the icon are back to normal.
        Post(ProtoDef.S2C_中心增益点_Notify_添加血包, new S2C_中心增益点_Notify_添加血包 { teamid = 0 });
        PlayerLoop.RunFrame();
        Assert.Equal(("100", "Elements-BloodPack-PackVolumn-Red-Active@2x"), (gain.redEnergyLable.text, gain.redIcon.sprite.name));
        PlayerLoop.RunFrames(30);
        Assert.Equal(("45", "Elements-BloodPack-PackVolumn-Red-Norm@2x"), (gain.redEnergyLable.text, gain.redIcon.sprite.name));
    }

    [Fact]
    public void ControlZoneShowsRedCaptureThenOccupied()
    {
        // The expected values match 10000 − 4000 = 6000 of 10000, giving "6.0s" and a 0.6 fill,
        // with red shown under contention.
        m_data.controlZoneInfo = new ControlZoneInfo { redOccupyTotalTime = 10000, redOccupyRate = 4000, isContention = 1 };
        var zone = Make<ControlZone>(f => f.CreateControlZone(f.panel_1));
        PlayerLoop.RunFrames(4);
        Assert.Equal(("6.0s", 0.6f, "controlzone_red_icon"), (zone.redTime.text, zone.redCtrlRate.fillAmount, zone.avatar.sprite.name));
        Assert.True(zone.contention.activeSelf && zone.red.activeSelf && !zone.blue.activeSelf);

        // Once blueOutpostSpeed is set, the red time text is replaced by the occupied message.
        m_data.controlZoneInfo.blueOutpostSpeed = 0.5f;
        PlayerLoop.RunFrames(4);
        Assert.Equal(LanguageManager.GetString("Message_ControlZoneOccupied"), zone.redTime.text);
    }

    [Fact]
    public void SentryLowHealthAndOutpostInvincible()
    {
        // Robot 7 at 100 of 600 HP is under one fifth, so the red guard shows the low slider and
        // effect. Robot 11 with ARMOR_FREE gives the red outpost its invincible background.
        Robot(7, 4, 100, 600).small_shooter1_left_sum = 300;
        Robot(11, 8, 1500, 1500).buffSlots.Add(new BuffSlot { buff_tid = (int)rv.BUFF.ARMOR_FREE });
        Transform panel = m_factory.panel_1;
        // Each call makes both the red and the blue item on the panel, untracked; Dispose empties
        // the panel.
        m_factory.CreateGuardItem(panel);
        m_factory.CreateOutpostItem(panel);
        var items = new[] { "RedGuardItem(Clone)", "BlueGuardItem(Clone)", "RedOutpostItem(Clone)", "BlueOutpostItem(Clone)" };
        PlayerLoop.RunFrames(4);
        var guard = panel.Find(items[0]).GetComponent<GuardOutpostItem>();
        Assert.Equal(("red_wingman_blood_low", "300", "red_guard_avatar"), (guard.bloodSlid.sprite.name, guard.bullet.text, guard.avatar.sprite.name));
        Assert.True(guard.lowBloodEffect.running);
        var outpost = panel.Find(items[2]).GetComponent<GuardOutpostItem>();
        Assert.Equal(("red_wingman_bg_invincible", "red_outpost_avatar"), (outpost.bg.sprite.name, outpost.avatar.sprite.name));
    }

    [Fact]
    public void GuardWarningShowsOwnTeamCountdownToItsUsers()
    {
        m_data.GameProgressStatus = 5;
        // With ClientUserID 46, robot 7's active countdown shows at full alpha, and robot 107's
        // inactive sync does not replace it. As user 45 the panel is hidden.
        m_data.ClientUserID = 46;
        var warning = Make<GuardWarning>(f => f.CreateGuardWarningPanel(f.panel_1));
        PlayerLoop.RunFrame();
        Post(ProtoDef.GuardWarningInfoNotify, new GuardInPatrolAreaInfoSync { robotId = 7, isCountDownActive = 1, leavePatrolAreaLeftTime = 12.5f });
        Post(ProtoDef.GuardWarningInfoNotify, new GuardInPatrolAreaInfoSync { robotId = 107, isCountDownActive = 0, leavePatrolAreaLeftTime = 3 });
        PlayerLoop.RunFrame();
        Assert.Equal(("12.5", 1f), (At<Text>(warning, "LeftTime").text, warning.GetComponent<CanvasGroup>().alpha));
        m_data.ClientUserID = 45;
        PlayerLoop.RunFrame();
        Assert.Equal(0f, warning.GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void ModuleGridShowsModulesAndSizesThePanel()
    {
        RobotModule m = m_data.rdata.robotModule;
        // 4 armors, the main shooter, main control and 2 lamps make 8 children. Armor 2 has its
        // flag false, so its child shows offline.
        m.strikeNum = 4;
        m.strike = new[] { true, true, false, true };
        m.bloodNum = 2;
        m.blood = new[] { true, true };
        m.smallShooterDetect = new[] { true, false };
        var sundry = Make<SundryItem>(f => f.CreateSundryItem(f.panel_1));
        PlayerLoop.RunFrames(4);
        // 4 armors, the main shooter, main control and 2 lamps.
        Assert.Equal(8, sundry.modules.transform.childCount);
        Assert.Equal(720, sundry.background.rectTransform.sizeDelta.y);
        Transform armor2 = sundry.modules.transform.GetChild(2);
        Assert.Equal(("sundry_offline", LanguageManager.GetString("Module_Armor") + "2"), (armor2.GetComponent<Image>().sprite.name, armor2.GetComponentInChildren<Text>().text));
        // Offline the modules go; back online with the same counts they are built again.
        m_data.rdata.robotStatus.connState = false;
        PlayerLoop.RunFrames(2);
        Assert.Equal(0, sundry.modules.transform.childCount);
        m_data.rdata.robotStatus.connState = true;
        PlayerLoop.RunFrames(2);
        Assert.Equal(8, sundry.modules.transform.childCount);
    }

    [Fact]
    public void SkillPointsLightAndF1SendsTheGmCommand()
    {
        // hpLevel 2 lights the second blood point and leaves the third dark.
        m_data.rdata.hpLevel = 2;
        m_data.rdata.current_performance_point = 1;
        var skill = Make<SkillUpItem>(f => f.CreateSkillUpItem(f.panel_1));
        PlayerLoop.RunFrames(4);
        Assert.Equal(("skillup_point_light", "skillup_point_dark"), (skill.point_2_blood.sprite.name, skill.point_3_blood.sprite.name));

        // Port 0 picks a free port, and Connect must succeed so that F1 has a link to send over.
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        Assert.True(UINetManager.Instance.Connect("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port));
        // The peer closes after the client (finally below): a server that drops first logs the client out.
        using TcpClient peer = server.AcceptTcpClient();
        try
        {
            PlayerLoop.PressKey(KeyCode.F1);
            PlayerLoop.RunFrame();
            // The client's frame is read straight off the peer socket. The header must carry the
            // GM command id, and the body, read as GameMangerCommand, holds gm.len bytes of UTF-8
            // text.
            byte[] body = NetManager.ReadFrame(peer.GetStream(), out ProtoHeader header);
            var gm = (GameMangerCommand)ProtoManager.BytesToStruct(body, 0, typeof(GameMangerCommand));
            Assert.Equal((ProtoDef.GMCommand, "-performance 3 0"), ((int)header.protoId, Encoding.UTF8.GetString(gm.cmd, 0, gm.len)));
        }
        finally
        {
            UINetManager.Instance.Close();
            server.Stop();
        }
    }

    [Fact]
    public void ProgressMakesPrepAndFreezeItems()
    {
        // GameProgressWidgets reacts to CurGameProgressAck, and Post pumps the loop, so the prep
        // item exists as soon as Post returns.
        var watcher = new GameObject("Stage").AddComponent<GameProgressWidgets>();
        m_made.Add(watcher.gameObject);
        PlayerLoop.RunFrame();
        Post(ProtoDef.CurGameProgressAck, new CurrentProgress { curProgress = 3 });
        Transform prep = m_factory.panel_1.Find("GamePrepItem(Clone)");
        Assert.NotNull(prep);

        Post(ProtoDef.CurGameProgressAck, new CurrentProgress { curProgress = 4 });
        // Progress 4 ends the prep item within 31 frames and shows the freeze item, which is gone
        // after 170 more frames.
        PlayerLoop.RunFrames(31);
        // A destroyed Unity object compares equal to null, so == null is used; Assert.Null would
        // still see the C# reference.
        Assert.True(prep == null);
        var freeze = watcher.GetComponentInChildren<FreezeItem>();
        Assert.Equal("freeze_4", freeze.img.sprite.name);
        PlayerLoop.RunFrames(170);
        Assert.True(freeze == null);
    }

    [Fact]
    public void ResultBadgeThenValidatePanelUntilStageEnds()
    {
        var watcher = new GameObject("Stage").AddComponent<GameProgressWidgets>();
        m_made.Add(watcher.gameObject);
        PlayerLoop.RunFrame();
        m_data.GameProgressStatus = 6;
        // The client is red and WinTeamID is 2, so the blue-win animation shows the defeated
        // sprite.
        m_data.WinTeamID = 2;
        m_data.ResultInfo.durationTime = 125;
        Post(ProtoDef.CurGameProgressAck, new CurrentProgress { curProgress = 6 });
        PlayerLoop.RunFrame();
        Assert.Equal("validate_defeated", GameObject.Find("AnimationBlueWin(Clone)").GetComponent<ValidateAnimation>().image.sprite.name);

        // After 60 frames the animation is gone, and the result panel on panel_2 shows 125 seconds
        // as "2:05"; leaving status 6 destroys that panel.
        PlayerLoop.RunFrames(60);
        Assert.Null(GameObject.Find("AnimationBlueWin(Clone)"));
        var panel = m_factory.panel_2.Find("ValidateItem(Clone)").GetComponent<ValidatePanel>();
        Assert.Equal("2:05", panel.time.text);
        m_data.GameProgressStatus = 5;
        PlayerLoop.RunFrame();
        Assert.True(panel == null);
    }

    // GameProgressWidgets on BattlePanel, as the player's scene has it; its Start makes the settings panel.
    private Transform Scene()
    {
        // Adds the widget set to the scene's BattlePanel and runs a frame so its Start has run.
        Transform battle = GameObject.Find("BattlePanel").transform;
        m_made.Add(battle.gameObject.AddComponent<GameProgressWidgets>());
        PlayerLoop.RunFrame();
        return battle;
    }

    [Fact]
    public void HudIsMadeAtLoginOnceAndDestroyedAtLogout()
    {
        // While logged out only the settings panel exists. Logging in builds the HUD, logging out
        // empties BattlePanel and removes the message center, and a second login builds one
        // TopRoundItem, not two.
        m_data.LoginStatus = 0;
        Transform battle = Scene();
        Assert.NotNull(m_factory.panel_2.Find("SettingPanel(Clone)"));
        Assert.Null(battle.Find("TopRoundItem(Clone)"));

        m_data.LoginStatus = 1;
        PlayerLoop.RunFrame();
        Assert.NotNull(battle.Find("TopRoundItem(Clone)"));
        Assert.NotNull(m_factory.panel_1.Find("MessageCenter(Clone)"));
        m_data.LoginStatus = 0;
        PlayerLoop.RunFrame();
        Assert.Equal(0, battle.childCount);
        Assert.Null(m_factory.panel_1.Find("MessageCenter(Clone)"));
        m_data.LoginStatus = 1;
        PlayerLoop.RunFrames(2);
        Assert.Single(battle.GetComponentsInChildren<TopRoundItem>());
    }

    [Fact]
    public void OperatorWidgetsAreMadeOnlyForTheirRobot()
    {
        // Each character of the expected string is 1 where the matching widget in own exists:
        // Unmanned makes only the first and Engineer the last three. StandSupplyItem2021 is made
        // for every type.
        string[] own = { "AirplaneStatusbarItem(Clone)", "HeroSupplyItem2021(Clone)", "ReleaseMiner(Clone)", "IROStatusPrefab(Clone)", "ExchangeItem2023(Clone)" };
        m_data.LoginStatus = 0;
        Transform battle = Scene();
        foreach (var (type, made) in new[] { (RobotType.Unmanned, "10000"), (RobotType.Hero, "01000"), (RobotType.Engineer, "00111"), (RobotType.Villain, "00000") })
        {
            m_data.rdata.robotType = (int)type;
            m_data.LoginStatus = 1;
            PlayerLoop.RunFrame();
            Assert.Equal(made, string.Concat(own.Select(n => battle.Find(n) == null ? "0" : "1")));
            Assert.NotNull(battle.Find("StandSupplyItem2021(Clone)"));
            // Logging out between types clears the HUD, so each login builds for the new
            // robotType.
            m_data.LoginStatus = 0;
            PlayerLoop.RunFrame();
        }
    }

    [Fact]
    public void TabPanelShowsWhileTabIsHeldWithItsRowsBuiltAnew()
    {
        // The tab starts inactive. Holding Tab shows it with rows for the connected robots 1 and
        // 3, and releasing Tab hides it.
        m_data.GameProgressStatus = 5;
        Robot(1, 2, 300, 400);
        Scene();
        var tab = m_factory.panel_1.Find("TabItem(Clone)").GetComponent<TabItem>();
        Assert.False(tab.gameObject.activeSelf);

        PlayerLoop.HoldKey(KeyCode.Tab, true);
        PlayerLoop.RunFrame();
        Assert.True(tab.gameObject.activeSelf);
        Assert.Equal(2, tab.red_robotGrid.childCount);
        PlayerLoop.HoldKey(KeyCode.Tab, false);
        PlayerLoop.RunFrame();
        Assert.False(tab.gameObject.activeSelf);

        // Robot 4 joins while the tab is hidden, and the next hold rebuilds the rows, giving 3.
        Robot(4, 1, 100, 200);
        PlayerLoop.HoldKey(KeyCode.Tab, true);
        PlayerLoop.RunFrames(2);
        PlayerLoop.HoldKey(KeyCode.Tab, false);
        Assert.Equal(3, tab.red_robotGrid.childCount);
    }

    [Fact]
    public void RemoteExchangeBeforeTabIsFirstHeldIsCounted()
    {
        Scene();
        // The exchange arrives before the tab is first shown, yet blue's count already reads 1.
        ThreadPool.MainLoop.SendEvent(new ExchangeResultNotifyEvent { robotid = 104, exchangeItem = 4, result = 1 });
        PlayerLoop.HoldKey(KeyCode.Tab, true);
        PlayerLoop.RunFrames(2);
        PlayerLoop.HoldKey(KeyCode.Tab, false);
        var tab = m_factory.panel_1.Find("TabItem(Clone)");
        Assert.Equal("1", At<Text>(tab, "ExchangeCount/Blue/RemotExchangeTip(Clone)/Count").text);
    }

    [Fact]
    public void PKeyHidesAndShowsTheSettingPanel()
    {
        m_data.LoginStatus = 0;
        Scene();
        GameObject panel = m_factory.panel_2.Find("SettingPanel(Clone)").gameObject;
        // Each press of P toggles the settings panel.
        PlayerLoop.PressKey(KeyCode.P);
        PlayerLoop.RunFrame();
        Assert.False(panel.activeSelf);
        PlayerLoop.PressKey(KeyCode.P);
        PlayerLoop.RunFrame();
        Assert.True(panel.activeSelf);
    }

    [Fact]
    public void TimedBehavioursEndOnTime()
    {
        var g = new GameObject("Timed");
        m_made.Add(g);
        var hide = new GameObject("Hide").AddComponent<CountDownHide>();
        // The hide and destroy timers, PanelLastTime's latetime and the fade are all set up here.
        // After 9 frames none has finished and the fade alpha lies between 0.6 and 0.75; after 10
        // more, all have finished.
        hide.tick = 0.5f;
        hide.transform.SetParent(g.transform);
        var doomed = new GameObject("Doomed").AddComponent<CountDownDestory>();
        doomed.tick = 0.5f;
        doomed.transform.SetParent(g.transform);
        // PanelLastTime is internal to the game assembly.
        Component last = g.AddComponent(typeof(CountDownHide).Assembly.GetType("PanelLastTime"));
        last.GetType().GetField("latetime").SetValue(last, 0.5f);
        Func<bool> canDestroy = () => (bool)last.GetType().GetMethod("CanbeDestroy").Invoke(last, null);
        // RMUTCResult lives while the status is 6 and is destroyed once the status changes to 5.
        m_data.GameProgressStatus = 6;
        var result = new GameObject("Result").AddComponent<RMUTCResult>();
        result.transform.SetParent(g.transform);
        var fade = g.AddComponent<Image>();
        var alpha = g.AddComponent<TransAlpha>();
        alpha.speed = 100;
        PlayerLoop.RunFrame();
        alpha.StartByOne();

        PlayerLoop.RunFrames(9);
        Assert.True(hide.gameObject.activeSelf && doomed != null && !canDestroy() && result != null);
        Assert.InRange(fade.color.a, 0.6f, 0.75f);
        PlayerLoop.RunFrames(10);
        Assert.True(!hide.gameObject.activeSelf && doomed == null && canDestroy());
        m_data.GameProgressStatus = 5;
        PlayerLoop.RunFrame();
        Assert.True(result == null);
    }
}
