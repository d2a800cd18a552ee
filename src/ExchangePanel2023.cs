/*
 * Runs a keyboard-driven exchange HUD as a state machine. Its states are ExchangeBaseStatus2023
 * subclasses, created by reflection and each given this panel. Every frame, Update runs the
 * current state's DoUpdate, then CheckExchageStation checks robot HP, connection, game progress
 * and the team's server-side exchange state in ClientDataManager, and swaps the state when they
 * disagree. States read and write the panel's public fields and call SetPanel so that one of the
 * views p1 to p5 is shown. Two network events feed in: a progress acknowledgement that can force
 * Init, and an exchange notification that stores the outcome and opens Result.
 */
using DG.Tweening;
using Proto;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Vectrosity;

public class ExchangePanel2023 : MonoBehaviour
{
    [HideInInspector]
    public ClientDataManager m_data;
    private GameObject difficulty_ob;
    private GameObject difficulty_grid_ob;
    private Text miner_coin_sum;
    private Button btnConfirm;
    [HideInInspector]
    public CanvasGroup difficulty_goup;
    private const string p_difficulty_grid_item = "Prefabs/UI/Exchange/difficultyselectionitem";
    /// <summary>
    /// Holds the five selection items built in Start; each item's index matches a value of
    /// cur_selected.
    /// </summary>
    private List<DifficultySelectionItem> choose_items;
    /// <summary>
    /// -1 means nothing is chosen, and OnBtnConfirm sends nothing while it holds that value.
    /// </summary>
    private int cur_selected;
    private int total_exchange_coin;
    private int cur_state;
    /// <summary>
    /// The active state; it is replaced only through SetStatus, which runs the old state's
    /// OnDestroy first.
    /// </summary>
    private ExchangeBaseStatus2023 cur_status;
    /// <summary>
    /// Views chosen by SetPanel: 1 is idle or choosing, 2 is the push-ore prompt, 3 is confirm, 4
    /// is moving and 5 is the result.
    /// </summary>
    private GameObject p1;
    private GameObject p2;
    private GameObject p3;
    private GameObject p4;
    private GameObject p5;
    [HideInInspector]
    public Text p1_label;
    [HideInInspector]
    public Image p1_h_bg;
    /// <summary>
    /// Swapped onto p1_h_bg by the Init state to show whether pressing H is currently possible.
    /// </summary>
    [HideInInspector]
    public Sprite h_unable;
    [HideInInspector]
    public Sprite h_able;
    [HideInInspector]
    public Text p3_tip1;
    [HideInInspector]
    public Image p3_check_icon1;
    [HideInInspector]
    public Text p3_check_label1;
    [HideInInspector]
    public Image p3_check_icon2;
    [HideInInspector]
    public Text p3_check_label2;
    [HideInInspector]
    public Image y_key_bg;
    [HideInInspector]
    public Text y_key;
    [HideInInspector]
    public Text y_key_label;

    [HideInInspector]
    public Text tip2;
    [HideInInspector]
    public Text tip3;
    [HideInInspector]
    public Text tip4;

    [HideInInspector]
    public Text p4_level;
    [HideInInspector]
    public Text p4_tip;
    [HideInInspector]
    public Text p4_movetip;

    [HideInInspector]
    public Text p5_tip1;
    [HideInInspector]
    public Text p5_tip2;

    [HideInInspector]
    public Color disable_grey;
    [HideInInspector]
    public Color able_green;
    /// <summary>
    /// Static and shared by every panel; the Move and ConfirmExchange states index it with the
    /// server's exchange_level, so a level with no matching entry throws.
    /// </summary>
    [HideInInspector]
    public static List<string> difficulty_list = new List<string>();
    INotifier notifier;
    /// <summary>
    /// Written by OnMineralExchangeNotify before the Result state is built, because the Result
    /// constructor reads these three values at once.
    /// </summary>
    [HideInInspector] public int value;
    [HideInInspector] public int result_ore_type;
    [HideInInspector] public int result_level;
    private CanvasGroup canvas_group;

