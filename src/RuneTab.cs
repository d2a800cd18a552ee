/*
 * Shows this robot's energy-mechanism hitting panel. Two network notifications registered in Start
 * feed the shared fields, and Update redraws five arm slots from them every frame while the panel
 * is active. OnHitRuneInfoNotify stores the state sent for the client's team. When this robot may
 * hit, it opens the panel and restarts a two-second timer; once the timer passes two seconds,
 * Update plays the hide animation. OnHitRuneNotify shows the ring score of each single hit by this
 * robot.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RuneTab : MonoBehaviour
{
    public Image rune;
    public GameObject bgTab;       //能量机关界面的显示

    public Text title;
    public Text ringTotalNumber;
    public Text curTargetRing;
    public CountDownHide hideRingnumber;
    private Image[] shootImage;
    private Text[] shootText;
    private Text[] shootRingNumber;

    private Animator animator;
    private bool isDisplay;            //能量机关界面是否显示
    private float displaytimecount;    //能量机关界面持续显示计时
    private ClientDataManager m_data;

    private byte robotId;               //正在击打机器人的id
    private byte isCanHit;              //是否能击打
    private byte totalRingNumber;      //当前总环数
    private byte curTargetArm;         //当前目标臂
    /// <summary>
    /// Indexed by arm number minus one and filled from the latest info message for the client's
    /// team.
    /// </summary>
    private byte[] ringNumber;         //五个臂的环数


    private INotifier notifier;
    // Start is called before the first frame update
    void Start()
    {
        shootImage = new Image[5];
        shootText = new Text[5];
        shootRingNumber = new Text[5];
      
        m_data = ClientDataManager.Instance;
        ringNumber = new byte[5];
        
        // The five slot lookups rely on these exact child paths under BG. If a child is renamed,
        // Find returns null and the GetComponent call on it throws.
        shootImage[0] = transform.Find("BG/firstShoot/shootImage").GetComponent<Image>();
        shootText[0] = transform.Find("BG/firstShoot/shootText").GetComponent<Text>();
        shootRingNumber[0] = transform.Find("BG/firstShoot/ringNumber").GetComponent<Text>();

        shootImage[1] = transform.Find("BG/secondShoot/shootImage").GetComponent<Image>();
        shootText[1] = transform.Find("BG/secondShoot/shootText").GetComponent<Text>();
        shootRingNumber[1] = transform.Find("BG/secondShoot/ringNumber").GetComponent<Text>();

        shootImage[2] = transform.Find("BG/thirdShoot/shootImage").GetComponent<Image>();
        shootText[2] = transform.Find("BG/thirdShoot/shootText").GetComponent<Text>();
        shootRingNumber[2] = transform.Find("BG/thirdShoot/ringNumber").GetComponent<Text>();

        shootImage[3] = transform.Find("BG/fourthShoot/shootImage").GetComponent<Image>();
        shootText[3] = transform.Find("BG/fourthShoot/shootText").GetComponent<Text>();
        shootRingNumber[3] = transform.Find("BG/fourthShoot/ringNumber").GetComponent<Text>();

        shootImage[4] = transform.Find("BG/fifthShoot/shootImage").GetComponent<Image>();
        shootText[4] = transform.Find("BG/fifthShoot/shootText").GetComponent<Text>();
        shootRingNumber[4] = transform.Find("BG/fifthShoot/ringNumber").GetComponent<Text>();

        // Handlers are registered only after the arrays exist, since both handlers index them.
        notifier = new Notifier(ThreadPool.MainLoop);
        notifier.AddEvent(ProtoDef.HitRuneInfoNotify, new System.Action<RecvProtoEvent>(OnHitRuneInfoNotify));
        notifier.AddEvent(ProtoDef.HitRuneNotify, new System.Action<RecvProtoEvent>(OnHitRuneNotify));
        animator = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {

        // The timer only advances to just over two seconds, so the hide animation is triggered
        // once per display period. OnHitRuneInfoNotify resets the timer to 0 to keep the panel up
        // while hitting is allowed.
        if (displaytimecount <= 2)
        {
            displaytimecount += Time.deltaTime;
            if (displaytimecount > 2 && bgTab.activeSelf == true)
            {
                HideRuneTab();
            }
        }
        UpdateRuneTabDate();
    }
    /// <summary>
    /// 能量机关界面数据刷新
    /// </summary>
    private void UpdateRuneTabDate()
    {
        if (bgTab.activeSelf == false)
        {
            return;
        }
        // Team colors and the total are reapplied every frame the panel is visible, so a team
        // change appears without waiting for another message.
        Init();
        int index = 0;

        // Slots before the current arm are drawn as hit. With curTargetArm 3, slots 0 and 1 are
        // hit, slot 2 is being hit, and slots 3 and 4 are not hit. With 0, every slot is drawn as
        // not hit. With a value above 5, this loop stops at the array length and all five are
        // drawn as hit.
        for (; index < curTargetArm - 1 && index < shootImage.Length; index++)
        {
            shootImage[index].sprite = SpriteManager.Get("rune_tab_hit");
            shootRingNumber[index].text = "+" + ringNumber[index].ToString();
            shootText[index].color = new Color(1, 1, 1, 0.8f);
            shootRingNumber[index].color = new Color(1, 1, 1, 0.8f);
        }

        if (curTargetArm >= 1 && curTargetArm <= 5)
        {
            shootImage[curTargetArm - 1].sprite = SpriteManager.Get("rune_tab_hitting");
            shootRingNumber[curTargetArm - 1].text = "+" + ringNumber[curTargetArm - 1].ToString();
            shootText[curTargetArm - 1].color = new Color(1, 1, 1, 1);
            shootRingNumber[curTargetArm - 1].color = new Color(1, 1, 1, 1);
            // Steps past the current slot so the last loop starts after it.
            index++;
        }
        for (; index < 5; index++)
        {
            shootImage[index].sprite = SpriteManager.Get("rune_tab_nothit");
            shootRingNumber[index].text = "";
            shootText[index].color = new Color(1, 1, 1, 0.8f);
            shootRingNumber[index].color = new Color(1, 1, 1, 0.8f);
        }
    }
    /// <summary>
    /// 界面颜色初始化
    /// </summary>
    private void Init()
    {
        if (m_data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
        {
            rune.sprite = SpriteManager.Get("rune_tab_red");
            title.GetComponent<Outline>().effectColor = new Color(178f / 255, 89f / 255, 86f / 255);
            ringTotalNumber.GetComponent<Outline>().effectColor = new Color(178f / 255, 89f / 255, 86f / 255);
        }
        else
        {
            rune.sprite = SpriteManager.Get("rune_tab_blue");
            title.GetComponent<Outline>().effectColor = new Color(95f / 255, 136f / 255, 173f / 255); ;
            ringTotalNumber.GetComponent<Outline>().effectColor = new Color(95f / 255, 136f / 255, 173f / 255); ;
        }
        ringTotalNumber.text = totalRingNumber.ToString();
    }
    /// <summary>
    /// 能量机关界面显示
    /// </summary>
    private void ShowRuneTab()
    {
        bgTab.SetActive(true);
        animator.Play("show");

    }
    /// <summary>
    /// 能量机关界面隐藏
    /// </summary>
    private void HideRuneTab()
    {
        // Only starts the hide animation; bgTab stays active here, so UpdateRuneTabDate keeps
        // refreshing until Hide deactivates it.
        animator.Play("hide");
    }

    private void Hide()
    {
        bgTab.SetActive(false);
    }
    /// <summary>
    /// 收到能量机关的信息
    /// </summary>
    /// <param name="ev"></param>
    private void OnHitRuneInfoNotify(RecvProtoEvent ev)
    {
        HitRuneInfoSync hris = (HitRuneInfoSync)ev.proto;
        // Messages for the other team are not stored, but the visibility check below still runs
        // against the values last stored.
        if (hris.teamId == m_data.ClientTeamID)
        {
            robotId = hris.robotId;
            isCanHit = hris.isCanHit;
            totalRingNumber = hris.totalRingNumber;
            curTargetArm = hris.curTargetArm;
            // Copies at most five entries; a shorter incoming array leaves the remaining arms with
            // their earlier values.
            System.Array.Copy(hris.ringNumber, ringNumber, Mathf.Min(hris.ringNumber.Length, ringNumber.Length));
        }
        // The panel opens only when hitting is allowed and the stored hitter is this robot; each
        // further such message resets the timer.
        if (isCanHit == 1 && robotId == m_data.rdata.robotID)
        {
            if (bgTab.activeSelf == false)
            {
                ShowRuneTab();
            }
            displaytimecount = 0;
        }
    }
    /// <summary>
    /// 击打机关协议响应
    /// </summary>
    /// <param name="ev"></param>
    private void OnHitRuneNotify(RecvProtoEvent ev)
    {
        HitRuneNotifySync result = (HitRuneNotifySync)ev.proto;
        if (result.robotId != m_data.rdata.robotID)
        {
            return;
        }
        if (result.curTargetArm >= 1 && result.curTargetArm <= shootRingNumber.Length)
        {
            // The arm number is checked against the slot count before indexing. The score label
            // jumps to scale 1.5 and is tweened down to 0.48 over half a second.
            shootRingNumber[result.curTargetArm - 1].text = "+" + result.curRingNumber.ToString();
            shootRingNumber[result.curTargetArm - 1].GetComponent<RectTransform>().localScale = new Vector3(1.5f, 1.5f, 1.0f);
            shootRingNumber[result.curTargetArm - 1].gameObject.transform.DOScale(new Vector3(0.48f, 0.48f, 0.48f), 0.5f);
        }
        if (curTargetRing.gameObject.activeSelf == false)
        {
            curTargetRing.gameObject.SetActive(true);
        }
        else
        {
            hideRingnumber.ResetTick();
        }
        // Ring scores map to three styles: 1 to 5 are white at size 96, 6 to 8 are yellow at 120,
        // and anything else, including 0 or values above 8, is orange at 144.
        if (result.curRingNumber >= 1 && result.curRingNumber <= 5)
        {
            curTargetRing.fontSize = 96;
            curTargetRing.color = Color.white;
        }
        else if (result.curRingNumber >= 6 && result.curRingNumber <= 8)
        {
            curTargetRing.fontSize = 120;
            curTargetRing.color = new Color(254f / 255, 242f / 255, 2f / 255);
        }
        else
        {
            curTargetRing.fontSize = 144;
            curTargetRing.color = new Color(1f, 129f / 255, 1f / 255);

        }
        curTargetRing.text = "+" + result.curRingNumber.ToString();
    }



    public void OnDestroy()
    {
        // New delegate instances are passed here; they compare equal to the ones added in Start
        // because they wrap the same method on the same object.
        notifier.RemoveEvent(ProtoDef.HitRuneInfoNotify, new System.Action<RecvProtoEvent>(OnHitRuneInfoNotify));
        notifier.RemoveEvent(ProtoDef.HitRuneNotify, new System.Action<RecvProtoEvent>(OnHitRuneNotify));
    }
}
