/*
 * Tests the operator action widgets and the settings panel that UIWidgetFactory builds under the
 * BattlePanel of a shared "Canvas", with a loopback TcpListener acting as the server. The
 * constructor builds the canvas when it is absent and adds a SpriteManager and a fresh
 * CustomUICanvas. It then starts the listener on a free port, points ConfigManager at it, connects
 * UINetManager, accepts that connection and syncs a logged-in robot 3 of team 0 into
 * ClientDataManager. Each test builds a widget with Make, then drives it with keys, clicks, synced
 * JSON or posted events, and reads what the client sent back with Sent or Gm. Dispose destroys
 * what was made, closes the connection, resets the shared login and progress fields and deletes
 * Login.bin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Assets._scripts.Proto;
using Newtonsoft.Json;
using Proto;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestLoop;

/// <summary>
/// The tests share singletons (ClientDataManager, ConfigManager, UINetManager) and a Canvas found
/// by name, so this collection never runs in parallel with another, which could otherwise overwrite
/// that state mid-test.
/// </summary>
[CollectionDefinition("Actions", DisableParallelization = true)]
public class ActionsCollection { }

/// <summary>
/// The operator actions and settings panels, made by UIWidgetFactory, fed as the sync proto fills
/// ClientDataManager, driven by keys and clicks; a loopback listener plays the server.
/// </summary>
[Collection("Actions")]
public class ActionTests : IDisposable
{
    /// <summary>
    /// Port 0 has the OS pick a free port; the constructor reads the chosen port back from
    /// LocalEndpoint.
    /// </summary>
    private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
    private NetworkStream m_server;
    /// <summary>
    /// This is the process-wide instance, so any field a test changes must be reset in Dispose or
    /// by the test itself, or the next test inherits it.
    /// </summary>
    private readonly ClientDataManager m_data = ClientDataManager.Instance;
    private readonly List<GameObject> m_made = new List<GameObject>();
    private readonly Transform m_panel;
    private readonly GameObject m_customUI;

    public ActionTests()
    {
        // The Canvas is built only when none exists, so it outlives each test; only the widgets in
        // m_made and the CustomUICanvas are destroyed per test.
        if (GameObject.Find("Canvas") == null)
        {
            var canvas = new GameObject("Canvas");
            foreach (var n in new[] { "BattlePanel", "Panel_0", "Panel_1", "Panel_2" })
                new GameObject(n).transform.SetParent(canvas.transform, false);
        }
        if (SpriteManager.Instance == null) new GameObject("Sprites").AddComponent<SpriteManager>();
        m_panel = GameObject.Find("Canvas").transform.Find("BattlePanel");
        m_customUI = new GameObject("CustomUICanvas");
        m_customUI.transform.SetParent(m_panel.parent, false);
        m_customUI.AddComponent<CustomUICtl>();
        m_listener.Start();
        ConfigManager.Instance.serverIP = "127.0.0.1";
        ConfigManager.Instance.serverPort = ((IPEndPoint)m_listener.LocalEndpoint).Port;
        // Connect must come before Accept: AcceptTcpClient blocks until a client arrives, so the
        // reverse order would hang.
        UINetManager.Instance.Connect("127.0.0.1", ConfigManager.Instance.serverPort);
        Accept();
        // Newtonsoft accepts the single quotes, and PopulateObject writes only the properties
        // named in the JSON, so later Sync calls in tests change just the fields they list.
        Sync("{'LoginStatus':1,'ClientTeamID':0,'robotID':3,'GameProgressStatus':5,'teamInfos':[{'coinNum':800}]," +
             "'robotsData':{'3':{'robotType':1,'curHP':200,'robotStatus':{'connState':true,'joinState':true,'survivalState':true}}}}");
    }

    public void Dispose()
    {
        // Made widgets are removed with DestroyNow before the custom canvas and the connection, so
        // the next test's constructor starts without them.
        m_made.ForEach(PlayerLoop.DestroyNow);
        PlayerLoop.DestroyNow(m_customUI);
        UINetManager.Instance.Close();
        m_listener.Stop();
        m_data.LoginStatus = 0;
        m_data.GameProgressStatus = 0;
        // File.Delete does not throw when the file is absent, so this holds for tests that never
        // wrote Login.bin.
        File.Delete("./Login.bin");
    }

    private void Accept()
    {
        m_server = m_listener.AcceptTcpClient().GetStream();
        // The 5000 ms read timeout makes a read that gets no data throw instead of blocking, so
        // Sent cannot wait forever for a proto the client never sends.
        m_server.ReadTimeout = 5000;
    }

    private void Sync(string json) => JsonConvert.PopulateObject(json, m_data);

    private GameObject Make(Func<UIWidgetFactory, Transform, GameObject> create)
    {
        GameObject g = create(UIWidgetFactory.Instance, m_panel);
        m_made.Add(g);
        // Two frames run before the widget is returned, so whatever it does on its first frames
        // has taken effect before the test asserts.
        Frames(2);
        return g;
    }

    private static void Key(KeyCode key)
    {
        PlayerLoop.PressKey(key);
        Frames(1);
    }

    /// <summary>
    /// Builds the path from the scene root, e.g. "Canvas/BattlePanel/&lt;widget&gt;/Check/BtnOK",
    /// which is the form the PlayerLoop Click, Hover, Exit, SetSlider and Drop calls take.
    /// </summary>
    private static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    private static GameObject Find(GameObject g, string path) => g.transform.Find(path).gameObject;
    private static string Text(GameObject g, string path) => Find(g, path).GetComponent<Text>().text;
    /// <summary>
    /// Fails the test unless PlayerLoop.Click returns null; compare the NotNull check where a click
    /// is expected not to go through.
    /// </summary>
    private static void Click(GameObject g, string path) => Assert.Null(PlayerLoop.Click(PathOf(g.transform.Find(path))));
    /// <summary>
    /// Steps(g, "Buttons/Add", 5, 10) reads the interactable flag of Buttons/Add5 and
    /// Buttons/Add10, in the order given.
    /// </summary>
    private static bool[] Steps(GameObject g, string path, params int[] n) =>
        n.Select(i => Find(g, path + i).GetComponent<Button>().interactable).ToArray();

    /// <summary>The next proto the client sent with this id (others skipped).</summary>
    private object Sent(int id)
    {
        // Frames whose id differs are read and dropped; if the wanted id never comes, the loop
        // stops only when the read times out.
        while (true)
        {
            ProtoHeader header;
            byte[] body = NetManager.ReadFrame(m_server, out header);
            RecvProtoEvent ev = NetManager.Decode(header, body);
            if (ev.id == id) return ev.proto;
        }
    }

    /// <summary>
    /// The cmd bytes are decoded as UTF-8 and trailing zero bytes trimmed, so a padded buffer
    /// holding "-drop 2" compares equal to "-drop 2".
    /// </summary>
    private string Gm() => Encoding.UTF8.GetString(((GameMangerCommand)Sent(ProtoDef.GMCommand)).cmd).TrimEnd('\0');

    [Fact]
    public void CallHelpHOpensConfirmYSendsCallAndNoCallsLeftShowsWhy()
    {
        // countleft 1 allows exactly one call; the later sync to 0 checks the refusal path.
        Sync("{'redAirplaneStatus':{'countleft':1,'cdleft':0,'curshoottime':0,'cooling':0,'isFire':0,'cfrefreshcost':0}}");
        GameObject g = Make((f, p) => f.CreateAirplaneStatusbar(p));
        Key(KeyCode.H);
        Assert.True(Find(g, "Check").activeSelf);
        Key(KeyCode.Y);
        Assert.Equal("-callairplane 3", Gm());
        Assert.False(Find(g, "Check").activeSelf);

        Sync("{'redAirplaneStatus':{'countleft':0}}");
        Frames(80);
        Key(KeyCode.H);
        Assert.False(Find(g, "Check").activeSelf);
        Assert.Equal("空中支援机会已耗尽", Text(g, "Tip/tip"));
    }

    [Fact]
    public void HeroAddBulletsEnablesStepsByStockAndConfirmSendsOrder()
    {
        // With 35 big bullets buyable, steps 5, 10, 20 and 30 fit and 50 and 100 do not, which the
        // expected array mirrors.
        Sync("{'teamInfos':[{'coinNum':800,'BigBulletCanBuyNum':35,'BigBulletQuotaNum':10}]}");
        GameObject g = Make((f, p) => f.CreateSupplyHeroItem(p));
        Assert.Equal(new[] { true, true, true, true, false, false }, Steps(g, "Buttons/Add", 5, 10, 20, 30, 50, 100));
        Click(g, "Buttons/Add20");
        Assert.Equal("此次兑换将消耗300金币", Text(g, "Check/Tip"));
        Click(g, "Check/BtnOK");
        // 3 is the robotID synced in the constructor and 20 the step that was clicked.
        Assert.Equal("-addbigbullet 254 3 20", Gm());
    }

    [Fact]
    public void VirtualSupplyConfirmSendsOrderAndFailedExchangeBlocksForTwoSeconds()
    {
        Sync("{'teamInfos':[{'coinNum':800,'SmallBulletCanBuyNum':180}],'robotsData':{'3':{'robotModule':{'smallShooterDetect':[true,false]}}}}");
        GameObject g = Make((f, p) => f.CreateSupplyItem(p));
        Click(g, "VirtualSupply/Buttons/Add100");
        Click(g, "VirtualSupply/Check/BtnOK");
        Assert.Equal("-addsmallbullet 254 3 100", Gm());

        // The failure event is posted to the main loop, and one frame is run so it is handled
        // before the message label is read.
        ThreadPool.MainLoop.PostEvent(new ExchangeResultNotifyEvent { robotid = 3, exchangeItem = (int)ExchangeType.SmallBullet_Gold, result = (int)ExchangeResult.Unknown });
        Frames(1);
        Assert.Equal(LanguageManager.GetString("ReloadingPanel_ExchangeFail"), Text(g, "VirtualSupply/Message/Label"));
        Assert.Equal(new[] { false, false }, Steps(g, "VirtualSupply/Buttons/Add", 50, 150));
        Frames(62);
        // Once the block lifts, the steps follow stock again: 50 and 150 fit within the 180
        // buyable, 200 does not.
        Assert.Equal(new[] { true, true, false }, Steps(g, "VirtualSupply/Buttons/Add", 50, 150, 200));
    }

    [Fact]
    public void SupplyStationsShowTheirEffectsAndModeButtonsLightOnHover()
    {
        // Station 1 is idle with robot 3 on its RFID, while station 2 is busy with robot 4; the
        // Left and Right states follow stations 1 and 2.
        Sync("{'supplyStatus':{'1':{'supplyId':1,'state':0,'readyBox':2,'usableBullets':150,'rfid_robotIdArr':[3]}," +
             "'2':{'supplyId':2,'state':1,'readyBox':1,'usableBullets':150,'rfid_robotIdArr':[4]}}}");
        GameObject g = Make((f, p) => f.CreateSupplyItem(p));
        Assert.Equal("可用", Text(g, "Left/State"));
        Assert.Equal("队友占用", Text(g, "Right/State"));
        Assert.Equal("150", Text(g, "Middle/Bullets"));
        string mode = PathOf(g.transform.Find("Middle/LeftMode"));
        // Hover and Exit, like Click, return null when they reach the target; the sprite name is
        // checked after each to see the swap.
        Assert.Null(PlayerLoop.Hover(mode));
        Assert.Equal("supply_leftmode_light", Find(g, "Middle/LeftMode").GetComponent<Image>().sprite.name);
        Assert.Null(PlayerLoop.Exit(mode));
        Assert.Equal("supply_leftmode_dark", Find(g, "Middle/LeftMode").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void ReleaseMinerDropsOre2ThenOre4ThenIsUsedUp()
    {
        GameObject g = Make((f, p) => f.CreateGripperItem(p));
        Key(KeyCode.U);
        Key(KeyCode.Y);
        Assert.Equal("-drop 2", Gm());
        Frames(4);
        Key(KeyCode.U);
        Key(KeyCode.Y);
        Assert.Equal("-drop 4", Gm());
        Frames(4);
        Key(KeyCode.U);
        Assert.False(Find(g, "Check").activeSelf);
        Assert.Equal("释放次数耗尽", Text(g, "Tip/tip"));
    }

    [Fact]
    public void ExchangeHOpensDifficultyChoiceAndConfirmStartsExchange()
    {
        Sync("{'exchange_pro_data':[{'state':0,'coins_exchange':0}]}");
        GameObject g = Make((f, p) => f.CreateExchangeItem(p));
        Assert.Equal("按\"H\"选择兑换难度", Text(g, "p1/label"));
        // Before H is pressed, the difficulty button is expected to refuse the click, so a
        // non-null result is asserted here.
        Assert.NotNull(PlayerLoop.Click(PathOf(g.transform.Find("Difficulty/Button"))));
        Key(KeyCode.H);
        Click(g, "Difficulty/panel/grid/difficulty2");
        Click(g, "Difficulty/Button");
        // The last argument, 2, matches the difficulty2 entry that was clicked.
        Assert.Equal("-exchangeproaction 13 1 2", Gm());
    }

    [Fact]
    public void ExchangeFollowsServerStatesAndOperatorSteps()
    {
        // State 2 with level 2 should show page p4; the later syncs move the state to 3 and then
        // set the RFID and IR flags, each followed by a frame so the widget re-reads them.
        Sync("{'exchange_pro_data':[{'state':2,'exchange_level':2,'mineral_rfid_state':0,'IrState':0}]}");
        GameObject g = Make((f, p) => f.CreateExchangeItem(p));
        Assert.True(Find(g, "p4").activeSelf);
        Assert.Equal("前往清矿点", Text(g, "p4/movetip"));
        Sync("{'exchange_pro_data':[{'state':3}]}");
        Frames(1);
        Assert.True(Find(g, "p3").activeSelf);
        Key(KeyCode.L);
        Frames(1);
        Assert.True(Find(g, "p2").activeSelf);
        Key(KeyCode.N);
        Assert.True(Find(g, "p3").activeSelf);
        Sync("{'exchange_pro_data':[{'mineral_rfid_state':1,'IrState':1}]}");
        Frames(1);
        Assert.Equal("bg_green", Find(g, "p3/Confirm").GetComponent<Image>().sprite.name);
        Key(KeyCode.Y);
        Assert.Equal("-exchangeproaction 13 3 0", Gm());
    }

    [Fact]
    public void MineralExchangeShowsResultAndFloatsBadgeForTheTeam()
    {
        Sync("{'exchange_pro_data':[{'state':0}]}");
        GameObject g = Make((f, p) => f.CreateExchangeItem(p));
        // teamId 0 is the client's own team from the constructor sync, so the badge is expected on
        // the left only, with value 400 shown as "+400".
        Post(ProtoDef.MineralExchangeNotify, new MineralExchangeNotify { teamId = 0, mineralType = 1, level = 2, value = 400 });
        Frames(1);
        Assert.Equal("二级金矿石兑换成功", Text(g, "p5/label1"));
        Assert.True(Find(g, "MineAnimation/LeftMine").activeSelf);
        Assert.False(Find(g, "MineAnimation/RightMine").activeSelf);
        Assert.Equal("+400", Text(g, "MineAnimation/LeftMine/coin"));
        Frames(80);
        Assert.False(Find(g, "MineAnimation/LeftMine").activeSelf);
        Assert.True(Find(g, "p1").activeSelf);
    }

    /// <summary>
    /// One PerformanceTypeData per name, in the order given, each name Base64-encoded with
    /// UserIDConvertor as the client expects to read it.
    /// </summary>
    private static S2C_性能体系_Notify_数据 Performance(params string[] types) => new S2C_性能体系_Notify_数据
    {
        clientid = 3,
        data = types.Select(t => new PerformanceTypeData { 性能类型 = UserIDConvertor.GetBase64FromStr(t) }).ToArray(),
    };

    private Dropdown PerformancePanel(out GameObject g, int progress)
    {
        // The caller picks the game progress; robotType 1 with hasExShooter false is what leaves
        // Shoot2Op non-interactable later.
        Sync("{'GameProgressStatus':" + progress + ",'robotsData':{'3':{'robotType':1,'robotModule':{'hasExShooter':false}}}}");
        g = Make((f, p) => f.CreateSettingPanel(p));
        Post(ProtoDef.S2C_性能体系_Notify_数据, Performance("血量优先", "初始设置", "初始设置"));
        Frames(1);
        return Find(g, "Performance/ChassisOp").GetComponent<Dropdown>();
    }

    [Fact]
    public void PerformanceChoiceSendsRequestWithBase64Text()
    {
        // At progress 3 the chassis dropdown offers five options, and the first posted type sits
        // at index 1.
        Dropdown chassis = PerformancePanel(out GameObject g, 3);
        Assert.Equal(1, chassis.value);
        Assert.Equal(5, chassis.options.Count);
        // Drop picks option 2; the request is read back and its Base64 fields are decoded with
        // UserIDConvertor.
        Assert.Null(PlayerLoop.Drop(PathOf(chassis.transform), 2));
        var req = (C2S_性能体系_Req_设置性能类型)Sent(ProtoDef.C2S_性能体系_Req_设置底盘类型);
        Assert.Equal(3, req.clientid);
        Assert.Equal("功率优先", UserIDConvertor.GetGB2312FromBase64(req.性能类型));
        Assert.Equal("步兵", UserIDConvertor.GetGB2312FromBase64(req.目标类型));
        // Logged out and in again, the choices come back from the robot's data; no extra shooter, no Shoot2.
        m_data.LoginStatus = 0;
        Frames(1);
        m_data.LoginStatus = 1;
        Frames(1);
        Assert.Equal((5, 1, true), (chassis.options.Count, chassis.value, chassis.interactable));
        Assert.False(Find(g, "Performance/Shoot2Op").GetComponent<Dropdown>().interactable);
    }

    [Fact]
    public void Stage5LocksChosenPerformanceAndOptionsGreyWhenAutoOrDead()
    {
        Dropdown chassis = PerformancePanel(out GameObject g, 3);
        // Progress 5 cuts the chassis list down to the chosen type and locks the dropdown.
        Post(ProtoDef.CurGameProgressAck, new CurrentProgress { curProgress = 5 });
        Frames(1);
        Assert.Equal(new[] { "血量优先" }, chassis.options.Select(o => o.text));
        Assert.False(chassis.interactable);

        Click(g, "Performance/Shoot1Op");
        Frames(1);
        // GetComponentsInChildren without true skips inactive objects, so the template toggle
        // hidden once the list is built is left out and only the five option items remain.
        Toggle[] items = Find(g, "Performance/Shoot1Op/Dropdown List").GetComponentsInChildren<Toggle>();
        Assert.Equal(new[] { true, true, true, true, false }, items.Select(t => t.interactable));
        m_data.rdata.curHP = 0;
        Frames(1);
        // HP is restored without running another frame, so the check still sees the state computed
        // while HP was 0, and the next test does not inherit a dead robot.
        m_data.rdata.curHP = 200;
        Assert.All(items, t => Assert.False(t.interactable));
    }

    [Fact]
    public void SettingPanelUiSetsCrosshairAndHidesAndClearsCustomCanvas()
    {
        // Starting from false makes choosing Show an observable change.
        m_data.setGunSight = false;
        GameObject g = Make((f, p) => f.CreateSettingPanel(p));
        Click(g, "UI/Cross");
        Assert.True(Find(g, "UI/CrossPop/Hide/Check").activeSelf);
        Click(g, "UI/CrossPop/Show");
        Assert.True(m_data.setGunSight);
        Assert.False(Find(g, "UI/CrossPop").activeSelf);

        // The child is added directly so the test can see Clear remove it; one frame is run before
        // the count is checked.
        new GameObject("a").transform.SetParent(m_customUI.transform, false);
        Click(g, "UI/Clear");
        Frames(1);
        Assert.Equal(0, m_customUI.transform.childCount);
        Click(g, "UI/Hide");
        Assert.False(m_customUI.activeSelf);
        Assert.Equal(LanguageManager.GetString("SitePanel_Display"), Text(g, "UI/Hide/Text"));
    }

    [Fact]
    public void SettingSlidersStoreSensitivityAndVolumes()
    {
        GameObject g = Make((f, p) => f.CreateSettingPanel(p));
        // SetSlider also returns null on success; the three values are then read from DataManager
        // and from the value label.
        Assert.Null(PlayerLoop.SetSlider(PathOf(g.transform.Find("Sensitive/Slider")), 7));
        Assert.Null(PlayerLoop.SetSlider(PathOf(g.transform.Find("Volume/Slider")), 30));
        Assert.Null(PlayerLoop.SetSlider(PathOf(g.transform.Find("BgVolume/Slider")), 20));
        Assert.Equal(new[] { 7, 30, 20 }, new[] { DataManager.Instance.MouseSensitive, DataManager.Instance.currentVolume, DataManager.Instance.currentBGVolume });
        Assert.Equal("7", Text(g, "Sensitive/Value"));
    }

    [Fact]
    public void LoginPanelLogsInWithSavedSeatAndLocksIt()
    {
        // Login.bin holds the single seat byte 103, which the panel shows as its seat label and
        // sends back as seat 103 with name BLUE3.
        File.WriteAllBytes("./Login.bin", new byte[] { 103 });
        m_data.LoginStatus = 0;
        GameObject g = Make((f, p) => f.CreateSettingPanel(p));
        Assert.Equal("蓝方步兵3", Text(g, "Login/Seat/Label"));
        Click(g, "Login/Button");
        // Clicking Login makes the client connect again, so the new connection is accepted and
        // Sent reads from it.
        Accept();
        var req = (ClientLoginReq)Sent(ProtoDef.LoginClientReq);
        Assert.Equal((103, "BLUE3"), (req.seat, req.name));
        byte[] ack = ProtoManager.StructToBytes(new ClientLoginAck { result = (int)enumLoginRep.Succeed, robotId = 103, teamId = 1 });
        NetManager.WriteFrame(m_server, ProtoDef.LoginClientAck, ack, ack.Length);
        // The ack is handled asynchronously, so the test polls up to 100 times, sleeping 10 ms and
        // running a frame each time, about one second in all.
        for (int i = 0; i < 100 && !Find(g, "Login/Success").activeSelf; i++)
        {
            System.Threading.Thread.Sleep(10);
            Frames(1);
        }
        Assert.True(Find(g, "Login/Success").activeSelf);
        Assert.False(Find(g, "Login/Seat").GetComponent<Dropdown>().enabled);
        Assert.Equal(LanguageManager.GetString("Button_Logout"), Text(g, "Login/Button/Text"));
        // The successful login changed the shared robot and team ids; they are put back here
        // because Dispose resets only LoginStatus and GameProgressStatus.
        m_data.robotID = 3;
        m_data.ClientTeamID = 0;
    }
}