    // Use this for initialization
    void Start()
    {
        m_data = ClientDataManager.Instance;
        // The notifier is built on ThreadPool.MainLoop, and its subscriptions are cleared in
        // OnDestroy.
        notifier = new Notifier(ThreadPool.MainLoop);
        notifier.AddEvent(ProtoDef.MineralExchangeNotify, new Action<RecvProtoEvent>(OnMineralExchangeNotify));
        notifier.AddEvent(ProtoDef.CurGameProgressAck, new Action<RecvProtoEvent>(OnCurGameProgress));

        //---生成显示颜色
        this.disable_grey = new Color(0.5019608f, 0.5019608f, 0.5019608f);
        this.able_green = new Color(0.23529412f, 0.9254902f, 0.57254905f);

        // These are fixed child paths: if a child is renamed, Find returns null and the
        // .gameObject or GetComponent call throws here.
        difficulty_ob = transform.Find("Difficulty").gameObject;
        difficulty_grid_ob = transform.Find("Difficulty/panel/grid").gameObject;
        miner_coin_sum = transform.Find("Difficulty/tip3").GetComponent<Text>();
        btnConfirm = transform.Find("Difficulty/Button").GetComponent<Button>();
        btnConfirm.onClick.AddListener(OnBtnConfirm);
        difficulty_goup = difficulty_ob.GetComponent<CanvasGroup>();

        choose_items = new List<DifficultySelectionItem>();
        // The prefab is loaded once and cloned five times under the grid, in order, so list
        // position equals grid position.
        GameObject obj_prefab = (GameObject)Resources.Load(p_difficulty_grid_item);
        for (int i = 0; i < 5; i++)
        {
            var item = GameObject.Instantiate(obj_prefab, difficulty_grid_ob.transform, false);
            choose_items.Add(item.GetComponent<DifficultySelectionItem>());
        }
        // The first argument is the index that SetCurSelected later compares with cur_selected;
        // the other values are passed to DifficultySelectionItem as they are.
        choose_items[0].SetData(0, "零级", 75, 100, 575);
        choose_items[1].SetData(1, "一级", 100, 125, 750);
        choose_items[2].SetData(2, "二级", 150, 175, 1100);
        choose_items[3].SetData(3, "三级", 225, 250, 1625);
        choose_items[4].SetData(4, "四级", 375, 400, 100000);
        total_exchange_coin = 0;
        // Starts with no selection, so the confirm button does nothing until an item calls
        // SetCurSelected.
        cur_selected = -1;

        difficulty_list.Add("零级难度");
        difficulty_list.Add("一级难度");
        difficulty_list.Add("二级难度");
        difficulty_list.Add("三级难度");
        difficulty_list.Add("四级难度");

        //--初始化面板组
        p1 = transform.Find("p1").gameObject;
        p1_h_bg = p1.transform.Find("bg").GetComponent<Image>();
        h_unable = SpriteManager.Get("exchange_h_unable");
        h_able = SpriteManager.Get("exchange_h_able");
        p1_label = p1.transform.Find("label").GetComponent<Text>();

        p2 = transform.Find("p2").gameObject;

        p4 = transform.Find("p4").gameObject;
        p4_level = p4.transform.Find("label").GetComponent<Text>();
        p4_tip = p4.transform.Find("tip").GetComponent<Text>();
        p4_movetip = p4.transform.Find("movetip").GetComponent<Text>();

        p3 = transform.Find("p3").gameObject;
        p3_tip1 = p3.transform.Find("label5").GetComponent<Text>();
        p3_check_icon1 = p3.transform.Find("checkicon1").GetComponent<Image>();
        p3_check_label1 = p3.transform.Find("check1").GetComponent<Text>();
        p3_check_icon2 = p3.transform.Find("checkicon2").GetComponent<Image>();
        p3_check_label2 = p3.transform.Find("check2").GetComponent<Text>();
        y_key_bg = p3.transform.Find("Confirm").GetComponent<Image>();
        y_key = p3.transform.Find("Confirm/y").GetComponent<Text>();
        y_key_label = p3.transform.Find("Confirm/Label").GetComponent<Text>();
        tip2 = p3.transform.Find("label1").GetComponent<Text>();
        tip3 = p3.transform.Find("label2").GetComponent<Text>();
        tip4 = p3.transform.Find("label3").GetComponent<Text>();

        p5 = transform.Find("p5").gameObject;
        p5_tip1 = p5.transform.Find("label1").GetComponent<Text>();
        p5_tip2 = p5.transform.Find("label2").GetComponent<Text>();
        
        // The first state is created only after every widget is bound, because the Init
        // constructor calls SetPanel, which uses p1 to p5, and Update relies on cur_status being
        // set.
        SetStatus(typeof(Exchange2023StatusInit));
    }

