/*
 * Panel for buying large bullets with team coins. Each amount button stores the chosen count and
 * opens a confirm panel that shows the cost at 15 coins per bullet. Confirming sends a GM command
 * string through UINetManager. Each frame, Update refreshes the available count, ages any
 * exchange-failure flag and runs CheckAvailable. CheckAvailable enables only the buttons the team
 * can afford and shows a blinking message for why buying is blocked.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class HeroAddBullets : MonoBehaviour
{
    public Button Add5;
    public Button Add10;
    public Button Add20;
    public Button Add30;
    public Button Add50;
    public Button Add100;
    public Text AvailableBullets;
    public GameObject Check;
    public Button BtnOK;
    public Button BtnCancel;
    public Text Tip;
    private ClientDataManager m_data;
    /// <summary>
    /// Bullet count chosen by the last amount button; OnConfirm sends it.
    /// </summary>
    private int addBulletsNum;

    public Image middle_messageFrame;
    public Text middle_messgeLabel;
    public TransAlpha borderAni;
    public TransAlpha messageAni;

    private Notifier notifier;
    /// <summary>
    /// Set by a failed exchange result, and cleared by CheckFailTip after more than 2 seconds of
    /// frame time.
    /// </summary>
    private bool isFail = false;
    private float failTime = 0;

    void Start()
    {
        notifier = new Notifier(ThreadPool.MainLoop);
        // Event id 327 is delivered as an ExchangeResultNotifyEvent to OnExchangeResult.
        notifier.AddEvent(327, new Action<ExchangeResultNotifyEvent>(OnExchangeResult));
        m_data = ClientDataManager.Instance;
        addBulletsNum = 0;
        Add5.onClick.AddListener(OnAdd5);
        Add10.onClick.AddListener(OnAdd10);
        Add20.onClick.AddListener(OnAdd20);
        Add30.onClick.AddListener(OnAdd30);
        Add50.onClick.AddListener(OnAdd50);
        Add100.onClick.AddListener(OnAdd100);
        BtnOK.onClick.AddListener(OnConfirm);
        BtnCancel.onClick.AddListener(OnCancel);
    }

    /// <summary>
    /// Hides the confirm panel each time the object is enabled, so a pending choice is not shown
    /// again.
    /// </summary>
    void OnEnable()
    {
        Check.SetActive(false);
    }

    void OnConfirm()
    {
        // The command carries 254, this client's robot id and the chosen count. For example, 20
        // bullets for robot 3 formats as "-addbigbullet 254 3 20".
        SendGMOrder("-addbigbullet {0} {1} {2}", 254, m_data.rdata.robotID, addBulletsNum);
        Debuger.Log(DebugLogEnum.GAMESERVICE, string.Format("请求加高尔夫弹{0}", addBulletsNum));
        Check.SetActive(false);
    }

    void OnCancel()
    {
        Check.SetActive(false);
    }

    void OnAdd5()
    {
        AddBullets(5);
    }

    void OnAdd10()
    {
        AddBullets(10);
    }

    void OnAdd20()
    {
        AddBullets(20);
    }

    void OnAdd30()
    {
        AddBullets(30);
    }

    void OnAdd50()
    {
        AddBullets(50);
    }

    void OnAdd100()
    {
        AddBullets(100);
    }

    /// <summary>
    /// Writes only on change, and greys the button's child Text to match its state.
    /// </summary>
    void SetButtonEnable(Button btn, bool active)
    {
        if (active != btn.interactable)
        {
            btn.interactable = active;
            if (active)
                btn.GetComponentInChildren<Text>().color = Color.white;
            else
                btn.GetComponentInChildren<Text>().color = Color.gray;
        }
    }

    public void AddBullets(int num)
    {
        // While the confirm panel is open, further button clicks are ignored and the first choice
        // stays.
        if (Check.activeSelf)
            return;
        Check.SetActive(true);
        addBulletsNum = num;
        // Cost is the count times 15, so 20 bullets show 300 coins.
        Tip.text = string.Format("此次兑换将消耗{0}金币", addBulletsNum * 15);
    }


    void CheckFailTip()
    {
        if (isFail)
        {
            failTime += Time.deltaTime;
            if(failTime > 2)
            {
                isFail = false;
                failTime = 0;
            }
        }
    }

    public void CheckAvailable()
    {
        // Checks run in order: the session or confirm state, then quota, coins and recent failure.
        // The first match disables all six buttons and returns.
        if (m_data.LoginStatus != (int)ConnectStatus.Logined || Check.activeSelf || m_data.GameProgressStatus != (int)GameStatus.Playing)
        {
            SetButtonEnable(Add5, false);
            SetButtonEnable(Add10, false);
            SetButtonEnable(Add20, false);
            SetButtonEnable(Add30, false);
            SetButtonEnable(Add50, false);
            SetButtonEnable(Add100, false);
            StopAnimation();
            middle_messgeLabel.text = string.Empty;
            return;
        }

        if(m_data.teamInfos[m_data.ClientTeamID].BigBulletQuotaNum <= 0)
        {
            PlayAnimation();
            middle_messgeLabel.text = LanguageManager.GetString("ReloadingPanel_ReachUpperLimit");
            AvailableBullets.color = Color.red;
            SetButtonEnable(Add5, false);
            SetButtonEnable(Add10, false);
            SetButtonEnable(Add20, false);
            SetButtonEnable(Add30, false);
            SetButtonEnable(Add50, false);
            SetButtonEnable(Add100, false);
            return;
        }

        // Below 75 coins even the smallest pack (5 × 15) cannot be paid for.
        if(m_data.teamInfos[m_data.ClientTeamID].coinNum < 75)
        {
            PlayAnimation();
            middle_messgeLabel.text = LanguageManager.GetString("ReloadingPanel_NoEnoughCoin");
            AvailableBullets.color = Color.red;
            SetButtonEnable(Add5, false);
            SetButtonEnable(Add10, false);
            SetButtonEnable(Add20, false);
            SetButtonEnable(Add30, false);
            SetButtonEnable(Add50, false);
            SetButtonEnable(Add100, false);
            return;
        }

        if (isFail)
        {
            PlayAnimation();
            middle_messgeLabel.text = LanguageManager.GetString("ReloadingPanel_ExchangeFail");
            AvailableBullets.color = Color.red;
            SetButtonEnable(Add5, false);
            SetButtonEnable(Add10, false);
            SetButtonEnable(Add20, false);
            SetButtonEnable(Add30, false);
            SetButtonEnable(Add50, false);
            SetButtonEnable(Add100, false);
            return;
        }


        // Past every block, the warning colour, animation and message are cleared.
        AvailableBullets.color = Color.white;
        StopAnimation();
        middle_messgeLabel.text = string.Empty;

        // A button is enabled when the purchasable count is at least its size. For example, 37
        // enables 5, 10, 20 and 30 but not 50 or 100.
        if (m_data.teamInfos[m_data.ClientTeamID].BigBulletCanBuyNum >= 100)
        {
            StopAnimation();
            SetButtonEnable(Add5, true);
            SetButtonEnable(Add10, true);
            SetButtonEnable(Add20, true);
            SetButtonEnable(Add30, true);
            SetButtonEnable(Add50, true);
            SetButtonEnable(Add100, true);
            return;
        }
        if (m_data.teamInfos[m_data.ClientTeamID].BigBulletCanBuyNum >= 50)
        {
            StopAnimation();
            SetButtonEnable(Add5, true);
            SetButtonEnable(Add10, true);
            SetButtonEnable(Add20, true);
            SetButtonEnable(Add30, true);
            SetButtonEnable(Add50, true);
            SetButtonEnable(Add100, false);
            return;
        }
        if (m_data.teamInfos[m_data.ClientTeamID].BigBulletCanBuyNum >= 30)
        {
            StopAnimation();
            SetButtonEnable(Add5, true);
            SetButtonEnable(Add10, true);
            SetButtonEnable(Add20, true);
            SetButtonEnable(Add30, true);
            SetButtonEnable(Add50, false);
            SetButtonEnable(Add100, false);
            return;
        }
        if (m_data.teamInfos[m_data.ClientTeamID].BigBulletCanBuyNum >= 20)
        {
            StopAnimation();
            SetButtonEnable(Add5, true);
            SetButtonEnable(Add10, true);
            SetButtonEnable(Add20, true);
            SetButtonEnable(Add30, false);
            SetButtonEnable(Add50, false);
            SetButtonEnable(Add100, false);
            return;
        }
        if (m_data.teamInfos[m_data.ClientTeamID].BigBulletCanBuyNum >= 10)
        {
            StopAnimation();
            SetButtonEnable(Add5, true);
            SetButtonEnable(Add10, true);
            SetButtonEnable(Add20, false);
            SetButtonEnable(Add30, false);
            SetButtonEnable(Add50, false);
            SetButtonEnable(Add100, false);
            return;
        }
        if (m_data.teamInfos[m_data.ClientTeamID].BigBulletCanBuyNum >= 5)
        {
            StopAnimation();
            SetButtonEnable(Add5, true);
            SetButtonEnable(Add10, false);
            SetButtonEnable(Add20, false);
            SetButtonEnable(Add30, false);
            SetButtonEnable(Add50, false);
            SetButtonEnable(Add100, false);
            return;
        }
        // Fewer than 5 available disables all buttons.
        SetButtonEnable(Add5, false);
        SetButtonEnable(Add10, false);
        SetButtonEnable(Add20, false);
        SetButtonEnable(Add30, false);
        SetButtonEnable(Add50, false);
        SetButtonEnable(Add100, false);
    }

    void SendGMOrder(string order, params object[] args)
    {
        // The arguments are formatted into the command text, encoded as UTF-8 into a
        // GameMangerCommand, serialised with ProtoManager.StructToBytes and sent as
        // ProtoDef.GMCommand.
        order = string.Format(order, args);
        byte[] bytes = ProtoManager.StructToBytes(new GameMangerCommand()
        {
            cmd = System.Text.Encoding.UTF8.GetBytes(order),
            len = (byte)order.Length
        });
        UINetManager.Instance.SendProto(ProtoDef.GMCommand, bytes);
    }

    void OnExchangeResult(ExchangeResultNotifyEvent exEvent)
    {
        // A failure is recorded only for this client's robot, exchange item 1, and a result equal
        // to ExchangeResult.Unknown.
        if(exEvent.robotid == m_data.rdata.robotID && exEvent.exchangeItem == 1 && exEvent.result == (int)ExchangeResult.Unknown)
        {
            isFail = true;
        }
    }

    void Update()
    {
        // The fail timer is aged before CheckAvailable, so an expired failure re-enables the
        // buttons in the same frame.
        AvailableBullets.text = m_data.teamInfos[m_data.ClientTeamID].BigBulletCanBuyNum.ToString();
        CheckFailTip();
        CheckAvailable();
    }

    public void PlayAnimation()
    {
        borderAni.StartByOne();
    }

    public void StopAnimation()
    {
        borderAni.StopAndEmpty();
    }

    void OnDestroy()
    {
        if (notifier != null)
        {
            notifier.Clear();
        }
    }
}
