/*
 * Lets the player drop ore at most twice per match through GM commands. Pressing U while the match
 * is Playing and the robot is joined, connected and alive opens a confirmation panel in place of
 * the tip. N closes it, and Y closes it and sends the next drop: ore 2 first, ore 4 second. The
 * tip text and background sprite are recomputed each frame from the match progress and the drop
 * count, which resets whenever a progress message reports Playing.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class ReleaseMiner : MonoBehaviour
{
    public Text tip;
    public GameObject Check;
    public GameObject Tip;
    public Image bg;
    public Sprite Able;
    public Sprite Unable;
    private float leftShootingTime = 0;
    private float CoolingTime;
    private int usefultime = 0;
    private bool isfiring = false;
    public ClientDataManager m_data;
    /// <summary>
    /// Set when Y confirms and cleared by CheckUPressd after just over 0.1 s, so a U press in the
    /// same frame or shortly after cannot reopen the confirmation.
    /// </summary>
    private bool isYPressed = false;
    private float UPressedCountTimer = 0;
    /// <summary>
    /// Drops made this match: 0 means ore 2 is next, 1 means ore 4 is next, and 2 or more means
    /// none are left.
    /// </summary>
    private int count = 0;
    private INotifier notifier;
    void Start()
    {
        m_data = ClientDataManager.Instance;
        isYPressed = false;
        UPressedCountTimer = 0;
        count = 0;
        notifier = new Notifier(ThreadPool.MainLoop);
        notifier.AddEvent(ProtoDef.CurGameProgressAck, OnCurGameProgress);
    }
    void OnCurGameProgress(RecvProtoEvent ev)
    {
        CurrentProgress data = (CurrentProgress)ev.proto;
        if (data.curProgress == (int)GameStatus.Playing)
        {
            count = 0;
        }
    }
    void Update()
    {
        // The status check runs before key input, so a confirmation opened while the robot was
        // valid closes as soon as any condition fails.
        CheckGameStatus();
        CheckUPressd();

        if (Input.GetKeyDown(KeyCode.N) && Check.activeSelf == true)
        {
            Check.SetActive(false);
            if (Tip.activeSelf == false) Tip.SetActive(true);
        }
        // When count is already 2, Y still closes the panel but sends nothing.
        if (Input.GetKeyDown(KeyCode.Y) && Check.activeSelf == true)
        {
            Check.SetActive(false);
            if (count == 0)
            {
                SendGMOrder("-drop 2", m_data.rdata.robotID);
                Debuger.Log(DebugLogEnum.GAMESERVICE, string.Format("释放2号矿石", m_data.ClientTeamID));
                count++;
                tip.text = "按下“U”释放4号矿石";
            }
            else if (count == 1)
            {
                SendGMOrder("-drop 4", m_data.rdata.robotID);
                Debuger.Log(DebugLogEnum.GAMESERVICE, string.Format("释放4号矿石", m_data.ClientTeamID));
                count++;
            }
            if (Tip.activeSelf == false) Tip.SetActive(true);
            isYPressed = true;
            UPressedCountTimer = 0;
        }
        // Returning in these branches also keeps U from opening the confirmation when the match is
        // not Playing or no drops are left.
        if (m_data.GameProgressStatus != (int)GameStatus.Playing)
        {
            tip.text = "比赛未开始，无法使用";
            bg.sprite = Unable;
            return;
        }
        else if (count > 1)
        {
            tip.text = "释放次数耗尽";
            bg.sprite = Unable;
            return;
        }
        else if (count == 0)
        {
            tip.text = "按下“U”释放2号矿石";
            bg.sprite = Able;
        }
        else if (count == 1)
        {
            tip.text = "按下“U”释放4号矿石";
            bg.sprite = Able;
        }
        else
        {
            tip.text = "释放次数耗尽";
            bg.sprite = Unable;
            return;
        }
        if (Input.GetKeyDown(KeyCode.U) && !isYPressed &&
            m_data.rdata.robotStatus.joinState && m_data.rdata.robotStatus.connState && m_data.rdata.robotStatus.survivalState)
        {
            if (Check.activeSelf == false) Check.SetActive(true);
            if (Tip.activeSelf == true) Tip.SetActive(false);
        }
    }
    private void CheckUPressd()
    {
        // The timer only runs after a Y press. At 60 fps it passes 0.1 s after about seven frames
        // and then rearms U.
        if (isYPressed)
        {
            UPressedCountTimer += Time.deltaTime;
            if (UPressedCountTimer > 0.1f)
            {
                isYPressed = false;
                UPressedCountTimer = 0;
            }
        }
    }
    private void CheckGameStatus()
    {
        //比赛状态发生变化，关闭界面
        if (m_data.rdata.robotStatus.connState == false || m_data.rdata.robotStatus.joinState == false || m_data.GameProgressStatus != (int)GameStatus.Playing || m_data.LoginStatus != (int)ConnectStatus.Logined
            || m_data.rdata.robotStatus.survivalState == false)
        {
            if (Check.activeSelf == true)
            {
                Check.SetActive(false);
                if (Tip.activeSelf == false) Tip.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The order is filled as a composite format string from args, encoded as UTF-8, and sent with
    /// len set to its character count cast to one byte. That count equals the byte count for the
    /// ASCII commands used here.
    /// </summary>
    private void SendGMOrder(string order, params object[] args)
    {
        order = string.Format(order, args);
        var cmdInfo = new GameMangerCommand();
        cmdInfo.cmd = System.Text.Encoding.UTF8.GetBytes(order);
        cmdInfo.len = (byte)order.Length;
        byte[] data = ProtoManager.StructToBytes(cmdInfo);

        UINetManager.Instance.SendProto(ProtoDef.GMCommand, data);
    }
    /// <summary>
    /// Unsubscribes the progress handler so it no longer fires after this component is gone.
    /// </summary>
    public void OnDestroy()
    {
        if (notifier != null)
        {
            notifier.RemoveEvent(ProtoDef.CurGameProgressAck, OnCurGameProgress);
        }
    }
}