    private void OnCurGameProgress(RecvProtoEvent ev)
    {
        var ack = (CurrentProgress)ev.proto;
        // Progress values 2, 3 and 4 are the same ones that CheckExchageStation and the Init state
        // treat as blocking exchange.
        if (ack.curProgress == 2
               || ack.curProgress == 3
               || ack.curProgress == 4)
        {
            if (cur_status.status != ExchangeState2023.Init)
                SetStatus(typeof(Exchange2023StatusInit));
        }
    }

    private void OnMineralExchangeNotify(RecvProtoEvent ev)
    {
        var notify = (MineralExchangeNotify)ev.proto;
        // Notifications for other teams are ignored.
        if (notify.teamId == m_data.ClientTeamID)
        {
            result_ore_type = notify.mineralType;
            result_level = notify.level;
            value = notify.value;
            // Result then stays on screen until its own two-second timer ends, because
            // CheckExchageStation returns early while Result is active.
            SetStatus(typeof(Exchange2023StatusResult));
        }
    }

    /// <summary>
    /// The old state's OnDestroy runs before the new one is built, so leaving ChooseMode hides the
    /// difficulty group first. The type needs a constructor that takes ExchangePanel2023, or
    /// Activator throws. A type that is not an ExchangeBaseStatus2023 leaves cur_status null.
    /// </summary>
    public void SetStatus(Type type)
    {
        if (cur_status != null)
            cur_status.OnDestroy();

        cur_status = null;
        object[] args = { this };
        cur_status = Activator.CreateInstance(type, args) as ExchangeBaseStatus2023;
    }

    /// <summary>
    /// Shows only the view for index; any value outside 1 to 5 leaves every view as it was.
    /// </summary>
    public void SetPanel(int index)
    {
        if (index == 1)
        {
            SetPanelActive(p1, true);
            SetPanelActive(p2, false);
            SetPanelActive(p3, false);
            SetPanelActive(p4, false);
            SetPanelActive(p5, false);
        }
        else if (index == 2)
        {
            SetPanelActive(p1, false);
            SetPanelActive(p2, true);
            SetPanelActive(p3, false);
            SetPanelActive(p4, false);
            SetPanelActive(p5, false);
        }
        else if (index == 3)
        {
            SetPanelActive(p1, false);
            SetPanelActive(p2, false);
            SetPanelActive(p3, true);
            SetPanelActive(p4, false);
            SetPanelActive(p5, false);
        }
        else if (index == 4)
        {
            SetPanelActive(p1, false);
            SetPanelActive(p2, false);
            SetPanelActive(p3, false);
            SetPanelActive(p4, true);
            SetPanelActive(p5, false);
        }
        else if (index == 5)
        {
            SetPanelActive(p1, false);
            SetPanelActive(p2, false);
            SetPanelActive(p3, false);
            SetPanelActive(p4, false);
            SetPanelActive(p5, true);
        }
    }

    /// <summary>
    /// SetActive is called only when the active flag actually changes, so repeated per-frame calls
    /// do not toggle the object again.
    /// </summary>
    public void SetPanelActive(GameObject panel, bool active)
    {
        if (active)
        {
            if (!panel.activeSelf)
                panel.SetActive(true);
        }
        else
        {
            if (panel.activeSelf)
                panel.SetActive(false);
        }
    }


