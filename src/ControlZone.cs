/*
 * Renders the control-zone HUD from ClientDataManager.controlZoneInfo, refreshing about every 0.1
 * s. DoUpdate turns the millisecond totals and rates into seconds remaining for each side. It then
 * chooses between UpdateOffline, which greys out the zone and empties both bars, and UpdateOnline,
 * which shows one side at a time as occupying or occupied. The Play helpers set the border sprite
 * and its placement and start an Animator state, after the AnimationRest helpers switch the
 * visible panels and avatar to that side.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ControlZone : MonoBehaviour
{
    public Image avatar;

    /// 红方进度条
    public Image redCtrlRate;
    /// 蓝方进度条
    public Image blueCtrlRate;
    /// 红方边框
    public Image redBorder;
    /// 蓝方边框
    public Image blueBorder;

    public Text redTime;
    public Text blueTime;

    public GameObject middle;
    public GameObject red;
    public GameObject blue;

    public GameObject contention;

    /// 红方、蓝方剩余占领时间
    private float redRate;
    private float blueRate;
    /// 红方、蓝方占领总时间
    private float redOccupyTotalTime;
    private float blueOccupyTotalTime;

    /// 更新时间间隔
    private float updateTimeSpan;

    private ClientDataManager m_data;
    private Animator ctrlBgMove;

    /// 播放红方开始占领动画
    private bool isPlayRedStartOccup;
    /// 播放蓝方开始占领动画
    private bool isPlayBlueStartOccupy;
    /// 播放红方已被占领动画
    private bool isPlayRedOccupied;
    /// 播放蓝方已被占领动画
    private bool isPlayBlueOccupied;


    void Start()
    {
        m_data = ClientDataManager.Instance;
        updateTimeSpan = 0;
        ctrlBgMove = GetComponent<Animator>();
    }

    void Update()
    {
        updateTimeSpan += Time.deltaTime;
        // DoUpdate resets the counter to 0, so any time past 0.1 s is discarded rather than
        // carried over.
        if (updateTimeSpan >= 0.1f)
        {
            DoUpdate();
        }
    }

    void DoUpdate()
    {
        updateTimeSpan = 0;

        redOccupyTotalTime = m_data.controlZoneInfo.redOccupyTotalTime / 1000.0f;
        blueOccupyTotalTime = m_data.controlZoneInfo.blueOccupyTotalTime / 1000.0f;

        // Remaining time is the total minus the elapsed rate, both in ms; e.g. a total of 20000
        // and a rate of 5000 give 20.0 - 5.0 = 15 s left.
        redRate = redOccupyTotalTime - (m_data.controlZoneInfo.redOccupyRate / 1000.0f);
        blueRate = blueOccupyTotalTime - (m_data.controlZoneInfo.blueOccupyRate / 1000.0f);

        if (m_data.LoginStatus != (byte)CLI_ONLINE_STATUS.CLI_ONLINE)
        {
            UpdateOffline();
            return;
        }

        // The zone counts as idle when both sides have no time left (negative, or zero within
        // float.Epsilon) and neither outpost speed equals 0.5, the value UpdateOnline treats as
        // occupied.
        if ((redRate < 0 || Math.Abs(redRate) < float.Epsilon) 
            && (blueRate < 0 || Math.Abs(blueRate) < float.Epsilon)
            && !(m_data.controlZoneInfo.blueOutpostSpeed == 0.5
            || m_data.controlZoneInfo.redOutpostSpeed == 0.5))
        {
            UpdateOffline();
            return;
        }

        UpdateOnline();
    }

    public void UpdateOffline()
    {
        if (red.activeSelf)
            red.SetActive(false);

        if (blue.activeSelf)
            blue.SetActive(false);


        if (redCtrlRate.gameObject.activeSelf)
            redCtrlRate.gameObject.SetActive(false);

        if (blueCtrlRate.gameObject.activeSelf)
            blueCtrlRate.gameObject.SetActive(false);

        avatar.sprite = SpriteManager.Get("controlzone_gray_icon");
        ctrlBgMove.Play("neutral");

        avatar.GetComponent<RectTransform>().localScale = new Vector2(1.0f, 1.0f);
        middle.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 330);
        redRate = 0;
        blueRate = 0;
        redCtrlRate.fillAmount = 0;
        blueCtrlRate.fillAmount = 0;

        redTime.text = "0.0s";
        blueTime.text = "0.0s";

        // The contention indicator still follows isContention while the zone is offline or idle.
        if (m_data.controlZoneInfo.isContention == 1)
        {
            if (!contention.activeSelf)
                contention.SetActive(true);
        }
        else
        {
            if (contention.activeSelf)
                contention.SetActive(false);
        }
    }

    void UpdateOnline()
    {
        if (m_data.controlZoneInfo.isContention == 1)
        {
            if (!contention.activeSelf)
                contention.SetActive(true);
        }
        else
        {
            if (contention.activeSelf)
                contention.SetActive(false);
        }

        // A blueOutpostSpeed of exactly 0.5 shows red as holding the zone. Red is checked first
        // and returns on either red state, so blue is drawn only when red is neither occupied nor
        // has time left.
        if (m_data.controlZoneInfo.blueOutpostSpeed == 0.5)
        {
            PlayRedOccupied();

            redCtrlRate.fillAmount = 1;
            redTime.GetComponent<RectTransform>().localScale = new Vector2(0.6f, 0.6f);
            redTime.text = LanguageManager.GetString("Message_ControlZoneOccupied");
            return;
        }
        else 
        {
            if ( redRate > 0)
            {
                PlayRedOccupy();

                // E.g. 15 s left of 20 gives a fill of 0.75 and the text "15.0s"; the text is
                // scaled to 0.9 here and to 0.6 for the occupied message.
                redCtrlRate.fillAmount = redRate / redOccupyTotalTime;
                redTime.GetComponent<RectTransform>().localScale = new Vector2(0.9f, 0.9f);
                redTime.text = redRate.ToString("f1") + "s";
                return;
            }
            else
            {
                redCtrlRate.fillAmount = 0;
            }
        }

        // Mirror case: a redOutpostSpeed of 0.5 shows blue as occupied.
        if (m_data.controlZoneInfo.redOutpostSpeed == 0.5)
        {
            PlayBlueOccupied();

            blueCtrlRate.fillAmount = 1;
            blueTime.GetComponent<RectTransform>().localScale = new Vector2(0.6f, 0.6f);
            blueTime.text = LanguageManager.GetString("Message_ControlZoneOccupied");
        }
        else
        {
            if (blueRate > 0)
            {
                PlayBlueOccupy();

                blueCtrlRate.fillAmount = blueRate / blueOccupyTotalTime;
                blueTime.GetComponent<RectTransform>().localScale = new Vector2(0.9f, 0.9f);
                blueTime.text = blueRate.ToString("f1") + "s";
            }
            else
            {
                blueCtrlRate.fillAmount = 0;
            }
        }
    }

    /// 播放红方占领动画
    void PlayRedOccupy()
    {
        RedAnimationRest();
        redBorder.sprite = SpriteManager.Get("controlzone_red_box");
        redBorder.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
        redBorder.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

        ctrlBgMove.Play("redstartoccupy");
    }

    /// 播放红方占领状态
    void PlayRedOccupied()
    {
        RedAnimationRest();
        redBorder.sprite = SpriteManager.Get("controlzone_red_box_full");
        // The full border is anchored by its right edge and shifted 37 units right; the blue
        // version mirrors this with a left pivot at -37.
        redBorder.GetComponent<RectTransform>().pivot = new Vector2(1, 0.5f);
        redBorder.GetComponent<RectTransform>().anchoredPosition = new Vector2(37, 0);

        ctrlBgMove.Play("redoccupied");
    }

    /// 播放蓝方占领动画
    void PlayBlueOccupy()
    {
        BlueAnimationRest();
        blueBorder.sprite = SpriteManager.Get("controlzone_blue_box");
        blueBorder.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
        blueBorder.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

        ctrlBgMove.Play("bluestartoccupy");
    }

    /// 播放蓝方占领状态
    void PlayBlueOccupied()
    {
        BlueAnimationRest();
        blueBorder.sprite = SpriteManager.Get("controlzone_blue_box_full");
        blueBorder.GetComponent<RectTransform>().pivot = new Vector2(0, 0.5f);
        blueBorder.GetComponent<RectTransform>().anchoredPosition = new Vector2(-37, 0);

        ctrlBgMove.Play("blueoccupied");
    }

    /// 动画重置
    void RedAnimationRest()
    {
        // Only one side's bar and panel are active at a time; this activates red's and hides
        // blue's before the red art is applied.
        if (!redCtrlRate.gameObject.activeSelf)
            redCtrlRate.gameObject.SetActive(true);
        if (blueCtrlRate.gameObject.activeSelf)
            blueCtrlRate.gameObject.SetActive(false);

        if (!red.activeSelf)
            red.SetActive(true);
        if (blue.activeSelf)
            blue.SetActive(false);

        avatar.sprite = SpriteManager.Get("controlzone_red_icon");
    }

    /// 动画重置
    void BlueAnimationRest()
    {
        if (redCtrlRate.gameObject.activeSelf)
            redCtrlRate.gameObject.SetActive(false);
        if (!blueCtrlRate.gameObject.activeSelf)
            blueCtrlRate.gameObject.SetActive(true);

        if (red.activeSelf)
            red.SetActive(false);
        if (!blue.activeSelf)
            blue.SetActive(true);

        avatar.sprite = SpriteManager.Get("controlzone_blue_icon");

    }
}
