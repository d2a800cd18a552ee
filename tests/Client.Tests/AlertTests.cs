/*
 * Drives the client's in-game alert widgets end to end: protos are posted onto the main event
 * loop, frames are run, and each test reads what the message center, battle feed, tips, rune tab
 * and overview map show or send. AlertScene builds the canvas panels once and keeps one
 * MessageListener alive for the whole class. Each AlertTests instance sets the shared
 * ClientDataManager to a logged-in red client, captures Debuger log lines and makes a fresh
 * message center. Widgets made through Make are destroyed in Dispose, along with anything the
 * posts spawned on panel_0. The map tests read what the client sends from a loopback TcpListener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Assets._scripts.Proto;
using MessageEventDefine;
using model;
using rv;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestLoop;

/// <summary>
/// Tests in this collection never run in parallel, since they share the singletons, the scene and
/// the static event loops.
/// </summary>
[CollectionDefinition("Alerts", DisableParallelization = true)]
public class AlertsCollection { }

/// <summary>
/// The scene parts the alerts need (made when no earlier test left them) and the MessageListener of
/// the GameManager object, kept for the whole class because its handler stays on MainLoop.
/// </summary>
public class AlertScene : IDisposable
{
    public readonly MessageListener listener;

    /// <summary>
    /// Reuses a Canvas left by an earlier test class; otherwise it builds one with the four empty
    /// panels that the factory and the widgets look up by name.
    /// </summary>
    public AlertScene()
    {
        GameObject canvas = GameObject.Find("Canvas");
        if (canvas == null)
        {
            canvas = new GameObject("Canvas");
            foreach (var n in new[] { "BattlePanel", "Panel_0", "Panel_1", "Panel_2" })
                new GameObject(n).transform.SetParent(canvas.transform, false);
        }
        // The factory keeps the panels it found first; point it at the live ones.
        UIWidgetFactory.Instance.panel_0 = canvas.transform.Find("Panel_0");
        UIWidgetFactory.Instance.panel_1 = canvas.transform.Find("Panel_1");
        // SpriteManager and a main camera are made only when the scene lacks them, so later
        // fixtures find them and skip creation.
        if (SpriteManager.Instance == null) new GameObject("Sprites").AddComponent<SpriteManager>();
        if (Camera.main == null) new GameObject("Main Camera").AddComponent<Camera>();
        // A new GameManager object is made for each fixture, and one frame is run so its startup
        // code runs before any test posts.
        listener = new GameObject("GameManager").AddComponent<MessageListener>();
        PlayerLoop.RunFrame();
    }

    /// <summary>
    /// Removes the listener object when the class finishes, so the next class starts with none.
    /// </summary>
    public void Dispose() => PlayerLoop.DestroyNow(listener.gameObject);
}

[Collection("Alerts")]
public class AlertTests : IClassFixture<AlertScene>, IDisposable
{
    private readonly AlertScene m_scene;
    private readonly ClientDataManager m_data = ClientDataManager.Instance;
    /// <summary>
    /// Widgets built through Make; Dispose destroys them.
    /// </summary>
    private readonly List<GameObject> m_made = new List<GameObject>();
    /// <summary>
    /// Every line sent through Debuger.LogOutput during one test; the alarm and missile checks
    /// search these entries.
    /// </summary>
    private readonly List<string> m_log = new List<string>();
    /// <summary>
    /// Read before the constructor replaces the sink, so Dispose can put the original log output
    /// back.
    /// </summary>
    private readonly Action<string> m_oldLog = Debuger.LogOutput;
    private readonly GameObject m_center;

    /// <summary>
    /// Sets the shared data to a logged-in red client on robot 3 during the action stage with its
    /// link down, so every test starts from the same state whatever the previous test left.
    /// </summary>
    public AlertTests(AlertScene scene)
    {
        m_scene = scene;
        m_data.LoginStatus = 1;
        m_data.GameProgressStatus = (int)GameStatusCode.Action;
        m_data.ClientTeamID = 0;
        m_data.robotID = 3;
        // Only FeedReportsModuleOfflineOnce sets this to true before it watches the module lines.
        m_data.rdata.robotStatus.connState = false;
        Debuger.LogOutput = m_log.Add;
        // Every test gets its own message center on panel_1, and Middle reads that center's
        // children.
        m_center = Make(f => f.CreateMessageCenter(f.panel_1));
    }

    /// <summary>
    /// Undoes the constructor and the map tests: restores the log sink, destroys the made widgets
    /// and whatever the posts spawned on panel_0 (tips, masks, rune items), and resets the login,
    /// map and click fields.
    /// </summary>
    public void Dispose()
    {
        Debuger.LogOutput = m_oldLog;
        m_made.ForEach(PlayerLoop.DestroyNow);
        // Children copies the child list first, so destroying entries while iterating skips none.
        foreach (Transform t in Children(UIWidgetFactory.Instance.panel_0)) PlayerLoop.DestroyNow(t.gameObject);
        m_data.LoginStatus = 0;
        DataManager.Instance.isMiddleMapShow = false;
        m_data.allowClick = true;
        m_data.clickTime = 0;
    }

    /// <summary>
    /// Runs one frame after creating the widget, so its startup code has run and it is listening
    /// before the test posts.
    /// </summary>
    private GameObject Make(Func<UIWidgetFactory, GameObject> create)
    {
        GameObject g = create(UIWidgetFactory.Instance);
        m_made.Add(g);
        Frames(1);
        return g;
    }

    /// <summary>
    /// Copies the children into a list, so callers may destroy them while walking it.
    /// </summary>
    private static List<Transform> Children(Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild).ToList();


    /// <summary>
    /// Builds a ShowMessage the way it is laid out on the wire. The comma-separated args are
    /// Base64-encoded, and that Base64 text is encoded as GB2312 bytes and copied into a
    /// zero-filled 256-byte buffer. Args whose encoding runs past 256 bytes would throw in CopyTo.
    /// team is 255 unless the test names one.
    /// </summary>
    private static ShowMessage Marquee(MarqueeType type, string args, byte team = 255)
    {
        var bytes = new byte[256];
        Encoding.GetEncoding("gb2312").GetBytes(UserIDConvertor.GetBase64FromStr(args)).CopyTo(bytes, 0);
        return new ShowMessage { teamid = team, msg_enum = (int)type, msg_params = bytes };
    }

    // The middle messages on screen, oldest first.
    private List<string> Middle() => Children(m_center.transform).Where(t => t.name == "MiddleMessage(Clone)")
        .Select(t => t.Find("Text").GetComponent<Text>().text).ToList();

    private static string Lang(string key) => LanguageManager.GetString(key);
    private static Transform Panel0(string name) => UIWidgetFactory.Instance.panel_0.Find(name);
    /// <summary>
    /// With no path the image is read from t itself; otherwise it is read from the child at that
    /// path.
    /// </summary>
    private static string Sprite(Transform t, string path = null) => (path == null ? t : t.Find(path)).GetComponent<Image>().sprite.name;

    [Fact]
    public void OwnBaseHitAlertsOncePerCoolDown()
    {
        // Red is the client's team, so only the red base hit raises an alert. The second identical
        // hit falls inside the cool-down, and the blue base hit adds nothing to the middle
        // messages.
        var hit = new HitNotify { robot_id = (byte)RobotCode.Red_Base };
        Post(ProtoDef.HitNotify, hit);
        Post(ProtoDef.HitNotify, hit);
        Post(ProtoDef.HitNotify, new HitNotify { robot_id = (byte)RobotCode.Blue_Base });
        Frames(1);
        Assert.Equal(new[] { Lang(StringCode.Message_RedBaseBehit) }, Middle());
        // The two red hits log the alarm sound only once.
        Assert.Single(m_log, l => l.Contains("7-1警报声"));
        // Waits MessageCD plus one second, counted in frames, so the next hit lands past the
        // cool-down.
        Frames((int)((NetControlCode.MessageCD + 1) / PlayerLoop.FrameTime));
        Post(ProtoDef.HitNotify, hit);
        Frames(1);
        // The screen still holds a single red-base banner, while the log now has a second alarm
        // line.
        Assert.Equal(new[] { Lang(StringCode.Message_RedBaseBehit) }, Middle());
        Assert.Equal(2, m_log.Count(l => l.Contains("7-1警报声")));
    }

    [Fact]
    public void MissileHitBannerShowsToEitherSide()
    {
        // As the blue client, a missile-type hit on the red outpost shows the blue-missile banner
        // with the blue sprite.
        m_data.ClientTeamID = 1;
        Post(ProtoDef.HitNotify, new HitNotify { robot_id = (byte)RobotCode.Red_Outpost, hit_type = (byte)RobotStatusCode.HIT_GUIDE_SKY });
        Frames(1);
        Assert.Equal(new[] { Lang(StringCode.MessageCenter_BlueMissileHitRedOutpost) }, Middle());
        Assert.Equal("middle_message_blue", Sprite(m_center.transform, "MiddleMessage(Clone)"));
        Assert.Contains(m_log, l => l.Contains("missile"));
    }

    [Fact]
    public void ShieldMessagesShowOncePerBit()
    {
        // checkTeamShield is private, so it is reached by reflection, with the robot id passed as
        // int and the bit field as byte.
        MethodInfo check = typeof(MessageListener).GetMethod("checkTeamShield", BindingFlags.Instance | BindingFlags.NonPublic);
        Action<RobotCode, byte> run = (id, bits) => check.Invoke(m_scene.listener, new object[] { (int)id, bits });
        m_data.robotsData[(int)RobotCode.Red_Base].buffSlots.Clear();
        var blue = m_data.robotsData[(int)RobotCode.Blue_Base].buffSlots;
        blue.Clear();
        blue.Add(new BuffSlot { buff_tid = (int)BUFF.BASE_DEFENSE_INIT });
        // Red's repeated call adds no second message. Blue's first call, made while its buff slot
        // is present, gives only the invincibility message. Once the slot is cleared the same bits
        // give the shield message once, and the last repeat adds nothing.
        run(RobotCode.Red_Base, 0x03);
        run(RobotCode.Red_Base, 0x03);
        run(RobotCode.Blue_Base, 0x0C);
        blue.Clear();
        run(RobotCode.Blue_Base, 0x0C);
        run(RobotCode.Blue_Base, 0x0C);
        Frames(1);
        Assert.Equal(new[] { StringCode.Message_RedBaseRemoveInvincibilityAndShiledLose, StringCode.Message_BlueBaseRemoveInvincibility,
            StringCode.Message_BlueBaseShiledLose }.Select(Lang), Middle());
    }

    /// <summary>
    /// Only active children count, so hidden entries in the feed are left out.
    /// </summary>
    private List<string> Lines(GameObject feed) => Children(feed.transform).Where(t => t.gameObject.activeSelf)
        .Select(t => t.GetComponent<Text>().text).ToList();

    [Fact]
    public void FeedShowsHandledProtoLine()
    {
        GameObject feed = Make(f => f.CreateBattleMessage(f.panel_0));
        // Of the two OpenSilo posts, one with the default team and one with team 1, only a single
        // line reaches the feed.
        Post(ProtoDef.ShowMessage, Marquee(MarqueeType.S0_OpenSilo, "1"));
        Post(ProtoDef.ShowMessage, Marquee(MarqueeType.S0_OpenSilo, "0", 1));
        Frames(1);
        Assert.Equal(new[] { "蓝方飞镖闸门开启" }, Lines(feed));
    }

    [Fact]
    public void FeedReportsModuleOfflineOnce()
    {
        GameObject feed = Make(f => f.CreateBattleMessage(f.panel_0));
        // With the link up and the power module down, the feed gets one offline line, and 30 more
        // frames add no repeat. Recovery then adds exactly one more line.
        m_data.rdata.robotStatus.connState = true;
        m_data.rdata.robotModule.powerModule = false;
        Frames(30);
        Assert.Equal(new[] { "机器人电源模块离线" }, Lines(feed));
        m_data.rdata.robotModule.powerModule = true;
        Frames(30);
        Assert.Equal(new[] { "机器人电源模块离线", "机器人电源模块恢复连接" }, Lines(feed));
    }

    [Fact]
    public void FeedKeepsLastFiveLines()
    {
        GameObject feed = Make(f => f.CreateBattleMessage(f.panel_0));
        // Robots 1 to 6 each post a resurgence. The feed keeps five lines, so robot 1's line is
        // dropped and robots 2 to 6 remain, oldest first.
        for (int i = 1; i <= 6; i++) Post(ProtoDef.RobotResurgenceNotify, new RobotResurgenceNotify { robotId = (byte)i });
        Frames(1);
        Assert.Equal(Enumerable.Range(2, 5).Select(i => $"我方{i}号机器人已复活"), Lines(feed));
        // Shown again, the panel starts empty.
        feed.SetActive(false);
        feed.SetActive(true);
        Post(ProtoDef.RobotResurgenceNotify, new RobotResurgenceNotify { robotId = 1 });
        Frames(1);
        Assert.Equal(new[] { "我方1号机器人已复活" }, Lines(feed));
    }

    [Fact]
    public void DartHitShowsTipToBothAndMaskToHitTeam()
    {
        // The client is blue. Per the expected texts, args "8,110" give a red dart tip over the
        // base together with the hit mask.
        m_data.ClientTeamID = 1;
        Make(f => f.CreateBattleMessage(f.panel_1));
        Post(ProtoDef.ShowMessage, Marquee(MarqueeType.beHitedByMissile, "8,110"));
        Frames(1);
        Transform tip = Panel0("MissileTip(Clone)");
        Assert.Equal("dart_middle_red", Sprite(tip));
        Assert.Equal("红方飞镖击中基地", tip.Find("Team").GetComponent<Text>().text + tip.Find("Tip").GetComponent<Text>().text);
        Assert.NotNull(Panel0("MissileHitMask(Clone)"));
        // The first tip is removed so that Panel0 finds the second one. The mask is left in place,
        // and the final check shows the second hit added no second mask.
        PlayerLoop.DestroyNow(tip.gameObject);
        Post(ProtoDef.ShowMessage, Marquee(MarqueeType.beHitedByMissile, "108,11"));
        Frames(1);
        Assert.Equal("飞镖击中前哨站", Panel0("MissileTip(Clone)").Find("Tip").GetComponent<Text>().text);
        Assert.Equal("dart_middle_blue", Sprite(Panel0("MissileTip(Clone)")));
        Assert.Single(Children(UIWidgetFactory.Instance.panel_0), t => t.name == "MissileHitMask(Clone)");
    }

    [Fact]
    public void DestroyedBannerSingleAndDouble()
    {
        // Robot 103 as a Villain and robot 1 as a Hero pick the avatars below. One id gives a
        // single-robot item; "103,1" puts robot 1 on the left, robot 103 on the right and uses the
        // left robot's red background.
        m_data.robotsData[103].robotType = (int)RobotType.Villain;
        m_data.robotsData[1].robotType = (int)RobotType.Hero;
        Post(ProtoDef.ShowMessage, Marquee(MarqueeType.S0_RobotDestroyed, "103"));
        Post(ProtoDef.ShowMessage, Marquee(MarqueeType.S0_RobotDestroyed, "103,1"));
        Frames(1);
        var items = Children(m_center.transform).Where(t => t.name == "RobotDeathItem(Clone)").ToList();
        // The id sprite shows the robot's number within its team, so 103 shows as id 3.
        Assert.Equal(new[] { "message_blue", "blue_message_infantry_dead", "blue_message_id_3" },
            new[] { null, "LeftAvatar", "LeftId" }.Select(p => Sprite(items[0], p)));
        Assert.True(items[0].gameObject.activeSelf);
        Assert.Equal(new[] { "message_red", "red_message_hero", "red_message_id_1", "blue_message_infantry_dead", "blue_message_id_3" },
            new[] { null, "LeftAvatar", "LeftId", "RightAvatar", "RightId" }.Select(p => Sprite(items[1], p)));
    }

    [Fact]
    public void RuneBannersBigAndSmall()
    {
        // The big rune with args starting 1 shows blue; the small rune with "0" shows red and
        // keeps its Tip3 hidden.
        Post(ProtoDef.ShowMessage, Marquee(MarqueeType.S0_BigRuneActivated, "1,35,50,25"));
        Post(ProtoDef.ShowMessage, Marquee(MarqueeType.S0_SmallRuneActivated, "0"));
        Frames(1);
        Transform big = Panel0("BigRuneItem(Clone)"), small = Panel0("SmallRuneItem(Clone)");
        Assert.Equal(new[] { "rune_blue_icon_big", "蓝方", string.Format(Lang("Rune_RuneBuffTip"), 150, 25) },
            new[] { Sprite(big), big.Find("Team").GetComponent<Text>().text, big.Find("Tip2").GetComponent<Text>().text });
        Assert.Equal(new[] { "rune_red_icon_big", "红方", "激活小能量机关" },
            new[] { Sprite(small), small.Find("Team").GetComponent<Text>().text, small.Find("Tip1").GetComponent<Text>().text });
        Assert.False(small.Find("Tip3").gameObject.activeSelf);
    }

    [Fact]
    public void UnknownKindWithTextLeavesScreenAsItWas()
    {
        // Error output is captured and the whole screen is printed before and after the post, so
        // the unknown kind 99 must neither log an error nor change anything shown.
        var errors = new List<string>();
        Action<string> old = Debuger.ErrorOutput;
        Debuger.ErrorOutput = errors.Add;
        string screen = PlayerLoop.Print();
        Post(ProtoDef.ShowMessage, Marquee((MarqueeType)99, "x"));
        Frames(1);
        Debuger.ErrorOutput = old;
        Assert.Empty(errors);
        Assert.Equal(screen, PlayerLoop.Print());
    }

    [Fact]
    public void RuneTabFollowsOwnTeamTarget()
    {
        Transform tab = Make(f => f.CreateRuneTabPanel(f.panel_0)).transform;
        // Team 1 is not the client's team, so its sync leaves the tab's BG hidden.
        Post(ProtoDef.HitRuneInfoNotify, new HitRuneInfoSync { teamId = 1, robotId = 3, isCanHit = 1, totalRingNumber = 99, curTargetArm = 1, ringNumber = new byte[5] });
        Frames(1);
        Assert.False(tab.Find("BG").gameObject.activeSelf);
        // For team 0 the current arm is 3, and the first two arms have rings 9 and 8. So arms 1
        // and 2 show as hit, arm 3 as hitting and arms 4 and 5 as not hit, with "+9" on the first
        // arm. The HitRuneNotify then puts the 10-ring hit in CurRing at font size 144.
        Post(ProtoDef.HitRuneInfoNotify, new HitRuneInfoSync { teamId = 0, robotId = 3, isCanHit = 1, totalRingNumber = 17, curTargetArm = 3, ringNumber = new byte[] { 9, 8, 0, 0, 0 } });
        Post(ProtoDef.HitRuneNotify, new HitRuneNotifySync { robotId = 3, curTargetArm = 3, curRingNumber = 10 });
        Frames(1);
        Assert.Equal(new[] { "rune_tab_hit", "rune_tab_hit", "rune_tab_hitting", "rune_tab_nothit", "rune_tab_nothit" },
            new[] { "first", "second", "third", "fourth", "fifth" }.Select(a => Sprite(tab, "BG/" + a + "Shoot/shootImage")));
        Assert.Equal(new[] { "17", "+9", "+10" }, new[] { "BG/TotalRing", "BG/firstShoot/ringNumber", "CurRing" }
            .Select(p => tab.Find(p).GetComponent<Text>().text));
        Assert.Equal(144, tab.Find("CurRing").GetComponent<Text>().fontSize);
    }

    // The overview map open, for the aerial robot (6) that marks; returns the server end of the link.
    private NetworkStream OpenMap(TcpListener server)
    {
        // Robot 6 with robotType 5 is the marking client. The map panel is made and the middle map
        // is flagged as shown before one frame runs.
        m_data.robotID = 6;
        m_data.rdata.robotType = 5;
        Make(f => f.CreateMapPanel(f.panel_1));
        DataManager.Instance.isMiddleMapShow = true;
        Frames(1);
        // The listener was created on port 0, so the OS picked a free port. Connect targets that
        // port, and AcceptTcpClient blocks until the client has connected.
        server.Start();
        UINetManager.Instance.Connect("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port);
        return server.AcceptTcpClient().GetStream();
    }

    /// <summary>
    /// Blocks on the server stream until one whole frame arrives, then decodes it; the cast throws
    /// if the client sent any other proto.
    /// </summary>
    private static MapClickInfoNotify Sent(NetworkStream s)
    {
        byte[] body = NetManager.ReadFrame(s, out ProtoHeader header);
        return (MapClickInfoNotify)NetManager.Decode(header, body).proto;
    }

    /// <summary>
    /// Hierarchy path of the map image; the click, hover and find calls use it and its child robot
    /// icons.
    /// </summary>
    private const string Map = "Canvas/Panel_1/MapPanel(Clone)/Map";

    [Fact]
    public void RightClickOnMapSendsPointInMapCoordinates()
    {
        // Port 0 asks for a free port. The finally block closes the client link and stops the
        // listener even when an assert fails.
        var server = new TcpListener(IPAddress.Loopback, 0);
        try
        {
            NetworkStream s = OpenMap(server);
            // The mouse y is given from the bottom of a 1080-high screen, and the client sends
            // screen_y 382, measured from the top.
            PlayerLoop.MoveMouse(579, 1080 - 382);
            Assert.Null(PlayerLoop.Hover(Map));
            Frames(1);
            Assert.Null(PlayerLoop.Click(Map, true));
            MapClickInfoNotify sent = Sent(s);
            Assert.Equal("1 1 579 382", $"{sent.type} {sent.isSendAll} {sent.screen_x} {sent.screen_y}");
            // Expected map point: map_x is 2.9 and map_y is 15 − 99.5 × 0.0265 = 12.36325, which
            // the mark label rounds to "(2.90,12.36)".
            Assert.Equal(2.9f, sent.map_x, 4);
            Assert.Equal(15f - 99.5f * 0.0265f, sent.map_y, 4);
            Transform mark = PlayerLoop.FindPath(Map + "/MarkItems").transform.GetChild(0);
            Assert.Equal("(2.90,12.36)", mark.Find("Position").GetComponent<Text>().text);
            Assert.Equal(new[] { "成功向全队发送地图标记点" }, Middle());
            Frames(1);
            // One frame later the tip shows the three-second cool-down.
            Assert.Equal("3.0s后可再次标记", PlayerLoop.FindPath(Map + "/TextTip").GetComponent<Text>().text);
        }
        finally
        {
            UINetManager.Instance.Close();
            server.Stop();
        }
    }

    [Fact]
    public void RobotMarkGoesToPickedTeammatesAndCoolsDown()
    {
        var server = new TcpListener(IPAddress.Loopback, 0);
        try
        {
            NetworkStream s = OpenMap(server);
            // A left click on R1 picks that teammate, which the RedOwn sprite shows.
            Assert.Null(PlayerLoop.Click(Map + "/R1"));
            Assert.Equal("RedOwn", Sprite(PlayerLoop.FindPath(Map + "/R1/Select").transform));
            Assert.Null(PlayerLoop.Click(Map + "/B3", true));
            MapClickInfoNotify sent = Sent(s);
            // The mark on B3 goes only to the picked teammate (isSendAll 0, robotid[0] 1) and
            // carries enemy_id 103.
            Assert.Equal("2 0 103 0 1", $"{sent.type} {sent.isSendAll} {sent.enemy_id} {sent.teamid} {sent.robotid[0]}");
            Assert.Equal(new[] { "成功向R1 发送机器人标记信息" }, Middle());
            Assert.Equal("ic_fpv_select", Sprite(PlayerLoop.FindPath(Map + "/B3/Marker").transform));
            // Within the three-second cool-down a mark is refused, after it the next one goes to the whole team.
            Assert.Null(PlayerLoop.Click(Map + "/B4", true));
            Assert.Equal("Transparent", Sprite(PlayerLoop.FindPath(Map + "/B4/Marker").transform));
            // Frames worth 3.1 s pass the cool-down. With no teammate picked any more, the B4 mark
            // goes to the whole team and B3's marker is cleared.
            Frames((int)(3.1f / PlayerLoop.FrameTime));
            Assert.Null(PlayerLoop.Click(Map + "/B4", true));
            sent = Sent(s);
            Assert.Equal("104 1", $"{sent.enemy_id} {sent.isSendAll}");
            Assert.Equal("Transparent", Sprite(PlayerLoop.FindPath(Map + "/B3/Marker").transform));
            Assert.Equal(new[] { "成功向全队发送机器人标记信息" }, Middle());
            // The sent mark dropped the pick, so a click picks R1 again.
            Assert.Null(PlayerLoop.Click(Map + "/R1"));
            Assert.Equal("RedOwn", Sprite(PlayerLoop.FindPath(Map + "/R1/Select").transform));
        }
        finally
        {
            UINetManager.Instance.Close();
            server.Stop();
        }
    }

    [Fact]
    public void LetterMarkCarriesItsLetterAndAfterItExpiresAFlagIsSent()
    {
        var server = new TcpListener(IPAddress.Loopback, 0);
        try
        {
            NetworkStream s = OpenMap(server);
            // A five-second read timeout makes a missing frame fail the test instead of blocking
            // forever.
            s.ReadTimeout = 5000;
            Assert.Null(PlayerLoop.Hover(Map + "/B3"));
            // K is pressed while hovering B3, so the next mark carries mode Other and the letter's
            // ASCII code.
            PlayerLoop.PressKey(KeyCode.K);
            Frames(1);
            Assert.Null(PlayerLoop.Click(Map + "/B3", true));
            MapClickInfoNotify sent = Sent(s);
            Assert.Equal((MarkMapMode.Other, (byte)'K'), ((MarkMapMode)sent.mode, sent.ascii));
            // Frames worth 10.1 s let the letter mode lapse, so the next click on the same icon
            // sends a Flag mark.
            Frames((int)(10.1f / PlayerLoop.FrameTime));
            Assert.Null(PlayerLoop.Click(Map + "/B3", true));
            Assert.Equal(MarkMapMode.Flag, (MarkMapMode)Sent(s).mode);
        }
        finally
        {
            UINetManager.Instance.Close();
            server.Stop();
        }
    }

    [Fact]
    public void TeammateMarkFromServerShowsOnEnemyIcon()
    {
        // No link is needed here: the mark arrives as a posted MapClickInfo, and enemy 103 in mode
        // A puts the attack signal on the B3 icon.
        m_data.robotID = 6;
        Make(f => f.CreateMapPanel(f.panel_1));
        Post(ProtoDef.MapClickInfo, new MapClickInfoNotify { teamid = 0, isSendAll = 1, robotid = new byte[7], type = 2,
            mode = (byte)MarkMapMode.A, enemy_id = 103, ascii = (byte)'A' });
        Frames(1);
        Assert.Equal("ic_fpv_signal_attack", Sprite(PlayerLoop.FindPath(Map + "/B3/Marker").transform));
        Assert.Equal(new[] { " 敌方B3机器人已被标记" }, Middle());
    }
}