    /// <summary>
    /// Picks the robot id for GM commands by team: 13 for the red camp and 113 otherwise.
    /// </summary>
    public int GetExchangeRobotID()
    {
        if (m_data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
            return 13;

        return 113;
    }

    /// <summary>
    /// Example: the red team with item 2 selected sends "-exchangeproaction 13 1 2", since
    /// StartExchange is 1. The state does not change here; it follows once the server state
    /// changes.
    /// </summary>
    private void OnBtnConfirm()
    {
        if (cur_selected == -1)
            return;

        Utility.SendGMOrder("-exchangeproaction {0} {1} {2}", GetExchangeRobotID(), Exchange2023Command.StartExchange, cur_selected);
    }

    /// <summary>
    /// Stores the choice, then repaints all items; each item decides through CheckSelected whether
    /// it is the chosen one.
    /// </summary>
    public void SetCurSelected(int cur)
    {
        cur_selected = cur;
        for (int i = 0; i < choose_items.Count; ++i)
        {
            if (choose_items[i].CheckSelected(cur_selected))
                choose_items[i].SetChecked();
            else
                choose_items[i].SetUnChecked();
        }
    }

    public int GetCurSelected()
    {
        return cur_selected;
    }

    public int GetTotalExchangeCoin()
    {
        // The total comes from the team's entry in exchange_pro_data, keyed by ClientTeamID,
        // rather than from total_exchange_coin.
        return m_data.exchange_pro_data[m_data.ClientTeamID].coins_exchange;
    }

    public void EnableCanvasGroup(CanvasGroup c, bool flag)
    {
        if (flag)
        {
            c.interactable = true;
            c.alpha = 1f;
            c.blocksRaycasts = true;

            // Cursor visibility for PopType.Exchange follows the group, so the cursor shows only
            // while the difficulty group can be clicked.
            Utility.SetCursorVisible(PopType.Exchange, true);
        }
        else
        {
            c.interactable = false;
            c.alpha = 0f;
            c.blocksRaycasts = false;

            Utility.SetCursorVisible(PopType.Exchange, false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (cur_status != null)
        {
            // The state updates first, so any switch it makes this frame is checked again by
            // CheckExchageStation in the same frame.
            cur_status.DoUpdate();
        }

        CheckExchageStation();

        this.miner_coin_sum.text = "矿石兑换累计经济" + GetTotalExchangeCoin();
    }

    /// <summary>
    /// Checks in priority order: Result is never interrupted; a dead or disconnected robot, or
    /// progress 2, 3 or 4, forces Init; after that the server state decides. Server states that
    /// match no branch, such as ClearPoint, leave the current state as it is.
    /// </summary>
    void CheckExchageStation()
    {
        if (cur_status.status == ExchangeState2023.Reuslt)
            return;

        // curHP 0 or a lost connection stops any flow, in any state except Result.
        if (m_data.rdata.curHP == 0 || !m_data.rdata.robotStatus.connState)
        {
            if (cur_status.status != ExchangeState2023.Init)
                SetStatus(typeof(Exchange2023StatusInit));
            return;
        }


        if (m_data.GameProgressStatus == 2
            || m_data.GameProgressStatus == 4
            || m_data.GameProgressStatus == 3)
        {
            if (cur_status.status != ExchangeState2023.Init)
                SetStatus(typeof(Exchange2023StatusInit));

            return;
        }

          //--优先判断组件状态

        if (m_data.exchange_pro_data[m_data.ClientTeamID].state == Exchange2023StatusFromServer.Init
            || m_data.exchange_pro_data[m_data.ClientTeamID].state == Exchange2023StatusFromServer.ResetPoint)
        {
            // ChooseMode is allowed during server Init or ResetPoint, so an open difficulty choice
            // is not cancelled by these checks.
            if (cur_status.status != ExchangeState2023.Init
                && cur_status.status != ExchangeState2023.ChooseMode)
                SetStatus(typeof(Exchange2023StatusInit));
        }
        else if (m_data.exchange_pro_data[m_data.ClientTeamID].state == Exchange2023StatusFromServer.GoClear
            || m_data.exchange_pro_data[m_data.ClientTeamID].state == Exchange2023StatusFromServer.GoExchangePoint
            || m_data.exchange_pro_data[m_data.ClientTeamID].state == Exchange2023StatusFromServer.Resetting)
        {
            // Move stays active through all three moving server states, and its DoUpdate changes
            // only the label.
            if (cur_status.status != ExchangeState2023.Running)
                SetStatus(typeof(Exchange2023StatusMove));
        }
        else if (m_data.exchange_pro_data[m_data.ClientTeamID].state == Exchange2023StatusFromServer.Stop)
        {
            if (cur_status.status != ExchangeState2023.Init)
                SetStatus(typeof(Exchange2023StatusInit));
        }
        else if (m_data.exchange_pro_data[m_data.ClientTeamID].state == Exchange2023StatusFromServer.ExchangePoint
            && cur_status.status != ExchangeState2023.ConfirmExchange
            && cur_status.status != ExchangeState2023.PushOre
            && cur_status.status != ExchangeState2023.ChooseMode)
        {
            SetStatus(typeof(Exchange2023StatusConfirmExchange));
        }
    }

    /// <summary>
    /// Resets every selection item; ChooseMode calls this each time it opens.
    /// </summary>
    public void InitDifficultyPanel()
    {
        for (int i = 0; i < choose_items.Count; ++i)
            choose_items[i].Init();
    }

    void OnDestroy()
    {
        if (notifier != null)
        {
            // Clears the subscriptions so the handlers stop calling into this panel after it is
            // destroyed.
            notifier.Clear();
        }
    }
}


/// <summary>
/// These ids are stored in ExchangeBaseStatus2023.status and are what CheckExchageStation compares
/// against.
/// </summary>
public class ExchangeState2023
{
    public static int Init = 1;
    public static int ChooseMode = 2;
    public static int Running = 3;
    public static int ConfirmExchange = 4;
    public static int PushOre = 5;
    public static int Reuslt = 6;
}

/// <summary>
/// Each subclass does its setup in its constructor and sets status there; the base leaves status at
/// 0.
/// </summary>
public class ExchangeBaseStatus2023
{
    public int status;
    protected ExchangePanel2023 parent;

    public ExchangeBaseStatus2023(ExchangePanel2023 _parent)
    {
        parent = _parent;
    }

    public virtual void DoUpdate() { }

    public virtual void OnDestroy() { }
}

public class Exchange2023StatusInit : ExchangeBaseStatus2023
{
    public Exchange2023StatusInit(ExchangePanel2023 _parent) : base(_parent)
    {
        parent = _parent;
        status = ExchangeState2023.Init;
        parent.SetPanel(1);
    }

    /// <summary>
    /// Checks the blockers in order and shows the first one that applies. H is read only when none
    /// apply: for example, logged in, robot connected, HP above 0, progress 1 and server state
    /// GoExchangePoint shows the waiting message.
    /// </summary>
    public override void DoUpdate()
    {
        if (parent.m_data.LoginStatus != (int)ConnectStatus.Logined)
        {
            parent.p1_label.text = "客户端未登录，无法兑换";
            parent.p1_h_bg.sprite = parent.h_unable;
            return;
        }
        if (!parent.m_data.rdata.robotStatus.connState)
        {
            parent.p1_label.text = "工程车未登录，无法兑换";
            parent.p1_h_bg.sprite = parent.h_unable;
            return;
        }
        if(parent.m_data.rdata.curHP == 0)
        {
            parent.p1_label.text = "工程车阵亡，无法兑换";
            parent.p1_h_bg.sprite = parent.h_unable;
            return;
        }

        if (parent.m_data.GameProgressStatus == 2
            || parent.m_data.GameProgressStatus == 4
            || parent.m_data.GameProgressStatus == 3)
        {
            parent.p1_label.text = "比赛准备阶段，无法兑换";
            parent.p1_h_bg.sprite = parent.h_unable;
            return;
        }

        if (parent.m_data.exchange_pro_data[parent.m_data.ClientTeamID].state == Exchange2023StatusFromServer.GoExchangePoint)
        {
            parent.p1_label.text = "请等待上一次兑换流程结束";
            parent.p1_h_bg.sprite = parent.h_unable;
            return;
        }

        parent.p1_label.text = "按\"H\"选择兑换难度";
        parent.p1_h_bg.sprite = parent.h_able;
        if (Input.GetKeyDown(KeyCode.H))
        {
            parent.SetStatus(typeof(Exchange2023StatusChooseMode));
        }
    }
}

/// <summary>
/// Shows the difficulty group on entry and hides it in OnDestroy, so it is hidden no matter how the
/// state is left. Escape goes back to Init, and the confirm button sends the chosen level.
/// </summary>
public class Exchange2023StatusChooseMode : ExchangeBaseStatus2023
{
    public Exchange2023StatusChooseMode(ExchangePanel2023 _parent) : base(_parent)
    {
        parent = _parent;
        status = ExchangeState2023.ChooseMode;

        parent.SetPanel(1);
        parent.p1_label.text = "难度等级选择中...";
        parent.p1_h_bg.sprite = parent.h_unable;
        parent.EnableCanvasGroup(parent.difficulty_goup, true);
        parent.InitDifficultyPanel();
    }

    public override void DoUpdate()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            parent.SetStatus(typeof(Exchange2023StatusInit));
        }
    }

    public override void OnDestroy()
    {
        parent.EnableCanvasGroup(parent.difficulty_goup, false);
    }
}


/// <summary>
/// Shows the team's exchange level and a label that follows the server's moving sub-state.
/// </summary>
public class Exchange2023StatusMove : ExchangeBaseStatus2023
{
    public Exchange2023StatusMove(ExchangePanel2023 _parent) : base(_parent)
    {
        parent = _parent;
        status = ExchangeState2023.Running;
        parent.SetPanel(4);
        parent.p4_level.text = ExchangePanel2023.difficulty_list[parent.m_data.exchange_pro_data[parent.m_data.ClientTeamID].exchange_level];
        parent.p4_tip.text = "运动中...";
        SetMoveLabel();
        parent.EnableCanvasGroup(parent.difficulty_goup, false);
    }

