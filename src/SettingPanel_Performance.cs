/*
 * Drives three dropdowns, one for the chassis and two for the shooters, that show and change a
 * robot's performance types and keep them in step with the server. Start wires the dropdown
 * listeners and registers network handlers on a Notifier. Server data notifications and
 * game-progress replies call SetPerformance, which decodes the Base64 type strings held in
 * ClientDataManager and then selects or locks the matching option without firing listeners. A
 * change made by the user runs an OnChange handler, which maps the option index back to the same
 * string and sends a request. Update enables or greys the whole panel by robot role and login
 * state, and re-syncs when the robot connects.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UI.AppCenter;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 设置面板的性能设置
/// </summary>
public class SettingPanel_Performance : MonoBehaviour
{
    /// <summary>
    /// Created in Start and cleared in OnDestroy; it stays null until Start runs.
    /// </summary>
    private INotifier notifier;
    private ClientDataManager m_data;
    /// <summary>
    /// True while the dropdowns are in their usable, white state. Update flips it only when login
    /// or role changes, so the greying and re-enabling run once per change rather than every frame.
    /// </summary>
    private bool m_active = false;
    public Dropdown Chassis;
    public Dropdown Shoot1;
    public Dropdown Shoot2;

    public Text ChassisText;
    public Text Shoot1Text;
    public Text Shoot2Text;

    /// <summary>
    /// Both colours are assigned in Start, and the Disable, Enable and Lock helpers apply them to
    /// the caption text.
    /// </summary>
    private Color gray;
    private Color white;
    /// <summary>
    /// Last robot connection state seen by Update, used to detect the moment the robot connects.
    /// </summary>
    private bool isrobotlogin = false;

    private bool hasstarted = false;

    // Start is called before the first frame update
    void Start()
    {
        hasstarted = true;
        // Must be set before any helper runs. OnEnable, InitDropDown and SetPerformance return
        // early while it is null, and the OnChange handlers and Update use it without a check.
        m_data = ClientDataManager.Instance;
        m_active = true;
        gray = new Color(0.345f, 0.345f, 0.345f);
        white = new Color(1f, 1f, 1f);
        //初始化下拉框事件
        Chassis.onValueChanged.AddListener(OnChangeChassis);
        Shoot1.onValueChanged.AddListener(OnChangeShoot1);
        Shoot2.onValueChanged.AddListener(OnChangeShoot2);

        isrobotlogin = false;

        // Routes four server messages to the handlers below. The ack for setting a type only logs,
        // while the data notify and the progress reply refresh the dropdowns.
        notifier = new Notifier(ThreadPool.MainLoop);
        notifier.AddEvent(ProtoDef.S2C_性能体系_Ack_设置底盘类型, OnSyncPerformance2021Ack);
        notifier.AddEvent(ProtoDef.S2C_性能体系_Notify_数据, OnPerformanceSync);
        notifier.AddEvent(ProtoDef.LoginClientAck, OnLoginResult);
        notifier.AddEvent(ProtoDef.CurGameProgressAck, OnCurGameProgress);

        // Options are built before SetPerformance so that its index selections refer to the
        // freshly built list.
        InitDropDown();
        SetPerformance();
    }
    void OnEnable()
    {
        // Unity calls OnEnable before the first Start, while m_data is still null, so the first
        // refresh is left to Start; later enables rebuild from current data.
        if (m_data == null)
        {
            return;
        }
        InitDropDown();
        SetPerformance();
    }
    #region 容错机制
    /// <summary>
    /// Records the game phase before refreshing, because SetPerformance picks locked or editable
    /// dropdowns from GameProgressStatus.
    /// </summary>
    private void OnCurGameProgress(RecvProtoEvent ev)
    {
        CurrentProgress proto = (CurrentProgress)ev.proto;
        m_data.GameProgressStatus = proto.curProgress;
        if (proto.curProgress == (int)GameStatus.Playing)
        {
            SetPerformance();
            return;
        }
        SetPerformance();
    }
    private void OnLoginResult(RecvProtoEvent ev)
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, "收到登录回包");
        ClientLoginAck proto = (ClientLoginAck)ev.proto;
        int retCode = proto.result;
    }
    #endregion

    void InitDropDown()
    {
        if (m_data == null)
        {
            return;
        }
        // Hero gets three chassis options and other roles get five. The order must match the
        // indices SetPerformance selects and OnChangeChassis decodes; for example, index 2 is
        // "功率优先" in both lists.
        if (m_data.rdata.robotType == (int)RobotType.Hero)
        {
            this.Chassis.ClearOptions();
            this.Chassis.AddOptions(new List<Dropdown.OptionData>() {
                    new Dropdown.OptionData("初始设置"),
                    new Dropdown.OptionData("血量优先"),
                    new Dropdown.OptionData("功率优先"),
                });
            return;
        }
        this.Chassis.ClearOptions();
        this.Chassis.AddOptions(new List<Dropdown.OptionData>() {
                    new Dropdown.OptionData("初始设置"),
                    new Dropdown.OptionData("血量优先"),
                    new Dropdown.OptionData("功率优先"),
                    new Dropdown.OptionData("平衡底盘"),
                    new Dropdown.OptionData("自动底盘"),
            });
    }
    void SetPerformance()
    {
        // Nothing is shown until data exists, the client is logged in and the robot is Hero or
        // Villain; otherwise the dropdowns keep whatever they last displayed.
        if (m_data == null)
        {
            return;
        }
        if (m_data.rdata.performance.data == null)
        {
            return;
        }
        if (m_data.LoginStatus != (int)ConnectStatus.Logined)
        {
            return;
        }
        if (m_data.rdata.robotType != (int)RobotType.Hero && m_data.rdata.robotType != (int)RobotType.Villain)
        {
            return;
        }
        string actionstr = "";
        // During Playing, any type other than "初始设置" locks its dropdown to a one-item list holding
        // that type, so index 0 is the only valid selection. "初始设置" leaves the full list editable
        // at index 0.
        if (m_data.GameProgressStatus == (int)GameStatus.Playing)
        {
            //底盘性能
            actionstr = UserIDConvertor.GetGB2312FromBase64(m_data.rdata.performance.data[0].性能类型);
            switch (actionstr)
            {
                case "初始设置":
                    EnableDropDownChassis(this.Chassis);
                    // SetValueWithoutNotify keeps OnChangeChassis from firing, so showing server
                    // state never sends a new request back.
                    this.Chassis.SetValueWithoutNotify(0);
                    break;
                case "血量优先":
                    LockDropDownChassis(this.Chassis, "血量优先");
                    this.Chassis.SetValueWithoutNotify(0);
                    break;
                case "功率优先":
                    LockDropDownChassis(this.Chassis, "功率优先");
                    this.Chassis.SetValueWithoutNotify(0);
                    break;
                case "平衡底盘":
                    LockDropDownChassis(this.Chassis, "平衡底盘");
                    this.Chassis.SetValueWithoutNotify(0);
                    break;
                case "自动底盘":
                    LockDropDownChassis(this.Chassis, "自动底盘");
                    this.Chassis.SetValueWithoutNotify(0);
                    break;
            }
            //副枪口性能
            actionstr = UserIDConvertor.GetGB2312FromBase64(m_data.rdata.performance.data[1].性能类型);
            switch (actionstr)
            {
                case "初始设置":
                    EnableDropDownShoot(this.Shoot1);
                    this.Shoot1.SetValueWithoutNotify(0);
                    break;
                case "爆发优先":
                    LockDropDownShoot(this.Shoot1, "爆发优先");
                    this.Shoot1.SetValueWithoutNotify(0);
                    break;
                case "弹速优先":
                    LockDropDownShoot(this.Shoot1, "弹速优先");
                    this.Shoot1.SetValueWithoutNotify(0);
                    break;
                case "冷却优先":
                    LockDropDownShoot(this.Shoot1, "冷却优先");
                    this.Shoot1.SetValueWithoutNotify(0);
                    break;
                case "自动模式":
                    LockDropDownShoot(this.Shoot1, "自动模式");
                    this.Shoot1.SetValueWithoutNotify(0);
                    break;
            }
            //主枪口性能
            if (m_data.rdata.robotModule.hasExShooter)
            {
                actionstr = UserIDConvertor.GetGB2312FromBase64(m_data.rdata.performance.data[2].性能类型);
                switch (actionstr)
                {
                    case "初始设置":
                        EnableDropDownShoot(this.Shoot2);
                        this.Shoot2.SetValueWithoutNotify(0);
                        break;
                    case "爆发优先":
                        LockDropDownShoot(this.Shoot2, "爆发优先");
                        this.Shoot2.SetValueWithoutNotify(0);
                        break;
                    case "弹速优先":
                        LockDropDownShoot(this.Shoot2, "弹速优先");
                        this.Shoot2.SetValueWithoutNotify(0);
                        break;
                    case "冷却优先":
                        LockDropDownShoot(this.Shoot2, "冷却优先");
                        this.Shoot2.SetValueWithoutNotify(0);
                        break;
                    case "自动模式":
                        LockDropDownShoot(this.Shoot2, "自动模式");
                        this.Shoot2.SetValueWithoutNotify(0);
                        break;
                }
            }
            else
            {
                DisableDropDown(this.Shoot2);
            }
            // Returns so the editable branch below does not overwrite the locked lists.
            return;
        }
        
        //底盘性能
        actionstr = UserIDConvertor.GetGB2312FromBase64(m_data.rdata.performance.data[0].性能类型);
        switch (actionstr)
        {
            case "初始设置":
                EnableDropDownChassis(this.Chassis);
                this.Chassis.SetValueWithoutNotify(0);
                break;
            case "血量优先":
                EnableDropDownChassis(this.Chassis);
                this.Chassis.SetValueWithoutNotify(1);
                break;
            case "功率优先":
                EnableDropDownChassis(this.Chassis);
                this.Chassis.SetValueWithoutNotify(2);
                break;
            case "平衡底盘":
                EnableDropDownChassis(this.Chassis);
                this.Chassis.SetValueWithoutNotify(3);
                break;
            case "自动底盘":
                EnableDropDownChassis(this.Chassis);
                this.Chassis.SetValueWithoutNotify(4);
                break;
        }
        //副枪口性能
        actionstr = UserIDConvertor.GetGB2312FromBase64(m_data.rdata.performance.data[1].性能类型);
        switch (actionstr)
        {
            case "初始设置":
                EnableDropDownShoot(this.Shoot1);
                this.Shoot1.SetValueWithoutNotify(0);
                break;
            case "爆发优先":
                EnableDropDownShoot(this.Shoot1);
                this.Shoot1.SetValueWithoutNotify(1);
                break;
            case "弹速优先":
                EnableDropDownShoot(this.Shoot1);
                this.Shoot1.SetValueWithoutNotify(2);
                break;
            case "冷却优先":
                EnableDropDownShoot(this.Shoot1);
                this.Shoot1.SetValueWithoutNotify(3);
                break;
            case "自动模式":
                EnableDropDownShoot(this.Shoot1);
                this.Shoot1.SetValueWithoutNotify(4);
                break;
        }
        //主枪口性能
        if (m_data.rdata.robotModule.hasExShooter)
        {
            actionstr = UserIDConvertor.GetGB2312FromBase64(m_data.rdata.performance.data[2].性能类型);
            switch (actionstr)
            {
                case "初始设置":
                    EnableDropDownShoot(this.Shoot2);
                    this.Shoot2.SetValueWithoutNotify(0);
                    break;
                case "爆发优先":
                    EnableDropDownShoot(this.Shoot2);
                    this.Shoot2.SetValueWithoutNotify(1);
                    break;
                case "弹速优先":
                    EnableDropDownShoot(this.Shoot2);
                    this.Shoot2.SetValueWithoutNotify(2);
                    break;
                case "冷却优先":
                    EnableDropDownShoot(this.Shoot2);
                    this.Shoot2.SetValueWithoutNotify(3);
                    break;
                case "自动模式":
                    EnableDropDownShoot(this.Shoot2);
                    this.Shoot2.SetValueWithoutNotify(4);
                    break;
            }
        }
        else
        {
            DisableDropDown(this.Shoot2);
        }
    }

    /// <summary>
    /// 发射机构1设置--对应副武器
    /// </summary>
    /// <param name="arg0"></param>
    private void OnChangeShoot1(int arg0)
    {
        //设置位机器人类型不计入
        if (m_data.rdata.robotType != (int)RobotType.Villain && m_data.rdata.robotType != (int)RobotType.Hero)
        {
            Debuger.LogFormat(DebugLogEnum.GAMESERVICE, "该机器人类型无法设置枪口 机器人类型{0}", m_data.rdata.robotType);
            return;
        }
        // An arg0 outside 0–4 matches no case and sends "初始设置".
        string type = "初始设置";
        switch (arg0)
        {
            case 0:
                type = "初始设置";
                Debuger.Log(DebugLogEnum.GAMESERVICE, "[发射机构1设置]  初始设置");
                break;
            case 1:
                type = "爆发优先";
                Debuger.Log(DebugLogEnum.GAMESERVICE, "[发射机构1设置]  爆发优先");
                break;
            case 2:
                type = "弹速优先";
                Debuger.Log(DebugLogEnum.GAMESERVICE, "[发射机构1设置]  弹速优先");
                break;
            case 3:
                type = "冷却优先";
                Debuger.Log(DebugLogEnum.GAMESERVICE, "[发射机构1设置]  冷却优先");
                break;
            case 4:
                type = "自动模式";
                Debuger.Log(DebugLogEnum.GAMESERVICE, "[发射机构1设置]  自动步兵");
                break;
        }

        C2S_性能体系_Req_设置性能类型 protoReq = new C2S_性能体系_Req_设置性能类型();

        protoReq.clientid = m_data.rdata.robotID;
        protoReq.性能类型 = UserIDConvertor.GetBase64FromStr(type);
        // For Hero this shooter request targets "42mm"; for Villain it targets "17mm". Both are
        // Base64-encoded like the type.
        if (m_data.rdata.robotType == (int)RobotType.Hero)
        {
            protoReq.目标类型 = UserIDConvertor.GetBase64FromStr("42mm");
        }
        else
        {
            protoReq.目标类型 = UserIDConvertor.GetBase64FromStr("17mm");
        }
        // 是否设置副武器 is 0 here and 1 in OnChangeShoot2. It is the field that tells the two shooter
        // requests apart when the target string is the same.
        protoReq.是否设置副武器 = 0;

        // The chassis handler and both shooter handlers send the same message id. The requests
        // differ only in 目标类型 and 是否设置副武器.
        UINetManager.Instance.SendProto(ProtoDef.C2S_性能体系_Req_设置底盘类型, ProtoManager.StructToBytes(protoReq));
    }
    /// <summary>
    /// 发射机构2设置--对应主武器
    /// </summary>
    /// <param name="arg0"></param>
    private void OnChangeShoot2(int arg0)
    {
        //设置位机器人类型不计入
        if (m_data.rdata.robotType != (int)RobotType.Villain && m_data.rdata.robotType!=(int)RobotType.Hero)
        {
            Debuger.LogFormat(DebugLogEnum.GAMESERVICE, "该机器人类型无法设置枪口 机器人类型{0}", m_data.rdata.robotType);
            return;
        }
        string type = "初始设置";
        switch (arg0)
        {
            case 0:
                type = "初始设置";
                Debuger.Log(DebugLogEnum.GAMESERVICE, "[发射机构2设置]  初始设置");
                break;
            case 1:
                type = "爆发优先";
                Debuger.Log(DebugLogEnum.GAMESERVICE, "[发射机构2设置]  爆发优先");
                break;
            case 2:
                type = "弹速优先";
                Debuger.Log(DebugLogEnum.GAMESERVICE, "[发射机构2设置]  弹速优先");
                break;
            case 3:
                type = "冷却优先";
                Debuger.Log(DebugLogEnum.GAMESERVICE, "[发射机构2设置]  冷却优先");
                break;
            case 4:
                type = "自动模式";
                Debuger.Log(DebugLogEnum.GAMESERVICE, "[发射机构2设置]  自动步兵");
                break;
        }

        C2S_性能体系_Req_设置性能类型 protoReq = new C2S_性能体系_Req_设置性能类型();

        protoReq.clientid = m_data.rdata.robotID;
        // The main-shooter request targets "17mm" whatever the role.
        protoReq.目标类型 = UserIDConvertor.GetBase64FromStr("17mm");
        protoReq.性能类型 = UserIDConvertor.GetBase64FromStr(type);
        protoReq.是否设置副武器 = 1;

        UINetManager.Instance.SendProto(ProtoDef.C2S_性能体系_Req_设置底盘类型, ProtoManager.StructToBytes(protoReq));
    }
    /// <summary>
    /// 底盘性能
    /// </summary>
    /// <param name="arg0"></param>
    void OnChangeChassis(int arg0)
    {
        //设置位机器人类型不计入
        if (m_data.rdata.robotType != (int)RobotType.Villain && m_data.rdata.robotType != (int)RobotType.Hero)
        {
            Debuger.LogFormat(DebugLogEnum.GAMESERVICE, "该机器人类型无法设置底盘 机器人类型{0}", m_data.rdata.robotType);
            return;
        }
        string type = "初始设置";
        switch (arg0)
        {
            case 0:
                type = "初始设置";
                Debuger.Log(DebugLogEnum.GAMESERVICE, "[底盘设置]  初始设置");
                break;
            case 1:
                type = "血量优先";
                Debuger.Log(DebugLogEnum.GAMESERVICE, "[底盘设置]  血量优先");
                break;
            case 2:
                type = "功率优先";
                Debuger.Log(DebugLogEnum.GAMESERVICE, "[底盘设置]  功率优先");
                break;
            case 3:
                type = "平衡底盘";
                Debuger.Log(DebugLogEnum.GAMESERVICE, "[底盘设置]  平衡底盘");
                break;
            case 4:
                type = "自动底盘";
                Debuger.Log(DebugLogEnum.GAMESERVICE, "[底盘设置]  自动底盘");
                break;
        }

        C2S_性能体系_Req_设置性能类型 protoReq = new C2S_性能体系_Req_设置性能类型();

        protoReq.clientid = m_data.rdata.robotID;
        protoReq.性能类型 = UserIDConvertor.GetBase64FromStr(type);
        // The chassis target is a role string rather than a calibre, again Base64-encoded.
        if (m_data.rdata.robotType == (int)RobotType.Hero)
        {
            protoReq.目标类型 = UserIDConvertor.GetBase64FromStr("英雄");
        }
        else
        {
            protoReq.目标类型 = UserIDConvertor.GetBase64FromStr("步兵");
        }

        // 是否设置副武器 is not assigned here, so it keeps its default value.
        UINetManager.Instance.SendProto(ProtoDef.C2S_性能体系_Req_设置底盘类型, ProtoManager.StructToBytes(protoReq));
    }
    // Update is called once per frame
    void Update()
    {
        // Update uses m_data without a null check and relies on Start having run first, which
        // Unity ensures before the first Update.
        if (m_data.rdata.robotType == (int)RobotType.Hero || m_data.rdata.robotType == (int)RobotType.Villain)
        {
            // Losing the login greys the labels and disables all three dropdowns once; clearing
            // m_active stops this block repeating each frame.
            if (m_active && m_data.LoginStatus != (int)ConnectStatus.Logined)
            {
                m_active = false;
                this.ChassisText.color = gray;
                this.Shoot1Text.color = gray;
                this.Shoot2Text.color = gray;
                DisableDropDown(this.Chassis);
                DisableDropDown(this.Shoot1);
                DisableDropDown(this.Shoot2);
            }
            // Re-enabling restores interactivity and colours, then rebuilds the options from current
            // data as OnEnable does.
            if (!m_active && m_data.LoginStatus == (int)ConnectStatus.Logined)
            {
                m_active = true;
                this.ChassisText.color = white;
                this.Shoot1Text.color = white;
                this.Shoot2Text.color = white;
                this.Chassis.interactable = true;
                this.Shoot1.interactable = true;
                this.Shoot2.interactable = true;
                InitDropDown();
                SetPerformance();
            }
        }
        else
        {
            // Other roles get the same greyed state once and keep it; only a change of role back
            // to Hero or Villain re-enables them.
            if (m_active)
            {
                m_active = false;
                ChassisText.color = gray;
                Shoot1Text.color = gray;
                Shoot2Text.color = gray;
                DisableDropDown(Chassis);
                DisableDropDown(Shoot1);
                DisableDropDown(Shoot2);
            }
        }
        // Refreshes only when connState goes from false to true; a disconnect just records the new
        // state.
        if (isrobotlogin != m_data.rdata.robotStatus.connState)
        {
            isrobotlogin = m_data.rdata.robotStatus.connState;
            if (isrobotlogin == true)
            {
                SetPerformance();
            }
        }

    }
    /// <summary>
    /// 设置机器人2021性能体系
    /// </summary>
    /// <param name="ev"></param>
    void OnSyncPerformance2021Ack(RecvProtoEvent ev)
    {
        S2C_性能体系_Ack_设置性能类型 protoAck = (S2C_性能体系_Ack_设置性能类型)ev.proto;
        // The ack only logs; the dropdowns are updated when the data notify arrives.
        Debuger.Log(DebugLogEnum.GAMESERVICE, "性能设置成功");
    }

    /// <summary>
    /// 性能同步
    /// </summary>
    /// <param name="ev"></param>
    void OnPerformanceSync(RecvProtoEvent ev)
    {
        S2C_性能体系_Notify_数据 performances = (S2C_性能体系_Notify_数据)ev.proto;

        int uid = performances.clientid;
        // A clientid of 0 is dropped, and so is data for any robot other than this client's
        // rdata.robotID.
        if (uid == 0)
        {
            return;
        }
        if (uid != m_data.rdata.robotID)
        {
            return;
        }
        // Stores the notify in robotsData under its id, then refreshes the dropdowns from
        // m_data.rdata.
        m_data.robotsData[uid].performance = performances;

        SetPerformance();
    }
    /// <summary>
    /// 清空下拉项并且禁用下拉框
    /// </summary>
    /// <param name="dp"></param>
    public void DisableDropDown(Dropdown dp)
    {
        // Returns on null, unlike the Enable and Lock helpers, which use dp directly.
        if (dp == null)
        {
            return;
        }
        dp.ClearOptions();
        dp.AddOptions(new List<Dropdown.OptionData>(){
            new Dropdown.OptionData("不可设置")
        });
        // A grey caption plus non-interactable marks a slot that cannot be set. The Lock helpers
        // keep the caption white to show a fixed active choice.
        dp.captionText.color = gray;
        dp.interactable = false;
    }

    /// <summary>
    /// Rebuilds the full editable chassis list for the role. Callers set the selected index
    /// afterwards, because ClearOptions and AddOptions replace the list under the current value.
    /// </summary>
    public void EnableDropDownChassis(Dropdown dp)
    {
        dp.ClearOptions();
        if (m_data.rdata.robotType == (int)RobotType.Hero)
        {
            dp.AddOptions(new List<Dropdown.OptionData>(){
                    new Dropdown.OptionData("初始设置"),
                    new Dropdown.OptionData("血量优先"),
                    new Dropdown.OptionData("功率优先"),
                });
        }
        else
        {
            dp.AddOptions(new List<Dropdown.OptionData>(){
                    new Dropdown.OptionData("初始设置"),
                    new Dropdown.OptionData("血量优先"),
                    new Dropdown.OptionData("功率优先"),
                    new Dropdown.OptionData("平衡底盘"),
                    new Dropdown.OptionData("自动底盘"),
                });
        }
        dp.captionText.color = white;
        dp.interactable = true;
    }

    /// <summary>
    /// Shows the given type as the only option and blocks changes; callers then select index 0.
    /// </summary>
    public void LockDropDownChassis(Dropdown dp, string status)
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, "锁定底盘设置");
        dp.ClearOptions();
        dp.AddOptions(new List<Dropdown.OptionData>(){
                    new Dropdown.OptionData(status),
                });
        dp.captionText.color = white;
        dp.interactable = false;
    }

    public void EnableDropDownShoot(Dropdown dp)
    {
        dp.ClearOptions();
        // The three-option shooter list applies only to Hero and to the dropdown whose GameObject
        // is named "Shoot1Op". A dropdown under any other name gets the five-option list.
        if (m_data.rdata.robotType == (int)RobotType.Hero && dp.name == "Shoot1Op")
        {
            dp.ClearOptions();
            dp.AddOptions(new List<Dropdown.OptionData>(){
                    new Dropdown.OptionData("初始设置"),
                    new Dropdown.OptionData("爆发优先"),
                    new Dropdown.OptionData("弹速优先"),
                });
        }
        else
        {
            dp.ClearOptions();
            dp.AddOptions(new List<Dropdown.OptionData>(){
                    new Dropdown.OptionData("初始设置"),
                    new Dropdown.OptionData("爆发优先"),
                    new Dropdown.OptionData("弹速优先"),
                    new Dropdown.OptionData("冷却优先"),
                    new Dropdown.OptionData("自动模式"),
                });
        }
        dp.captionText.color = white;
        dp.interactable = true;
    }

    public void LockDropDownShoot(Dropdown dp, string status)
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, "锁定枪口设置");
        dp.ClearOptions();
        dp.AddOptions(new List<Dropdown.OptionData>(){
                    new Dropdown.OptionData(status),
                });
        dp.captionText.color = white;
        dp.interactable = false;
    }

    private void OnDestroy()
    {
        // The notifier is created only in Start, so it is null if the component is destroyed
        // before Start runs.
        if (this.notifier != null)
        {
            this.notifier.Clear();
        }
    }
}
