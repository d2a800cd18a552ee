/*
 * Drives the HUD panel for calling air support: each frame it copies the client team's airplane
 * status out of ClientDataManager, sets the tip texts and background sprite from that status, and
 * runs a two-key confirmation flow. H opens the Check confirmation panel and hides Tip when a call
 * is allowed and the team can pay callHelpCost. Y then confirms and sends a GM command naming this
 * robot, after which H is ignored for 2.5 seconds, while N closes the panel. The call order in
 * Update matters: CheckGameStatus reads cancallhelp before the status chain further down sets it
 * for the current frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class CallHelp : MonoBehaviour
{
    public Text tip;
    public Text tip2;
    /// <summary>
    /// Confirmation panel opened by H and closed by Y, N or CheckGameStatus; Tip is shown again
    /// whenever Check closes and hidden when it opens.
    /// </summary>
    public GameObject Check;
    public GameObject Tip;
    public Image bg;
    public Text CoinTip,CoinTip2;
    private CanvasGroup canvas_group;
    public Sprite Able;
    public Sprite Unable;
    
    //发射支援剩余时间
    private float leftShootingTime;
    //冷却时间
    private float CoolingTime;
    //剩余呼叫空中支援次数
    private int callsLeft;
    //是否正在发射炮弹
    private bool isfiring;
    //是否处于冷却状态
    private int iscooling;
    /// <summary>
    /// Static, so shared by every instance; Start sets it to 10000, but GetAirplaneData overwrites
    /// it each frame with the client team's cfrefreshcost.
    /// </summary>
    public static int callHelpCost = 300;
    public ClientDataManager m_data;
    
    private bool isYPressed;                /// Y键是否被触发过
    private float YPressedCountTimer;       /// Y键触发后间隔倒计时
    private bool cancallhelp;               /// 是否能召唤空中支援
    
    /// <summary>
    /// Set when the panel opens during cooling so that UpdateNeedCoin keeps the cost text in step
    /// with the changing callHelpCost; cleared whenever the panel closes.
    /// </summary>
    private bool is_update_coin = false;
    
    void Start()
    {
        m_data = ClientDataManager.Instance;
        canvas_group = GetComponent<CanvasGroup>();
        isYPressed = false;
        YPressedCountTimer = 0;
        isfiring = false;
        cancallhelp = false;
        
        callHelpCost = 10000;
    }
    //刷新空中机器人状态数据
    public void GetAirplaneData()
    {
        // Only red or blue status is read; for any other team ID the fields keep their last
        // values. Negative server times are clamped to 0 so that the later <= 0 and > 0 checks see
        // a clean zero.
        if(m_data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
        {
            leftShootingTime = m_data.redAirplaneStatus.curshoottime;
            if(leftShootingTime < 0.0f)
            {
                leftShootingTime = 0;
            }
            CoolingTime = m_data.redAirplaneStatus.cdleft;
            if(CoolingTime < 0.0f)
            {
                CoolingTime = 0;
            }
            callsLeft = m_data.redAirplaneStatus.countleft;
            // Any isFire value other than 1 counts as not firing.
            isfiring = m_data.redAirplaneStatus.isFire == 1? true : false;
            CallHelp.callHelpCost = m_data.redAirplaneStatus.cfrefreshcost;
            iscooling = m_data.redAirplaneStatus.cooling;
        }
        if(m_data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_BLUE)
        {
            leftShootingTime = m_data.blueAirplaneStatus.curshoottime;
            if(leftShootingTime < 0.0f)
            {
                leftShootingTime = 0;
            }
            CoolingTime = m_data.blueAirplaneStatus.cdleft;
            if(CoolingTime < 0.0f)
            {
                CoolingTime = 0;
            }
            callsLeft = m_data.blueAirplaneStatus.countleft;
            isfiring = m_data.blueAirplaneStatus.isFire == 1? true : false;
            CallHelp.callHelpCost = m_data.blueAirplaneStatus.cfrefreshcost;
            iscooling = m_data.blueAirplaneStatus.cooling;
        }
    }
    
    // Update is called once per frame
    void Update()
    {
        CheckDisplayCondition();//是否显示
        GetAirplaneData();//获取空中机器人状态
        // Runs before the status chain below, so it acts on the cancallhelp value left by the
        // previous frame.
        CheckGameStatus();   //检查是否可以操作
        CheckYPressd();//检查Y键是否被触发过
        UpdateNeedCoin();//更新需要消耗的金币数
		//检查Check面板是否显示
		if (Input.GetKeyDown(KeyCode.N)
		    && !DataManager.Instance.isMiddleMapShow) {
            is_update_coin = false;
			if (Check.activeSelf) {
				Check.SetActive (false);
                if(!Tip.activeSelf)
                    Tip.SetActive(true); 
			}
		}
        //确认召唤空中支援
        if (Input.GetKeyDown(KeyCode.Y) && !DataManager.Instance.isMiddleMapShow)
        {
            is_update_coin = false;
            if (Check.activeSelf)
            {
                Check.SetActive(false);
                // The robot ID is placed in the command text, e.g. robotID 6 gives "-callairplane
                // 6".
                SendGMOrder("-callairplane {0}", m_data.rdata.robotID);
                Debuger.Log(DebugLogEnum.GAMESERVICE, string.Format("队伍{0}呼叫空中支援", m_data.ClientTeamID));

                if (Tip.activeSelf == false)
                {
                    Tip.SetActive(true);
                }
                   
                //更改状态
                isYPressed = true;
                // While isYPressed is set, H cannot reopen the panel until CheckYPressd clears the
                // flag 2.5 s later.
                YPressedCountTimer = 0;
            }
        }
		//检查机器人状态对文字进行更新
		if (!m_data.rdata.robotStatus.joinState || !m_data.rdata.robotStatus.connState) 
		{
			// Each state in this chain that forbids a call returns early. The H handling below is
			// therefore reached only from the cooldown branch with enough coins, from the
			// cooldown-ended branch, or when no branch matches; in that last case the texts and
			// cancallhelp stay as they were last set.
			tip.text = "空中机器人离线, 不可召唤空中支援";
			bg.sprite = Unable;
            cancallhelp = false;
            tip2.text = "";
            tip2.color = Color.white;
            return;
		}
        else if(!m_data.rdata.robotStatus.survivalState)
        {
            tip.text = "空中机器人被罚下, 无法召唤空中支援";
            bg.sprite = Unable;
            cancallhelp = false;
            tip2.text = "";
            tip2.color = Color.white;
            return;
        }
		else if(callsLeft <= 0)
		{
			tip.text = "空中支援机会已耗尽";
			bg.sprite = Unable;
            cancallhelp = false;
            tip2.text = "";
            tip2.color = Color.white;
            return;
		}
		else if(callsLeft > 0 && leftShootingTime <= 0 && CoolingTime > 0)
		{
			tip.text = string.Format("冷却倒计时 {0}秒", (int)CoolingTime);
            // During a cooldown a call is still offered if the team can pay; e.g. with 250 coins
            // and a cost of 300, the shortage message is shown and the method returns.
            if(m_data.teamInfos[m_data.ClientTeamID].coinNum < CallHelp.callHelpCost)
            {
                tip2.text = string.Format("金币不足");
                tip2.color = Color.red;
                bg.sprite = Unable;
                cancallhelp = false;
                return;
            }
			tip2.text = string.Format("按\"H\"召唤空中支援");
            tip2.color = Color.white;
			bg.sprite = Able;
			cancallhelp = true; 
		}
        else if(iscooling == 0 && !isfiring)
        {
            // Ready is decided from the server's cooling and firing flags rather than from the
            // timers.
            tip.text = string.Format("冷却状态已解除");
            bg.sprite = Able;
            cancallhelp = true;
            tip2.text = string.Format("按\"H\"召唤空中支援");
            tip2.color = Color.white;
        }
        else if(leftShootingTime > 0)
        {
            tip.text = "空中支援进行中";
			bg.sprite = Unable;
            cancallhelp = false;
            tip2.text = "";
            tip2.color = Color.white;
            return;
        }
			
		//检查是否召唤空中支援
		if (Input.GetKeyDown (KeyCode.H) && !isYPressed 
		    && !DataManager.Instance.isMiddleMapShow
            && m_data.teamInfos[m_data.ClientTeamID].coinNum >= CallHelp.callHelpCost
            && (callsLeft > 0 && leftShootingTime <= 0)
            && m_data.rdata.robotStatus.joinState && m_data.rdata.robotStatus.connState
            && m_data.rdata.robotStatus.survivalState)
        {
			// Pressing H while the panel is already open only hides Tip.
			if (!Check.activeSelf) 
			{
				Check.SetActive (true);
                // With cooling set, confirming pays to end the cooldown early, so the current cost
                // is shown and is_update_coin keeps it refreshed; otherwise the panel asks for an
                // immediate call.
                if(iscooling == 1)
                {
                    is_update_coin = true;
                    CoinTip.text = string.Format("预计消耗不超过{0}金币，",CallHelp.callHelpCost);
                    CoinTip2.text = string.Format("是否提前结束冷却状态?");
                }
                else 
                {
                    is_update_coin = false;
                    CoinTip.text = string.Format("是否立即召唤空中支援?");
                    CoinTip2.text = "";
                }
			}
            if(Tip.activeSelf == true)
            {
                Tip.SetActive(false); 
            }
		}
    }

    /// 检测是否被允许显示
	void CheckDisplayCondition()
    {
        //非中地图显示 不显示 直接关闭
        if (DataManager.Instance.isMiddleMapShow)
        {
            // Alpha is compared with exactly 1 or 0 so that EnableCanvasGroup runs only when
            // visibility actually changes.
            if (canvas_group.alpha == 1)
            {
                Utility.EnableCanvasGroup(canvas_group, false);
            }
        }
        else
        {
            if (canvas_group.alpha == 0)
                Utility.EnableCanvasGroup(canvas_group, true);
        }
    }

    void UpdateNeedCoin()
    {
        if(is_update_coin && CoolingTime >= 0)
        {
            CoinTip.text = string.Format("预计消耗不超过{0}金币，",CallHelp.callHelpCost);
            CoinTip2.text = string.Format("是否提前结束冷却状态?");
        }
    }

    /// 检查Y键是否被触发过
    void CheckYPressd()
    {
        if (isYPressed)
        {
            YPressedCountTimer += Time.deltaTime;
            // Time.deltaTime accumulates here; at 60 fps about 150 frames pass before H works
            // again.
            if(YPressedCountTimer > 2.5f)
            {
                isYPressed = false;
                YPressedCountTimer = 0;
            }  
        }
    }

    /// 检查一些状态
    void CheckGameStatus()
    {  
        // Closes an open panel when the robot is disconnected, not joined or not alive, the game
        // is not in the GAME stage, the client is not logged in, or the last status check forbade
        // a call.
        if(!m_data.rdata.robotStatus.connState || !m_data.rdata.robotStatus.joinState || m_data.GameProgressStatus != (byte)GameStatusEnum.GAME ||
           m_data.LoginStatus != (int)ConnectStatus.Logined || !m_data.rdata.robotStatus.survivalState || !cancallhelp)
        {
            if (Check.activeSelf)
            {
                Check.SetActive(false);
                is_update_coin = false;
                if(!Tip.activeSelf)
                    Tip.SetActive(true);
            }
        }
    }

    /// 检查金币数量是否足够
    void CheckCoinNum()
    {
        if (m_data.teamInfos[m_data.ClientTeamID].coinNum < CallHelp.callHelpCost && Check.activeSelf)
            Check.SetActive(false);
    }

    /// 发送GM指令
    void SendGMOrder(string order, params object[] args)
    {
        // The formatted text is UTF-8 encoded into cmd, and len is set from the string's character
        // count cast to byte. The struct is then serialized and sent as ProtoDef.GMCommand.
        order = string.Format(order, args);

        GameMangerCommand gm = new GameMangerCommand();
        gm.cmd = System.Text.Encoding.UTF8.GetBytes(order);
        gm.len = (byte)order.Length;
        byte[] data = ProtoManager.StructToBytes(gm);

        UINetManager.Instance.SendProto(ProtoDef.GMCommand, data);
	}
}