    public void SetMoveLabel()
    {
        // A server state outside these three keeps the last label text.
        if (parent.m_data.exchange_pro_data[parent.m_data.ClientTeamID].state == Exchange2023StatusFromServer.GoClear)
        {
            parent.p4_movetip.text = "前往清矿点";
        }
        else if (parent.m_data.exchange_pro_data[parent.m_data.ClientTeamID].state == Exchange2023StatusFromServer.GoExchangePoint)
        {
            parent.p4_movetip.text = "前往兑矿点";
        }
        else if (parent.m_data.exchange_pro_data[parent.m_data.ClientTeamID].state == Exchange2023StatusFromServer.Resetting)
        {
            parent.p4_movetip.text = "前往复位点";
        }
    }

    public override void DoUpdate()
    {
        SetMoveLabel();
    }
}


/// <summary>
/// The constructor greys out both check marks and the Y key; DoUpdate recolours them every frame
/// from the RFID and IR flags.
/// </summary>
public class Exchange2023StatusConfirmExchange : ExchangeBaseStatus2023
{
    public Exchange2023StatusConfirmExchange(ExchangePanel2023 _parent) : base(_parent)
    {
        parent = _parent;
        status = ExchangeState2023.ConfirmExchange;
        parent.SetPanel(3);

        parent.p3_tip1.text = "放入矿石后请按\"Y\"确定";
        parent.p3_check_icon1.gameObject.SetActive(false);
        parent.p3_check_icon2.gameObject.SetActive(false);
        parent.p3_check_label1.color = parent.disable_grey;
        parent.p3_check_label2.color = parent.disable_grey;

        parent.y_key_bg.sprite = SpriteManager.Get("bg_grey");
        parent.y_key.color = parent.disable_grey;
        parent.y_key_label.color = parent.disable_grey;

        parent.tip3.text = "按\"T\"切换";
        parent.tip4.text = "按\"L\"推出矿石|退出兑换";
        parent.tip2.color = Color.white;
        parent.tip3.color = Color.white;
        parent.tip4.color = Color.white;
    }

