/*
 * Small-bullet resupply panel: six buttons request 50 to 300 small bullets through a confirm
 * dialog, and the confirmed amount goes to the server as a GM command string. Every frame Update
 * shows the robot's remaining small-shooter count against the team's buyable count. It also ages
 * out the exchange-failure flag and decides which buttons can be pressed. Every button is disabled
 * when offline, outside Playing, while the dialog is open, when no small shooter is detected, when
 * coins or the buyable count are under 50, or for about two seconds after a failed exchange.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class VirtualSupply : MonoBehaviour {

    public Button Add50;
    public Button Add100;
    public Button Add150;
    public Button Add200;
    public Button Add250;
    public Button Add300;
    public Text AvailableBullets;   //子弹储量

    public GameObject Check;        //子弹补给提示
    public Button BtnOK;            //子弹补给确定
    public Button BtnCancel;        //子弹补给取消

    public Text Tip;

    private ClientDataManager m_data;
    /// <summary>
    /// The amount from the last button press; OnConfirm sends it, and the next AddBullets
    /// overwrites it.
    /// </summary>
    private int addBulletsNum;

    public Image middle_messageFrame;
    public Text middle_messgeLabel;

    public TransAlpha borderAni;
    public TransAlpha messageAni;

    Notifier notifier;

    /// <summary>
    /// Set by a failed exchange result and cleared by CheckFailTip once failTime passes two
    /// seconds.
    /// </summary>
    private bool isFail = false;
    private float failTime = 0;
    private void Start()
    {        
        notifier = new Notifier(ThreadPool.MainLoop);
        notifier.AddEvent(327, OnExchangeResult);

        m_data = ClientDataManager.Instance;
        addBulletsNum = 0;
        Add50.onClick.AddListener(OnAdd50);
        Add100.onClick.AddListener(OnAdd100);
        Add150.onClick.AddListener(OnAdd150);
        Add200.onClick.AddListener(OnAdd200);
        Add250.onClick.AddListener(OnAdd250);
        Add300.onClick.AddListener(OnAdd300);
        BtnOK.onClick.AddListener(OnConfirm);
        BtnCancel.onClick.AddListener(OnCancel);
    }

    private void OnEnable()
    {
        // The dialog starts hidden each time the panel is enabled, so a confirm left open is
        // dropped.
        Check.SetActive(false);
    }

    private void OnConfirm()
    {
        // The text becomes, for example, -addsmallbullet 254 3 100 when robot 3 buys 100; hiding
        // the dialog afterwards lets CheckAvailable enable the buttons again.
        SendGMOrder("-addsmallbullet {0} {1} {2}", 254, m_data.rdata.robotID, addBulletsNum);

        Debuger.Log(DebugLogEnum.GAMESERVICE, $"请求加小子弹{addBulletsNum}");

        Check.SetActive(false);
    }

    private void OnCancel()
    {
        Check.SetActive(false);
    }

    private void OnAdd50()
    {
        AddBullets(50);
    }

    private void OnAdd100()
    {
        AddBullets(100);
    }

    private void OnAdd150()
    {
        AddBullets(150);
    }

    private void OnAdd200()
    {
        AddBullets(200);
    }

    private void OnAdd250()
    {
        AddBullets(250);
    }

    private void OnAdd300()
    {
        AddBullets(300);
    }

    private void SetButtonEnable(Button btn,bool active)
    {
        // The button changes only when its state differs, so the per-frame calls from
        // CheckAvailable don't rewrite the label colour each frame; enabled labels are white and
        // disabled ones gray.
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
        // A press while the dialog is open is ignored, so the pending amount is kept.
        if (Check.activeSelf)
            return;

        Check.SetActive(true);
        addBulletsNum = num;
        // Cost_Coins is a localized format string that is filled with the chosen amount.
        Tip.text = string.Format(LanguageManager.GetString("Cost_Coins"), addBulletsNum);
    }

    private void CheckFailTip()
    {
        if(isFail)
        {
            // failTime counts only while isFail is set; after just over two seconds both reset, so
            // the failure message shows for about that long.
            failTime += Time.deltaTime;
            if(failTime > 2.0f)
            {
                isFail = false;
                failTime = 0;
            }
        }
    }

    public void CheckAvailable()
    {
        // Checks run in order and the first match wins. Blocked states clear the message and stop
        // the border animation; each later failing check plays the animation, shows its reason and
        // turns the counter red.
        if(m_data.LoginStatus != (int)LoginStatusDef.GameServerConnected 
            || Check.activeSelf
            || m_data.GameProgressStatus != (int)GameStatus.Playing)
        {
            SetButtonEnable(Add50, false);
            SetButtonEnable(Add100, false);
            SetButtonEnable(Add150, false);
            SetButtonEnable(Add200, false);
            SetButtonEnable(Add250, false);
            SetButtonEnable(Add300, false);
            StopAnimation();
            middle_messgeLabel.text = string.Empty;
            return;
        }

        // Both entries false means neither small shooter is detected.
        if(!m_data.rdata.robotModule.smallShooterDetect[0] && !m_data.rdata.robotModule.smallShooterDetect[1])
        {
            PlayAnimation();
            middle_messgeLabel.text = LanguageManager.GetString("ReloadingPanel_NoConnect17mm");
            AvailableBullets.color = Color.red;
            SetButtonEnable(Add50, false);
            SetButtonEnable(Add100, false);
            SetButtonEnable(Add150, false);
            SetButtonEnable(Add200, false);
            SetButtonEnable(Add250, false);
            SetButtonEnable(Add300, false);
            return;
        }

        // Team values come from teamInfos indexed by ClientTeamID.
        if(m_data.teamInfos[m_data.ClientTeamID].coinNum < 50)
        {
            PlayAnimation();
            middle_messgeLabel.text = LanguageManager.GetString("ReloadingPanel_NoEnoughCoin");
            AvailableBullets.color = Color.red;
            SetButtonEnable(Add50, false);
            SetButtonEnable(Add100, false);
            SetButtonEnable(Add150, false);
            SetButtonEnable(Add200, false);
            SetButtonEnable(Add250, false);
            SetButtonEnable(Add300, false);
            return;
        }

        if(m_data.teamInfos[m_data.ClientTeamID].SmallBulletCanBuyNum < 50)
        {
            PlayAnimation();
            middle_messgeLabel.text = LanguageManager.GetString("ReloadingPanel_NoEnoughSmallBullet");
            AvailableBullets.color = Color.red;
            SetButtonEnable(Add50, false);
            SetButtonEnable(Add100, false);
            SetButtonEnable(Add150, false);
            SetButtonEnable(Add200, false);
            SetButtonEnable(Add250, false);
            SetButtonEnable(Add300, false);
            return;
        }

        if(isFail)
        {
            PlayAnimation();
            middle_messgeLabel.text = LanguageManager.GetString("ReloadingPanel_ExchangeFail");
            AvailableBullets.color = Color.red;
            SetButtonEnable(Add50, false);
            SetButtonEnable(Add100, false);
            SetButtonEnable(Add150, false);
            SetButtonEnable(Add200, false);
            SetButtonEnable(Add250, false);
            SetButtonEnable(Add300, false);
            return;
        }

     
        AvailableBullets.color = Color.white;
        StopAnimation();
        middle_messgeLabel.text = string.Empty;
        // Each further 50 the team can still buy enables one more button; for example a buyable
        // count of 180 enables 50, 100 and 150 and disables 200, 250 and 300.
        if (m_data.teamInfos[m_data.ClientTeamID].SmallBulletCanBuyNum >= 300)
        {
            StopAnimation();
            SetButtonEnable(Add50, true);
            SetButtonEnable(Add100, true);
            SetButtonEnable(Add150, true);
            SetButtonEnable(Add200, true);
            SetButtonEnable(Add250, true);
            SetButtonEnable(Add300, true);
        }
        else if (m_data.teamInfos[m_data.ClientTeamID].SmallBulletCanBuyNum >= 250)
        {
            StopAnimation();
            SetButtonEnable(Add50, true);
            SetButtonEnable(Add100, true);
            SetButtonEnable(Add150, true);
            SetButtonEnable(Add200, true);
            SetButtonEnable(Add250, true);
            SetButtonEnable(Add300, false);
        }
        else if (m_data.teamInfos[m_data.ClientTeamID].SmallBulletCanBuyNum >= 200)
        {
            StopAnimation();
            SetButtonEnable(Add50, true);
            SetButtonEnable(Add100, true);
            SetButtonEnable(Add150, true);
            SetButtonEnable(Add200, true);
            SetButtonEnable(Add250, false);
            SetButtonEnable(Add300, false);
        }
        else if (m_data.teamInfos[m_data.ClientTeamID].SmallBulletCanBuyNum >= 150)
        {
            StopAnimation();
            SetButtonEnable(Add50, true);
            SetButtonEnable(Add100, true);
            SetButtonEnable(Add150, true);
            SetButtonEnable(Add200, false);
            SetButtonEnable(Add250, false);
            SetButtonEnable(Add300, false);
        }
        else if (m_data.teamInfos[m_data.ClientTeamID].SmallBulletCanBuyNum >= 100)
        {
            StopAnimation();
            SetButtonEnable(Add50, true);
            SetButtonEnable(Add100, true);
            SetButtonEnable(Add150, false);
            SetButtonEnable(Add200, false);
            SetButtonEnable(Add250, false);
            SetButtonEnable(Add300, false);
        }
        else if (m_data.teamInfos[m_data.ClientTeamID].SmallBulletCanBuyNum >= 50)
        {
            StopAnimation();
            SetButtonEnable(Add50, true);
            SetButtonEnable(Add100, false);
            SetButtonEnable(Add150, false);
            SetButtonEnable(Add200, false);
            SetButtonEnable(Add250, false);
            SetButtonEnable(Add300, false);
        }
    }
    
    private void SendGMOrder(string order,params object[] args)
    {
        order = string.Format(order, args);
        // The formatted string is sent as UTF-8 bytes, with len set to its character count cast to
        // a byte; StructToBytes then serializes it for the GMCommand proto.
        GameMangerCommand gmCmd = new GameMangerCommand
        {
            cmd = Encoding.UTF8.GetBytes(order),
            len = (byte)order.Length
        };

        byte[] bin = ProtoManager.StructToBytes(gmCmd);
        UINetManager.Instance.SendProto(ProtoDef.GMCommand, bin);
    }

    private void OnExchangeResult(ExchangeResultNotifyEvent ev)
    {
        // A failure is marked only by a result for this client's robot, for the small-bullet gold
        // exchange, with result Unknown; every other result is ignored.
        if(ev.robotid == m_data.rdata.robotID && ev.exchangeItem == (int)ExchangeType.SmallBullet_Gold && ev.result == (int)ExchangeResult.Unknown)
        {
            isFail = true;
        }
    }
    private void Update()
    {
        // The counter reads left/buyable, for example 120/300. CheckFailTip runs before
        // CheckAvailable, so an expired failure frees the buttons in the same frame.
        AvailableBullets.text = m_data.rdata.small_shooter1_left_sum.ToString() + "/" + m_data.teamInfos[m_data.ClientTeamID].SmallBulletCanBuyNum.ToString();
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
