/*
 * Shows a rolling list of colored battle messages in a UI panel and announces when the local
 * robot's modules go offline or reconnect. Packet handlers registered in Start filter packets by
 * team or by the local robot's id and turn them into text through AppendMessage. AppendMessage
 * clones a hidden template Text and keeps at most five clones in a queue. Update polls module
 * state about every 0.3 seconds while connected and logged in, comparing it with per-module bit
 * flags so each change is reported once. OnEnable must run before any message is appended, because
 * it finds the template and creates the queues.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using MessageEventDefine;
using DarkTonic.MasterAudio;

public class BattleMessage: MonoBehaviour {

    // 中间部分 击毁的文本信息 
    private GameObject TemplateTextBattleMessageItem;
    /// <summary>
    /// Visible message Text clones in arrival order; the front is the oldest and is destroyed when
    /// a sixth message arrives.
    /// </summary>
    private Queue<Text> messageQueue;
    /// <summary>
    /// Upper bound on visible messages; AppendMessage evicts the oldest when the count equals this
    /// value.
    /// </summary>
    private static int QueueSize = 5;
    private CanvasGroup mCanvasGroup;
    /// <summary>
    /// Message strings kept in step with messageQueue: AppendMessage enqueues and dequeues both
    /// together, and ClearMessage empties both.
    /// </summary>
    private Queue<String> strQueue;
    /// <summary>
    /// Public colors can be changed in the inspector; OnEnable copies these struct values into
    /// ColorDict, so later edits take effect only after the component is enabled again.
    /// </summary>
    public Color colorYellow = new Color(1.0f, 0.9333333f, 0.2705882f, 1.0f);
    public Color colorRed = new Color(1.0f, 0.2705882f, 0.2705882f, 1.0f);
    public Color colorGreen = new Color(0.6588235f, 0.9921569f, 0.1764706f, 1.0f);
    public Color colorMid = new Color(1.0f, 1.0f, 1f, 1f);
    public Color colorBlue = new Color(0.0352941176f, 0.27058823f, 0.4627451f, 0.784313738f);
    // manager
    private Notifier notifier;
    
    //manage from ServerData
    private ClientDataManager data;
    /// <summary>
    /// Seconds gathered since the last module poll; Update adds frame time and GetOffModule sets it
    /// back to zero.
    /// </summary>
    float updateTimeSpan = 0.0f;
    /// <summary>
    /// Maps each MessageColorType to a color; AppendMessage indexes it directly, so a key missing
    /// from it would throw.
    /// </summary>
    Dictionary<MessageColorType, Color> ColorDict = new Dictionary<MessageColorType, Color>();

    // 个有ara符号的数据
    byte ShooterModuleFlag;
    /// <summary>
    /// Each flag byte holds one bit per module, set when that module was last known online; a
    /// message is posted only when the live state differs from the bit, and the bit is then updated
    /// so the same change is not reported twice.
    /// </summary>
    byte ArmorModuleFlag;
    byte UwbModuleFlag;
    byte CapModuleFlag;
    byte PMModuleFlag;
    byte CameraModuleFlag;
    byte RFIDModuleFlag;
    byte LightModuleFlag;


    public enum MessageColorType
    {
        Yellow, // #FFEE45
        Red, // #FF4545
        Blue, // #094576C8
        Green , // #A8FD2D
        White // FFF
    }

    /// <summary>
    /// Assigned in Awake, so the most recently awakened panel is the one other code reaches through
    /// Instance.
    /// </summary>
    private static BattleMessage instance;
    public static BattleMessage Instance { get => instance; set => instance = value; }
    /// <summary>
    /// Throttle timers: a warning is shown only while its timer is above TipFixTime, and showing it
    /// resets the timer to zero, so each warning appears at most once per five seconds of polled
    /// time.
    /// </summary>
    private float overheat_timer = 5f;
    private float overpower_timer = 5f;
    private float overspeed_timer = 5f;
    private const float TipFixTime = 5f;

    /// <summary>
    /// Values match the item type field of the exchange-result message; only RemoteHeal and the two
    /// bullet packages produce text.
    /// </summary>
    private enum ClientExchangeItemEnum
    {
        BigBullet = 1,
        SmallBullet = 2,
        BigBulletPackage = 3,
        SmallBulletPackage = 4,
        RemoteHeal = 5,
        AirPlane = 6,
        Other = 7,
    }

    private float uav_overspeed_timer = 5f;
    private enum UAVState
    {
        broken,
        releasing,
        landing,
    }

    /// <summary>
    /// Start at 30, are set to 30 again in OnEnable, and are advanced each polled frame by
    /// processOverLimitTimer.
    /// </summary>
    private float red_base_be_hited_timer = 30f;
    private float blue_base_be_hited_timer = 30f;

    void Awake()
    {
        instance = this;
    }
    // Use this for initialization
    void OnEnable () {
      
        // Rebuilt on every enable so the dictionary holds the current inspector colors.
        ColorDict = new Dictionary<MessageColorType, Color>{
            { MessageColorType.Red, colorRed},
            { MessageColorType.Green, colorGreen},
            { MessageColorType.White, colorMid},
            { MessageColorType.Yellow, colorYellow},
            { MessageColorType.Blue, colorBlue},
           };
      

        // Finds the template and CanvasGroup; AppendMessage depends on the template found here, so
        // no message can be added before the first enable.
        UIElementInit();
        InitModuleOfflineFlag();
        // The ??= keeps existing queues across disable and enable, so ClearMessage below can
        // destroy clones left from the previous enable.
        messageQueue ??= new Queue<Text>(QueueSize);
        strQueue ??= new Queue<string>(QueueSize);
        ClearMessage();
        // Timers are set to TipFixTime rather than zero; because the check is strictly greater
        // than, the first warning of each kind can appear as soon as any frame time has been
        // added.
        overheat_timer = TipFixTime;
        overpower_timer = TipFixTime;
        overspeed_timer = TipFixTime;
        uav_overspeed_timer = TipFixTime;
        red_base_be_hited_timer = 30f;
        blue_base_be_hited_timer = 30f;
    }
    private void InitModuleOfflineFlag()
    {
        // 7 sets bits 0 to 2 and 15 sets bits 0 to 3, so every tracked module starts as online; a
        // module already offline at the first poll is reported as offline, not as reconnected.
        ShooterModuleFlag = 7;
        ArmorModuleFlag = 15;
        UwbModuleFlag = 1;
        CapModuleFlag = 1;
        PMModuleFlag = 1;
        CameraModuleFlag = 1;
        RFIDModuleFlag = 1;
        LightModuleFlag = 1;
    }
    void UIElementInit()
    {
        // The child must exist under exactly this name; if Find returns null, reading gameObject
        // throws.
        TemplateTextBattleMessageItem = transform.Find("TemplateTextBattleMessageItem").gameObject;
        // The template itself stays hidden; only its clones are shown.
        TemplateTextBattleMessageItem.SetActive(false);
        mCanvasGroup = GetComponent<CanvasGroup>();
        mCanvasGroup.alpha = 1f;
    }

    public void AppendMessage(string message, MessageColorType colorType)
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, message);
        // The clone is created under the template and then reparented to this panel below, so it
        // ends up as a sibling of the template and is placed by the panel's layout.
        GameObject messageClone = Instantiate(TemplateTextBattleMessageItem, TemplateTextBattleMessageItem.transform);
        Text textClone = messageClone.GetComponent<Text>();
        textClone.text = message;
        textClone.color = ColorDict[colorType];
        textClone.transform.SetParent(this.transform);
        textClone.gameObject.SetActive(true);
        Outline outline = messageClone.GetComponent<Outline>();
        // White messages keep the template's outline color; other colors get an outline of the
        // same hue at 0.15 alpha, e.g. red text gets a faint red outline.
        if (colorType != MessageColorType.White)
        {
            outline.effectColor = new Color(ColorDict[colorType].r,
                                            ColorDict[colorType].g, ColorDict[colorType].b, 0.15f);
        }
       

        // Eviction runs before enqueuing, so the count never exceeds QueueSize: with five shown, a
        // sixth destroys the oldest and five remain.
        if (messageQueue.Count == QueueSize)
        {
            strQueue.Dequeue();
            Destroy(messageQueue.Dequeue().gameObject);
            this.GetComponent<VerticalLayoutGroup>().enabled = true;
        }
        messageQueue.Enqueue(textClone);
        strQueue.Enqueue(message);

        // ffor resizeing
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());

    }
    void ClearMessage()
    {
        // Unity defers Destroy to the end of the frame, so cleared items can stay visible until
        // then, while both queues are already empty.
        while (messageQueue.Count != 0)
        {
            Destroy(messageQueue.Dequeue().gameObject);
        }
        strQueue.Clear();
    }


    void Start()
    {
        updateTimeSpan = 0;
        data = ClientDataManager.Instance;
        // Handlers are registered on a notifier created with the main loop; OnDestroy clears these
        // registrations.
        notifier = new Notifier(ThreadPool.MainLoop);
        notifier.AddEvent(ProtoDef.WarningAck, OnWarnAck);
        notifier.AddEvent(ProtoDef.RobotDeathNotify, OnRobotDeathNotify);
        notifier.AddEvent(ProtoDef.CurGameProgressAck, OnCurGameProgress);
        notifier.AddEvent(ProtoDef.ShowMessage, OnShowMessage);

        // Registered by number rather than a ProtoDef name, and its handler takes a
        // UILoginStatusEvent instead of a RecvProtoEvent.
        notifier.AddEvent(2503, OnLoginStatus);

        notifier.AddEvent(ProtoDef.S2C_中心增益点_Notify_添加血包, OnAddBloodPack);
        notifier.AddEvent(ProtoDef.S2C_中心增益点_Notify_状态切换, OnCenterPointActivated);
        notifier.AddEvent(ProtoDef.RobotResurgenceNotify, OnRobotResurgence);
        notifier.AddEvent(ProtoDef.S2C_经济系统_Notify_数据, OnCoinConsumption);
        notifier.AddEvent(ProtoDef.HitNotify, OnHitNotify);

    }

    private void OnHitNotify(RecvProtoEvent ev)
    {
        var packet = (HitNotify)ev.proto;
        // Hits on other robots are ignored.
        if (data.rdata.robotID != packet.robot_id) return;
        // Hit type 5 gives the muzzle-speed warning, 7 the power warning and 6 the heat warning;
        // each has its own timer, so different warnings can appear from one packet.
        if (packet.hit_type == 5 && overspeed_timer > TipFixTime)
        {
            overspeed_timer = 0f;
            AppendMessage("当前机器人枪口射速已超限", MessageColorType.Red);
        }
        if (packet.hit_type == 7 && overpower_timer > TipFixTime)
        {
            overpower_timer = 0f;
            AppendMessage("当前机器人功率已超限", MessageColorType.Red);
        }
        if (packet.hit_type == 6 && overheat_timer > TipFixTime)
        {
            overheat_timer = 0f;
            AppendMessage("当前机器人枪口热量已超限", MessageColorType.Red);
        }
        return;

    }
 
    /// <summary>
    /// Registered in Start but shows nothing.
    /// </summary>
    private void OnCoinConsumption(RecvProtoEvent ev)
    {
    }

    void Update()
    {
               
        // While disconnected neither polling nor the throttle timers advance.
        if (data.rdata.robotStatus.connState == false) { return; }

        if (data.LoginStatus == (int)enumLoginRep.Succeed)
        {
            updateTimeSpan += Time.deltaTime;
            processOverLimitTimer();
            // At 60 frames per second about 18 frames pass between polls, e.g. 18 × 0.0167 ≈ 0.30
            // s; the leftover beyond 0.3 is dropped when GetOffModule resets the span.
            if (updateTimeSpan >= 0.3f)
            {
                DoUpdate();
            }
        }
    }

    /// <summary>
    /// Called only from Update after the connection and login checks, so throttle periods pause
    /// while the client is offline or not logged in.
    /// </summary>
    private void processOverLimitTimer()
    {
        overheat_timer += Time.deltaTime;
        overpower_timer += Time.deltaTime;
        overspeed_timer += Time.deltaTime;
        uav_overspeed_timer += Time.deltaTime;
        red_base_be_hited_timer += Time.deltaTime;
        blue_base_be_hited_timer += Time.deltaTime;
    }

    private void DoUpdate()
    {
        GetOffModule();
    }

    void CreateMsgInfo(MessageInfo info)
    {
        // 如果不是机器人消息 那么就是通过字符串消息
        if (!info.isRobotMessage)
        {
            // outlineColor 1, 2 and 3 select red, blue and green; any other value shows nothing.
            if (info.outlineColor == 1)
            {
                AppendMessage(info.message, MessageColorType.Red);
            }
            else if (info.outlineColor == 2)
            {
                AppendMessage(info.message, MessageColorType.Blue);
            }
            else if (info.outlineColor == 3)
            {
                AppendMessage(info.message, MessageColorType.Green);
            }
        }
        else
        {
            // Robot messages always use the red death text built from robotid_death.
            AppendMessage(GetDeathMessage(info.robotid_death), MessageColorType.Red);
        }
    }

    /// <summary>
    /// 获得机器人的队伍Id
    /// </summary>
    /// <param name="robotid"></param>
    /// <returns></returns>
    private int GetTeamID(int robotid)
    {
        // Ids 1 to 11 give 0 and 101 to 111 give 1; any other id, including 0 and negatives, also
        // gives 0, e.g. 105 gives 1 and 50 gives 0.
        if (robotid >= 1 && robotid <= 11)
        {
            return 0;
        }
        else if (robotid >= 101 && robotid <= 111)
        {
            return 1;
        }
        return 0;
    }
    private void OnRobotDeathNotify(RecvProtoEvent ev)
    {
        var packet = (RobotDeathNotify)ev.proto;
        // Only a dart death with reason 10 produces text, and only for a client on that dart's
        // side; every other death packet is ignored.
        if (packet.robotid_death == (int)RobotCode.Red_Dart && packet.deathReason == 10 && data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
        {
            AppendMessage("飞镖系统因严重违规被罚下", MessageColorType.Red);
            return;
        }
        if (packet.robotid_death == (int)RobotCode.Blue_Dart && packet.deathReason == 10 && data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_BLUE)
        {
            AppendMessage("飞镖系统因严重违规被罚下", MessageColorType.Red);
            return;
        }
    }

    private void OnWarnAck(RecvProtoEvent ev)
    {
        var warnningPkg = (WarningNotify)ev.proto;
        // Warnings for other robots are ignored.
        if (data.rdata.robotID != warnningPkg.robotID) return;

        string warn = "";
        // Only leftcredit values 4 and 2 produce a warning; any other value returns without
        // output.
        if (warnningPkg.leftcredit == 4)
        {
            warn = "注意，违规记分已达4分，违规记分达8分则罚下机器人";
        }
        else if (warnningPkg.leftcredit == 2)
        {
            warn = "注意，违规记分已达6分，再收到警告则罚下机器人";
        }
        else { return; }

        AppendMessage(warn, MessageColorType.Red);
    }

    void OnRobotResurgence(RecvProtoEvent ev)
    {
        var r = (RobotResurgenceNotify)ev.proto;
        // Revivals on the local robot's team are green and enemy revivals red.
        if (Utility.GetTeamByRobotId(r.robotId) == Utility.GetTeamByRobotId(data.rdata.robotID))
        {
            // The shown number drops 100 from ids above 100, e.g. 103 shows 3 and 7 shows 7.
            AppendMessage(string.Format("我方{0}号机器人已复活",
                (r.robotId > 100 ? r.robotId - 100 : r.robotId)), MessageColorType.Green);
        }
        else
        {
            AppendMessage(string.Format("敌方{0}号机器人已复活",
                (r.robotId > 100 ? r.robotId - 100 : r.robotId)), MessageColorType.Red);
        }
    }

    void OnCurGameProgress(RecvProtoEvent ev)
    {
        var tempProgress = (CurrentProgress)ev.proto;
        var curProgress = tempProgress.curProgress;
        // Entering any of these three stages empties the panel.
        if (curProgress == (int)GameStage.Judge
            || curProgress == (int)GameStage.Ready
            || curProgress == (int)GameStage.Init)
        {
            ClearMessage();
        }
        //容错 如果此时机器人性能类型为空或者初始状态则进行提示
        if(curProgress == (int)GameStage.Judge)
        {
            // The performance check applies only to these two robot types; other types skip it.
            if (data.rdata.robotType != (int)RobotType.Villain
            && data.rdata.robotType != (int)RobotType.Hero)
                return;
            if (data.rdata.performance.data == null)
                return;
            // Entries 0 and 1 are always checked and entry 2 only with the extra shooter;
            // performance data must hold enough entries for those indexes, or indexing throws.
            if (UserIDConvertor.GetGB2312FromBase64(data.rdata.performance.data[0].性能类型) == "初始设置"
                || UserIDConvertor.GetGB2312FromBase64(data.rdata.performance.data[1].性能类型) == "初始设置")
            {
                AppendMessage("当前机器人性能类型为空，请尽快在P键进行设置！", MessageColorType.Red);
            }
            else if (data.rdata.robotModule.hasExShooter
                && UserIDConvertor.GetGB2312FromBase64(data.rdata.performance.data[2].性能类型) == "初始设置")
            {
                AppendMessage("当前机器人性能类型为空，请尽快在P键进行设置！", MessageColorType.Red);
            }
        }
        // Module flags return to all-online at this stage, so modules offline then are announced
        // again on the next poll.
        if (curProgress == (int)GameStage.Judge)
        {
            InitModuleOfflineFlag();
        }
    }

    void OnShowMessage(RecvProtoEvent ev)
    {
        var packet = (ShowMessage)ev.proto;
        // Packets are kept when teamid is the client's team or 255; all others are dropped.
        if (packet.teamid != data.ClientTeamID && packet.teamid != 255) return;
        // Decoding: the bytes are read as GB2312 text, trailing NUL characters are removed, the
        // result goes through GetGB2312FromBase64, and that text is trimmed again and split on
        // commas into sArray.
        var info = Encoding.GetEncoding("gb2312").GetString(packet.msg_params);
        var message = UserIDConvertor.GetGB2312FromBase64(info.TrimEnd('\0'));
        // Fields are positional and differ per message type; a missing field throws
        // IndexOutOfRangeException and a non-numeric one FormatException in the parse calls below.
        var sArray = message.TrimEnd('\0').Split(',');

        var type = (MarqueeType)packet.msg_enum;
        switch (type)
        {

            case MarqueeType.AddGoldAuto:
                {
                    // Dots in the first field are replaced with colons before display, e.g. "a.b"
                    // becomes "a:b".
                    AppendMessage(string.Format("{0} 获得 {1} 金币"
                                                , sArray[0].Replace(".", ":"), sArray[1]), MessageColorType.White);
                    break;
                }
            case MarqueeType.ExchangeBullet:
                {
                    var name = Utility.GetRobotNameFromRobotID(int.Parse(sArray[0]));
                    // An empty name from the lookup suppresses the message.
                    if (name != "")
                        AppendMessage(string.Format("{0}号机器人兑换{1}弹丸, 消耗{2}金币",
                            name, sArray[1], sArray[2]), MessageColorType.White);
                    break;
                }
            // case use missile
            case MarqueeType.beHitedByMissile:
                {
                    int hiter = int.Parse(sArray[0]);
                    int hitee = int.Parse(sArray[1]);
                    // No text is added here; the two parsed ids go to MaskManager.
                    MaskManager.Instance.OnMissleHitNotify(hiter, hitee);
                    break;
                }

            case MarqueeType.S0_ReleaseOre:
                var oreitem = int.Parse(sArray[0]);
                AppendMessage(string.Format("{0}号矿石已释放", oreitem), MessageColorType.White);
                break;
            case MarqueeType.S0_AddTeamGoldByReason:
                {
                    var teamIdGold = Int32.Parse(sArray[0]);
                    var reason = Int32.Parse(sArray[1]);
                    // Parsed as float and then cast, so the fraction is cut toward zero, e.g.
                    // "12.7" gives 12 and "-3.5" gives -3.
                    var goldNum = (int)float.Parse(sArray[2]);
                    // Each reason code below is tested separately and only for the client's own
                    // team; reasons not listed produce nothing.
                    if (reason == 11 && teamIdGold == data.ClientTeamID)
                    {
                        AppendMessage(string.Format($"英雄机器人在狙击点发射弹丸，获得{goldNum}金币"), MessageColorType.Green);
                    }
                    if (reason == 3 && teamIdGold == data.ClientTeamID)
                    {
                        AppendMessage(teamIdGold == (int)RobotCamp.Red ? $"红方成功兑换金矿石，获得{goldNum}金币" :
                                                                                          $"蓝方成功兑换金矿石，获得{goldNum}金币", MessageColorType.Green);
                    }
                    if (reason == 4 && teamIdGold == data.ClientTeamID)
                    {
                        AppendMessage(teamIdGold == (int)RobotCamp.Red ? $"红方成功兑换银矿石，获得{goldNum}金币" :
                                                                                          $"蓝方成功兑换银矿石，获得{goldNum}金币", MessageColorType.Green);
                    }
                    if (teamIdGold == data.ClientTeamID && reason == 12)
                    {
                        // Non-negative amounts get an explicit plus sign in green, e.g. 50 shows
                        // "+50"; negative amounts show their own minus sign in red.
                        if (goldNum >= 0)
                        {
                            AppendMessage($"受技术方案得分影响，初始金币{"+" + goldNum}", MessageColorType.Green);
                        }
                        else
                        {
                            AppendMessage($"受技术方案得分影响，初始金币{goldNum}", MessageColorType.Red);
                        }

                    }
                    if (teamIdGold == data.ClientTeamID && reason == 19)
                    {
                        if (goldNum >= 0)
                        {
                            AppendMessage($"受项目文档得分影响，初始金币{"+" + goldNum}", MessageColorType.Green);
                        }
                        else
                        {
                            AppendMessage($"受项目文档得分影响，初始金币{goldNum}", MessageColorType.Red);
                        }
                    }
                    if (teamIdGold == data.ClientTeamID && reason == 6)
                    {
                        // The amount is shown as an absolute value, so -200 shows 200.
                        AppendMessage($"呼叫空中支援，消耗{Math.Abs(goldNum)}金币",MessageColorType.White);
                    }
                    if (teamIdGold == data.ClientTeamID && reason == 18)
                    {
                        // Reason 18 uses the middle banner in the team's color instead of the
                        // list.
                        if (teamIdGold == (int)RobotCamp.Red)
                        {
                            MessageCenter.ShowMiddleRed($"红方成功兑换首个金矿石，获得{goldNum}金币");
                        }
                        else if (teamIdGold == (int)RobotCamp.Blue)
                        {
                            MessageCenter.ShowMiddleBlue($"蓝方成功兑换首个金矿石，获得{goldNum}金币");
                        }
                        break;
                    }
                    break;
                }
            case MarqueeType.S0_OpenSilo: 
                {
                    int teamId = Int32.Parse(sArray[0]);
                    if (teamId == (int)RobotCamp.Red)
                    {
                        AppendMessage($"红方飞镖闸门开启", MessageColorType.White);
                    }
                    else if (teamId == (int)RobotCamp.Blue)
                    {
                        AppendMessage($"蓝方飞镖闸门开启", MessageColorType.White);
                    }

                    break;
                }
            case MarqueeType.S0_WarningCretNofty:
                {
                    
                    int robotid = Int32.Parse(sArray[0]);
                    int num = Int32.Parse(sArray[1]);
                    // Counts for other robots are ignored.
                    if(robotid!=data.rdata.robotID) break;
                    if (num == 4)
                    {
                        AppendMessage($"注意，违规记分已达4分，违规记分达8分则罚下机器人", MessageColorType.Red);
                    }
                    else if (num == 2)
                    {
                        AppendMessage($"注意，违规记分已达6分，再收到警告则罚下机器人", MessageColorType.Red);
                    }
                    break;
                }
            case MarqueeType.S0_RobotUpgrade:
                {
                    int robotId = Int32.Parse(sArray[0]);
                    int lvl = Int32.Parse(sArray[1]);
                    if (robotId == data.rdata.robotID)
                    {
                        AppendMessage($"当前机器人已升到{lvl}级",MessageColorType.Green);
                        // The level-up sound plays only together with the local robot's message.
                        AudioManager.GetInstance().PlayByName("18升级", false);
                    }
                    break;
                }
            case MarqueeType.S0_BaseGet42mmDenfenceBuff:
                {
                    // The buff goes to the named side's base while the banner credits the opposite
                    // side's hero, so camp Red shows a blue banner.
                    int camp = Int32.Parse(sArray[0]);
                    if (camp == (int)RobotCamp.Red)
                    {
                        AppendMessage($"红方基地获得10秒的42mm弹丸100%防御增益", MessageColorType.White);
                        MessageCenter.ShowMiddleBlue(
                            $"蓝方英雄狙击红方基地，造成2.5倍伤害");
                    }
                    else if (camp == (int)RobotCamp.Blue)
                    {
                        AppendMessage($"蓝方基地获得10秒的42mm弹丸100%防御增益", MessageColorType.White);
                        MessageCenter.ShowMiddleRed(
                            $"红方英雄狙击蓝方基地，造成2.5倍伤害");
                    }
                    break;
                }
            case MarqueeType.S0_RuneRoundNofitfy:
                {
                    int teamId = Int32.Parse(sArray[0]);
                    int numR = Int32.Parse(sArray[1]);
                    if (teamId == (int)RobotCamp.Red)
                    {
                        MessageCenter.ShowMiddleRed($"红方点亮支架*{numR}，获得攻击力增益");
                    }
                    else if (teamId == (int)RobotCamp.Blue)
                    {
                        MessageCenter.ShowMiddleBlue($"蓝方点亮支架*{numR}，获得攻击力增益");
                    }
                    break;
                }
            case MarqueeType.S0_GuardBulletExhausted:
                {
                    var robotId = Int32.Parse(sArray[0]);
                    // Only sentry ids on the client's team produce a message.
                    if ((robotId == (int)match_student.RobotRole.RedSentry ||
                        robotId == (int)match_student.RobotRole.BlueSentry) && Utility.BelongSameTeam(robotId, data.rdata.robotID))
                    {
                        AppendMessage($"我方哨兵机器人弹丸已耗尽", MessageColorType.Red);
                    }
                    break;
                }
            case MarqueeType.S0_AutoRobotUseBullets:
                {
                    var robotid = Int32.Parse(sArray[0]);
                    var addbullet = Int32.Parse(sArray[1]);
                    var addgold = Int32.Parse(sArray[2]);
                    // Reports for the other team are skipped before the name lookup.
                    if (!Utility.BelongSameTeam(robotid, data.rdata.robotID)) break;
                    var robot_name = Utility.GetRobotNameFromRobotID(robotid);
                    if(robot_name!="")
                        AppendMessage($"{robot_name}号自动步兵新增消耗{addbullet}弹丸，累计消耗{addgold}金币", MessageColorType.White);
                    break;
                }
            case MarqueeType.S0_UavOverSpeed:
                {
                    // Uses the same throttle rule as the hit warnings through uav_overspeed_timer.
                    if (Utility.BelongSameTeam(Int32.Parse(sArray[0]), data.rdata.robotID)
                        && uav_overspeed_timer > TipFixTime)
                    {
                        uav_overspeed_timer = 0f;
                        AppendMessage($"无人机发动空中支援期间枪口超射速", MessageColorType.Red);
                    }
                    break;
                }
            case MarqueeType.S0_GuardChassisPowerOff:
                {
                    var robot_id = Int32.Parse(sArray[0]);
                    var opt_type = Int32.Parse(sArray[1]);
                    if (!Utility.BelongSameTeam(robot_id, data.rdata.robotID)) break;
                    // opt_type 0 shows the power-cut text; any other value shows the powered-on
                    // text.
                    if (opt_type == 0)
                    {
                        AppendMessage($"哨兵底盘功率超限断电", MessageColorType.Red);
                    }
                    else
                    {
                        AppendMessage($"哨兵底盘上电", MessageColorType.Green);
                    }
                }
                break;

            case MarqueeType.S0_LostVirtualShield: {
                    var teamId = Int32.Parse(sArray[0]);
                    if(teamId==(int)RobotCamp.Blue)
                    {
                        MessageCenter.ShowMiddleBlue("蓝方基地虚拟护盾解除");
                    }
                    else if (teamId == (int)RobotCamp.Red)
                    {
                        MessageCenter.ShowMiddleRed("红方基地虚拟护盾解除");
                    }
                    break;
                }
            case MarqueeType.S0_WarningCount: {
                    var robotId = Int32.Parse(sArray[0]);
                    var num = Int32.Parse(sArray[1]);
                    if (robotId!=data.rdata.robotID)
                    {
                        break;
                    }
                    // Counts 2 and 3 have localized texts; other counts produce nothing.
                    if (num == 2)
                    {
                        AppendMessage($"{LanguageManager.GetString("Message_2YellowCardsInfo")}", MessageColorType.Red);
                    }
                    else if(num==3)
                    {
                        AppendMessage($"{LanguageManager.GetString("Message_3YellowCardsInfo")}", MessageColorType.Red);
                    }
                    break;
                }
            case MarqueeType.S0_GainEx: {
                    int robotId = int.Parse(sArray[0]);
                    var ex = float.Parse(sArray[1]);
                    if (robotId != data.rdata.robotID) break;
                    // The parsed value fills the first placeholder of the localized template.
                    AppendMessage($"{string.Format(LanguageManager.GetString("Message_GainExByAttOutpost"),ex)}",MessageColorType.Green);
                    break;
                }
            case MarqueeType.S0_OutPostStop: {
                    var teamId = int.Parse(sArray[0]);
                    if(teamId == (int)RobotCamp.Blue)
                    {
                        MessageCenter.ShowMiddleBlue(LanguageManager.GetString("Message_BlueOutpostStop"));
                    }
                    else if (teamId == (int)RobotCamp.Red)
                    {
                        MessageCenter.ShowMiddleRed(LanguageManager.GetString("Message_RedOutpostStop"));
                    }
                    break;
                }
            case MarqueeType.S0_ClientExchangeItemResult: {
                    // The first field is a robot id: its team comes from GetTeamByRobotId, and its
                    // number is shown as id % 100, e.g. 103 shows 3.
                    int robotId = int.Parse(sArray[0]);
                    int itemType = int.Parse(sArray[1]);
                    int res = int.Parse(sArray[2]);
                    // The exchange event is sent for every result before the team filter below, so
                    // listeners also receive failures and the other team's exchanges.
                    ExchangeResultNotifyEvent exchangeEvent = new ExchangeResultNotifyEvent();
                    exchangeEvent.robotid = robotId;
                    exchangeEvent.exchangeItem = itemType;
                    exchangeEvent.result = res;
                    notifier.SendEvent(exchangeEvent);
                    // Text appears only for the client's team, a successful result and one of
                    // three item types; the number shown is robotId % 100.
                    if (Utility.GetTeamByRobotId(robotId) == data.ClientTeamID &&res==(int)ExchangeResult.Success && itemType == (int)ClientExchangeItemEnum.RemoteHeal)
                    {
                        AppendMessage($"我方{robotId%100}号机器人远程兑换 60% 血量已生效",MessageColorType.Green);
                    }
                    else if(Utility.GetTeamByRobotId(robotId) == data.ClientTeamID && res == (int)ExchangeResult.Success && itemType == (int)ClientExchangeItemEnum.SmallBulletPackage)
                    {
                        AppendMessage($"我方{robotId%100}号机器人远程兑换 17mm 弹丸已生效", MessageColorType.Green);
                    }
                    else if (Utility.GetTeamByRobotId(robotId) == data.ClientTeamID && res == (int)ExchangeResult.Success && itemType == (int)ClientExchangeItemEnum.BigBulletPackage)
                    {
                        AppendMessage($"我方{robotId % 100}机器人远程兑换 42mm 弹丸已生效", MessageColorType.Green);
                    }
                    break;
                }
            //处于夺控区
            case MarqueeType.S0_OccupyControlZoneNotify:
                {
                    
                    // return leaves the handler instead of the switch; nothing follows the switch,
                    // so the effect equals break.
                    if (data.controlZoneInfo.isEffective != 1) return;//数据有效性
                    var teamId = int.Parse(sArray[0]);
                    if(teamId==(int)RobotCamp.Blue)
                    {
                        MessageCenter.ShowMiddleBlue(LanguageManager.GetString("Message_BlueOccupyControlZone"));
                    }
                    else if (teamId == (int)RobotCamp.Red)
                    {
                        MessageCenter.ShowMiddleRed(LanguageManager.GetString("Message_RedOccupyControlZone"));
                    }
                    break;
                }
            //失去夺控区
            case MarqueeType.S0_LoseControlZoneNotify:
                {
                    if (data.controlZoneInfo.isEffective != 1) return;//数据有效性
                    var teamId = int.Parse(sArray[0]);
                    if (teamId == (int)RobotCamp.Blue)
                    {
                        MessageCenter.ShowMiddleRed(LanguageManager.GetString("Message_RedOutpostResume"));
                    }
                    else if (teamId == (int)RobotCamp.Red)
                    {
                        MessageCenter.ShowMiddleBlue(LanguageManager.GetString("Message_BlueOutpostResume"));
                    }
                    break;
                }
            //进入夺控区
            case MarqueeType.S0_EnterControlZoneNotify:
                {
                    // Nothing is shown while the control-zone data is not marked effective.
                    if (data.controlZoneInfo.isEffective != 1) return;//数据有效性
                    var teamId = int.Parse(sArray[0]);
                    // Any team id other than the client's, including unknown ones, gets the enemy
                    // text.
                    if (teamId == data.ClientTeamID)
                    {
                        AppendMessage(LanguageManager.GetString("Message_EnterControlZone"), MessageColorType.Green);
                    }
                    else
                    {
                        AppendMessage(LanguageManager.GetString("Message_EnemyEnterControlZone"), MessageColorType.Red);
                    }
                    break;
                }

            case MarqueeType.S0_RuneShareExpNotify:
                {
                    var robotid = int.Parse(sArray[0]);
                    var exp_share = float.Parse(sArray[1]);
                    if (robotid != data.rdata.robotID) break;
                    AppendMessage($"获得小能量机关伤害转化经验{exp_share}", MessageColorType.Green);
                    break;
                }
            case MarqueeType.S0_BaseArmorExpandedNotify:
                {
                    var teamId = int.Parse(sArray[0]);
                    // The sound plays only for the client's own base, while the banner shows for
                    // either side.
                    if(teamId==data.ClientTeamID)
                    {
                        AudioManager.GetInstance().PlayByName("6-2基地变形", false);
                    }
                    if (teamId == (int)RobotCamp.Red)
                    {
                        MessageCenter.ShowMiddleRed("红方基地护甲展开");
                    }
                    else if (teamId == (int)RobotCamp.Blue)
                    {
                        MessageCenter.ShowMiddleBlue("蓝方基地护甲展开");
                    }
                    break;
                }
            //发弹量超过地图上限的警告
            case MarqueeType.S0_RobotOverBulletNotify:
                {
                    // The warning is shown only for the local robot's id.
                    if (Int32.Parse(sArray[0]) == data.rdata.robotID)
                    {
                        AppendMessage(LanguageManager.GetString("Message_OverBulletNotify"), MessageColorType.Red);
                    }
                    break;
                }
        }
    }

    void OnLoginStatus(UILoginStatusEvent ev)
    {
        // Any login status event restarts the poll interval and empties the panel.
        updateTimeSpan = 0;
        ClearMessage();
        // Only this exact status text resets the shooter and armor flags to all-online; the other
        // module flags keep their state.
        if(ev.msg=="登录成功")
        {
            ShooterModuleFlag = 7;
            ArmorModuleFlag = 15;
        }

    }
    void OnAddBloodPack(RecvProtoEvent ev)
    {
        var packet = (S2C_中心增益点_Notify_添加血包)ev.proto;
        // Any team id other than the client's is treated as the enemy.
        if (packet.teamid == data.ClientTeamID)
        {
            AppendMessage($"我方获得两个血包", MessageColorType.Green);
        }
        else
        {
            AppendMessage($"敌方获得两个血包", MessageColorType.Red);
        }
    }

    void OnCenterPointActivated(RecvProtoEvent ev)
    {
        var packet = (S2C_中心增益点_Notify_状态切换)ev.proto;
        // Only state 1 produces a message.
        if (packet.state == 1)
        {
            AppendMessage($"中心增益点已生效", MessageColorType.White);
        }
    }

    // 获得阵亡消息
    private string GetDeathMessage(int robotid)
    {

        // Defaults apply when no branch matches: the red team name and the infantry type, e.g. an
        // id outside both ranges with an unlisted type yields the red infantry text.
        string teamName = "红方";
        if (GetTeamID(robotid) == 1)
        {
            teamName = "蓝方";
        }
        string robottype = "步兵";
        // data.robotsData must hold an entry for robotid, or the lookup fails.
        if (data.robotsData[robotid].robotType == (int)RobotType.Hero)
        {
            robottype = "英雄";
        }
        else if (data.robotsData[robotid].robotType == (int)RobotType.Guard)
        {
            robottype = "哨兵机器人";
        }
        else if (data.robotsData[robotid].robotType == (int)RobotType.Engineer)
        {
            robottype = "工程";
        }
        else if (data.robotsData[robotid].robotType == (int)RobotType.Outpost)
        {
            robottype = "前哨站";
        }else if (data.robotsData[robotid].robotType == (int)RobotType.Unmanned)
        {
            robottype = "空中机器人";
        }

        return teamName + "" + robottype + "阵亡";
    }

    private void GetOffModule()
    {
        // Resetting here keeps the 0.3 second interval measured from the last poll.
        updateTimeSpan = 0f;
        bool isonline, flag;
        // 装甲模块离线
        for (int i = 0; i < data.rdata.robotModule.strikeNum; i++)
        {
            // Bit i tracks armor i and flag is true when it is clear; only bits 0 to 3 start set,
            // so an online armor with index 4 or above is reported as reconnected on its first
            // poll.
            flag = (ArmorModuleFlag & (1 << i)) == 0;
            isonline = data.rdata.robotModule.strike[i];
            if (isonline && flag)
            {
                ArmorModuleFlag |= (byte)(1 << i);
                AppendMessage($"机器人装甲模块{i}恢复连接", MessageColorType.Green);
            }
            else if (!isonline && !flag)
            {
                Debuger.Log(DebugLogEnum.GAMESERVICE, $"模块{i}离线前：" + ArmorModuleFlag);
                // Reached only when bit i is set, so subtracting clears exactly that bit, e.g. 15
                // − 4 = 11 for armor 2.
                ArmorModuleFlag -= (byte)(1 << i);
                Debuger.Log(DebugLogEnum.GAMESERVICE, $"模块{i}离线后：" + ArmorModuleFlag);

                AppendMessage($"机器人装甲模块{i}离线", MessageColorType.Red);
            }

        }
        // 射速度离线   
        if (data.rdata.robotType == (int)RobotType.Hero)
        {
            // For a hero, bit 1 tracks the big shooter shown as number 1 and bit 0 the extra
            // shooter shown as number 2.
            flag = (ShooterModuleFlag & (2)) == 0;
            isonline = data.rdata.robotModule.bigShooterDetect;
            ProcessShooterModule(isonline, flag, 1, 1);
            if (data.rdata.robotModule.hasExShooter)
            {
                flag = (ShooterModuleFlag & (1)) == 0;
                isonline = data.rdata.robotModule.smallShooterDetect[0];
                ProcessShooterModule(isonline, flag, 2, 0);
            }
        }
        else
        {
            // Other types use bit 0 for shooter 1 and bit 2 for shooter 2, and shooter 2 is
            // checked only when exactly two detectors are reported.
            if (data.rdata.robotModule.smallShooterDetectNum >= 1)
            {
                flag = ((ShooterModuleFlag & 1) == 0);
                isonline = data.rdata.robotModule.smallShooterDetect[0];
                ProcessShooterModule(isonline, flag, 1, 0);

            }
            if (
               data.rdata.robotModule.smallShooterDetectNum == 2)
            {
                flag = ((ShooterModuleFlag & 4) == 0);
                isonline = data.rdata.robotModule.smallShooterDetect[1];

                ProcessShooterModule(isonline, flag, 2, 2);

            }
        }
        // uwb离线
        ProcessModuleOffline(ref UwbModuleFlag, data.rdata.robotModule.uwb, "UWB", data.rdata.robotModule.uwbNum);
        //// 电容离线
        ProcessModuleOffline(ref CapModuleFlag, data.rdata.robotModule.cap, "电容", data.rdata.robotModule.capNum);
        //// 图传离线 Camer[0]为一云台相机sFPVCameraDetect 为图传数据
        ProcessModuleOffline(ref CameraModuleFlag, data.rdata.robotModule.camera, "图传", data.rdata.robotModule.cameraNum);
        //// 电源模块离线
        ProcessModuleOffline(ref PMModuleFlag, data.rdata.robotModule.powerModule, "电源",1);
        //// RFID离线
        ProcessModuleOffline(ref RFIDModuleFlag, data.rdata.robotModule.rfid[0], "RFID", data.rdata.robotModule.rfidNum);
        //// 灯条离线
        ProcessModuleOffline(ref LightModuleFlag, data.rdata.robotModule.blood[0], "灯条", data.rdata.robotModule.bloodNum);

    }

    /// <summary>
    /// result is the module's current online state, and check is true when its bit is clear (last
    /// known offline). pos is the number shown to the player and bit is the bit index, so the two
    /// can differ: a hero's big shooter uses bit 1 but is shown as 1.
    /// </summary>
    void ProcessShooterModule(bool result, bool check, int pos, int bit)
    {
        string message;

        //上线
        if (result && check)
        {
            // The byte is logged before and after the change, e.g. 5 becomes 7 when bit 1 is set.
            Debuger.Log(DebugLogEnum.GAMESERVICE, $"机器人射速模块{pos}上线前：" + ShooterModuleFlag);
            ShooterModuleFlag |= (byte)(1 << bit);
            Debuger.Log(DebugLogEnum.GAMESERVICE, $"机器人射速模块{pos}上线后：" + ShooterModuleFlag);
            message = $"机器人射速模块{pos}恢复连接";
            AppendMessage(message, MessageColorType.Green);
        }
        else if (!result && !check)
        {
            Debuger.Log(DebugLogEnum.GAMESERVICE, $"机器人射速模块{pos}离线前：" + ShooterModuleFlag);
            // Reached only when that bit is set, so the subtraction clears exactly that
            // bit.
            ShooterModuleFlag -= (byte)(1 << bit);
            Debuger.Log(DebugLogEnum.GAMESERVICE, $"机器人射速模块{pos}离线后：" + ShooterModuleFlag);
            message = $"机器人射速模块{pos}离线";
            AppendMessage(message, MessageColorType.Red);
        }
    }

    /// <summary>
    /// Same online and offline comparison as ProcessModuleOffline, limited to the UWB flag and to a
    /// UWB count of 1; it assigns the whole byte 1 or 0.
    /// </summary>
    void ProcessUWBModule()
    {
        if (data.rdata.robotModule.uwbNum == 1)
        {
            string message;
            bool check = ((UwbModuleFlag & 1) == 0);

            if (check && data.rdata.robotModule.uwb)
            {
                Debuger.Log(DebugLogEnum.GAMESERVICE, "机器人UWB模块上线前：" + UwbModuleFlag);

                UwbModuleFlag = 1;
                Debuger.Log(DebugLogEnum.GAMESERVICE, "机器人UWB模块上线后：" + UwbModuleFlag);
                message = "机器人UWB模块恢复连接";
                AppendMessage(message, MessageColorType.Green);
            }
            else if (!check && !data.rdata.robotModule.uwb)
            {
                Debuger.Log(DebugLogEnum.GAMESERVICE, "机器人UWB模块离线前：" + UwbModuleFlag);
                UwbModuleFlag = 0;
                Debuger.Log(DebugLogEnum.GAMESERVICE, "机器人UWB模块离线后：" + UwbModuleFlag);
                message = "机器人UWB模块离线";
                AppendMessage(message, MessageColorType.Red);
            }
        }
    }

    /// <summary>
    /// Same comparison for the capacitor flag, without a count check.
    /// </summary>
    void ProcessCAPModule()
    {
        bool check = ((CapModuleFlag & 1) == 0);
        string message;

        if (check && data.rdata.robotModule.cap)
        {
            Debuger.Log(DebugLogEnum.GAMESERVICE, "机器人CAP模块上线前："+CapModuleFlag);
            CapModuleFlag = 1;
            Debuger.Log(DebugLogEnum.GAMESERVICE, "机器人CAP模块上线后：" + CapModuleFlag);
            message = "机器人CAP模块恢复连接";
            AppendMessage(message, MessageColorType.Green);
        }
        else if (!check && !data.rdata.robotModule.cap)
        {
            Debuger.Log(DebugLogEnum.GAMESERVICE, "机器人CAP模块离线前：" + CapModuleFlag);
            CapModuleFlag = 0;
            Debuger.Log(DebugLogEnum.GAMESERVICE, "机器人CAP模块离线后：" + CapModuleFlag);
            message = "机器人CAP模块离线";
            AppendMessage(message, MessageColorType.Red);
        }
    }


    void ProcessModuleOffline(ref byte flag, bool isonline, string name, int num)
    {
        // Any count other than 1, including 0, leaves the flag untouched and posts nothing.
        if (num == 1)
        {
            string str;
            bool check = ((flag & 1) == 0);

            if (check && isonline)
            {
                // Assigning 1 or 0 replaces the whole byte, which matches the check above because
                // only bit 0 is read.
                flag = 1;
                str = $"机器人{name}模块恢复连接";
                AppendMessage(str, MessageColorType.Green);
            }
            else if (!check && !isonline)
            {
                flag = 0;
                str = $"机器人{name}模块离线";
                AppendMessage(str, MessageColorType.Red);
            }
        }
    }

    void OnDestroy()
    {
        // notifier is created in Start, so it is null if the object is destroyed before Start
        // runs.
        if (notifier != null)
        {
            notifier.Clear();
        }
    }
}