    public override void DoUpdate()
    {
        // T is greyed out, and also ignored below, while either the RFID or the IR flag is 1.
        if (parent.m_data.exchange_pro_data[parent.m_data.ClientTeamID].mineral_rfid_state == 1
            || parent.m_data.exchange_pro_data[parent.m_data.ClientTeamID].IrState == 1)
            parent.tip3.color = parent.disable_grey;
        else
            parent.tip3.color = Color.white;

        if (Input.GetKeyDown(KeyCode.T))
        {
            if (parent.m_data.exchange_pro_data[parent.m_data.ClientTeamID].mineral_rfid_state == 1
                || parent.m_data.exchange_pro_data[parent.m_data.ClientTeamID].IrState == 1)
                return;

            parent.SetStatus(typeof(Exchange2023StatusChooseMode));
        }
        if (Input.GetKeyDown(KeyCode.L))
        {
            parent.SetStatus(typeof(Exchange2023StatusPushOre));
        }
        // Y sends ConfirmExchange whatever the sensors report; the green highlight is only a
        // visual cue. Example: the red team sends "-exchangeproaction 13 3 0".
        if (Input.GetKeyDown(KeyCode.Y))
        {
            Utility.SendGMOrder("-exchangeproaction {0} {1} 0", parent.GetExchangeRobotID(), Exchange2023Command.ConfirmExchange);
        }

        if (parent.m_data.exchange_pro_data[parent.m_data.ClientTeamID].mineral_rfid_state == 0)
        {
            parent.p3_check_icon2.gameObject.SetActive(false);
            parent.p3_check_label2.color = parent.disable_grey;
        }
        else
        {
            parent.p3_check_icon2.gameObject.SetActive(true);
            parent.p3_check_label2.color = parent.able_green;
        }

        if (parent.m_data.exchange_pro_data[parent.m_data.ClientTeamID].IrState == 0)
        {
            parent.p3_check_icon1.gameObject.SetActive(false);
            parent.p3_check_label1.color = parent.disable_grey;
        }
        else
        {
            parent.p3_check_icon1.gameObject.SetActive(true);
            parent.p3_check_label1.color = parent.able_green;
        }

        // The Y key turns green only when both flags are 1.
        if (parent.m_data.exchange_pro_data[parent.m_data.ClientTeamID].mineral_rfid_state == 1 
            && parent.m_data.exchange_pro_data[parent.m_data.ClientTeamID].IrState == 1)
        {
            parent.y_key_bg.sprite = SpriteManager.Get("bg_green");
            parent.y_key.color = parent.able_green;
            parent.y_key_label.color = parent.able_green;
        }
        else
        {
            parent.y_key_bg.sprite = SpriteManager.Get("bg_grey");
            parent.y_key.color = parent.disable_grey;
            parent.y_key_label.color = parent.disable_grey;
        }

        parent.tip2.text = ExchangePanel2023.difficulty_list[parent.m_data.exchange_pro_data[parent.m_data.ClientTeamID].exchange_level];
    }
}

/// <summary>
/// Y sends QuitExchange and leaves the next state to the server; N goes back to the confirm view.
/// </summary>
public class Exchange2023StatusPushOre : ExchangeBaseStatus2023
{
    public Exchange2023StatusPushOre(ExchangePanel2023 _parent) : base(_parent)
    {
        parent = _parent;
        status = ExchangeState2023.PushOre;
        parent.SetPanel(2);
    }

    public override void DoUpdate()
    {
        if(Input.GetKeyDown(KeyCode.Y))
        {
            Utility.SendGMOrder("-exchangeproaction {0} {1} 0", parent.GetExchangeRobotID(), Exchange2023Command.QuitExchange);
        }
        if(Input.GetKeyDown(KeyCode.N))
        {
            parent.SetStatus(typeof(Exchange2023StatusConfirmExchange));
        }
    }
}


public class Exchange2023StatusResult : ExchangeBaseStatus2023
{
    float timeout_timer = 0;
    /// <summary>
    /// diffculty is indexed by result_level and ore_type_str by result_ore_type itself, so a value
    /// with no matching entry throws.
    /// </summary>
    static List<string> diffculty = new List<string> { "零级", "一级", "二级", "三级", "四级" };
    static List<string> ore_type_str = new List<string> { "", "金矿石", "银矿石" };
    public Exchange2023StatusResult(ExchangePanel2023 _parent) : base(_parent)
    {
        parent = _parent;
        status = ExchangeState2023.Reuslt;
        parent.SetPanel(5);
        // There are three cases: Gold or Silver shows success with the coin value, 0 shows an
        // invalid ore and 255 shows that no ore was found. Any other value leaves the earlier
        // text.
        if (parent.result_ore_type == (int)MineralCode.Gold || parent.result_ore_type == (int)MineralCode.Silver)
        {
            parent.p5_tip1.text = diffculty[parent.result_level] + ore_type_str[parent.result_ore_type] + "兑换成功";
            parent.p5_tip2.text = "金币+" + parent.value;
            parent.p5_tip1.color = parent.able_green;
            parent.p5_tip2.color = parent.able_green;
        }
        else if(parent.result_ore_type == 0)
        {
            parent.p5_tip1.text = "兑换失败，矿石无效";
            parent.p5_tip2.text = "";
            parent.p5_tip1.color = Color.red;
            parent.p5_tip1.color = Color.red;
        }else if(parent.result_ore_type == 255)
        {
            parent.p5_tip1.text = "未检测到矿石，请放入";
            parent.p5_tip2.text = "";
            parent.p5_tip1.color = Color.red;
            parent.p5_tip1.color = Color.red;
        }
    }

    public override void DoUpdate()
    {
        // The timer adds the frame time, so after just over two seconds (about 121 frames at 60
        // fps) the panel moves to Move, and CheckExchageStation may then switch again.
        timeout_timer += Time.deltaTime;
        if(timeout_timer > 2.0f)
        {
            parent.SetStatus(typeof(Exchange2023StatusMove));
        }
    }
}


/// <summary>
/// Command codes sent as the second argument of "-exchangeproaction".
/// </summary>
public class Exchange2023Command
{
    public static int StartExchange = 1;
    public static int QuitExchange = 2;
    public static int ConfirmExchange = 3;
    public static int ClearPoint = 4;
    public static int EmergencyStop = 5;
    public static int StopRecover = 6;
    public static int Reset = 7;
}

/// <summary>
/// Codes compared against Exchange2023DataPro.state.
/// </summary>
public class Exchange2023StatusFromServer
{
    public static int Init = 0;
    public static int ClearPoint = 1;
    public static int GoClear = 2;
    public static int ExchangePoint = 3;
    public static int GoExchangePoint = 4;
    public static int ResetPoint = 5;
    public static int Resetting = 6;
    public static int Stop = 7;
}

/// <summary>
/// The per-team record read through exchange_pro_data. This panel uses state, mineral_rfid_state,
/// IrState, exchange_level and coins_exchange, where a flag value of 1 means detected.
/// </summary>
public class Exchange2023DataPro
{
    public byte robot_id;
    public byte is_online;
    public byte exchange_level; //兑换难度
    public byte IrState; //红外状态
    public byte IR1; //大矿石下方红外
    public byte IR2; //大矿石侧边红外
    public float x;
    public float y;
    public float z;
    public float pitch;
    public float roll;
    public float yaw;
    public byte error_code;
    public byte goldCount;
    public byte silverCount;
    public byte state; //工程车自动兑换状态
    public byte mineral_rfid_state; //矿石RFID识别状态
    public int coins_exchange;
}
