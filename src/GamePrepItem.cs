/*
 * Drives the pre-match status banner from the game progress state in ClientDataManager. In the
 * prepare stage it shows a countdown whose colour and tip depend on pause state and time left. In
 * the self-check stage it shows the mask and fills a progress image over 15 seconds, switching
 * between a blue item while running and a yellow item while paused. Every other state leaves the
 * banner as it was.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamePrepItem : MonoBehaviour
{
    public Image mask;
    public GameObject blueItem;
    public GameObject yellowItem;
    public Image blueTopItem;
    public Image yellowTopItem;
    public Image background;
    public Text title;
    public Text label;
    public Text tips;
    public Color colorCyan;
    public Color colorYellow;
    public Color colorRed;
    public ClientDataManager data;

    /// <summary>
    /// Self-check elapsed seconds. It is seeded from GamePassTime at Start and on each paused
    /// frame, and grows by frame time between those points.
    /// </summary>
    private float selfCheckTime;
    void Start()
    {
        data = ClientDataManager.Instance;
        if(data.GameProgressStatus == (int)GameProgressDef.SELF_CHECK)
        {
            selfCheckTime = data.GamePassTime;
        }
    }

    void Update()
    {
        DoUpdate();
    }

    /// <summary>
    /// Only PREPARE and SELF_CHECK are handled; in any other status nothing here is updated.
    /// </summary>
    void DoUpdate()
    {
        if(data.GameProgressStatus == (int)GameProgressDef.PREPARE)
        {
            if (data.isPaused)
                UpdatePaused();
            else
                UpdatePre();

            mask.gameObject.SetActive(false);
        }
        else if(data.GameProgressStatus == (int)GameProgressDef.SELF_CHECK)
        {
            mask.gameObject.SetActive(true);
            if (data.isPaused)
            {
                UpdateCheckPaused();
            }
            else
            {
                // While self-check is running, time is counted locally from frame time rather than
                // read from the server value.
                selfCheckTime += Time.deltaTime;
                UpdateSelfCheck();
            }
        }
    }

    void UpdatePaused()  //暂停中
    {
        blueItem.SetActive(false);
        yellowItem.SetActive(false);
        background.sprite = SpriteManager.Get("gamestatus_yellow");
        // The countdown in seconds is split into minutes and zero-padded seconds, so 75 shows as
        // "1 : 15".
        title.text = string.Format("{0} : {1:D2}", data.PrepareCountDownTime / 60, data.PrepareCountDownTime % 60);
        label.text = LanguageManager.GetString("Message_TechnicalTimeout");
        tips.text = LanguageManager.GetString("Message_PleasePatient");
        SetColor(colorYellow);
    }

    void UpdatePre()  //准备阶段
    {
        blueItem.SetActive(false);
        yellowItem.SetActive(false);
        // Above 15 seconds, or exactly 0, the banner is cyan with the normal prepare tip. From 1
        // to 15 it turns red with the pause-window-closed tip.
        if (data.PrepareCountDownTime > 15 || data.PrepareCountDownTime == 0)
        {
            background.sprite = SpriteManager.Get("gamestatus_cyan");
            title.text = string.Format("{0} : {1:D2}", data.PrepareCountDownTime / 60, data.PrepareCountDownTime % 60);
            label.text = LanguageManager.GetString("Message_PreparationStage");
            tips.text = LanguageManager.GetString("Message_PerformanceTipInPrepare");
            SetColor(colorCyan);
        }
        else
        {
            background.sprite = SpriteManager.Get("gamestatus_red");
            title.text = string.Format("{0} : {1:D2}", data.PrepareCountDownTime / 60, data.PrepareCountDownTime % 60);
            label.text = LanguageManager.GetString("Message_PreparationStage");
            tips.text = LanguageManager.GetString("Message_PauseWindowClosed");
            SetColor(colorRed);
        }
    }

    void UpdateSelfCheck()
    {
        // The activeSelf checks change each item only on a transition, so the log line is written
        // once per entry into this state.
        if (yellowItem.activeSelf)
        {
            yellowItem.SetActive(false);
        }
        if (!blueItem.activeSelf)
        {
            Debuger.Log(DebugLogEnum.GAMESERVICE, "进入了自检并且倒计时");
            blueItem.SetActive(true);
        }

        background.sprite = SpriteManager.Get("gamestatus_cyan");
        // Fill is elapsed over 15 seconds, so 7.5 seconds gives 0.5.
        blueTopItem.fillAmount = selfCheckTime / 15f;
        title.text = "";
        label.text = LanguageManager.GetString("Message_SelfCheckStage");
        tips.text = LanguageManager.GetString("Message_DontRush");
        SetColor(colorCyan);
    }

    void UpdateCheckPaused()
    {
        if (blueItem.activeSelf)
        {
            blueItem.SetActive(false);
        }
        if (!yellowItem.activeSelf)
        {
            Debuger.Log(DebugLogEnum.GAMESERVICE, "进入了自检并且暂停");
            yellowItem.SetActive(true);
        }
        background.sprite = SpriteManager.Get("gamestatus_yellow");
        // When paused, the local counter is reset to the server pass time, so the running count
        // resumes from that value.
        selfCheckTime = data.GamePassTime;
        yellowTopItem.fillAmount = selfCheckTime / 15f;
        title.text = "";
        label.text = LanguageManager.GetString("Message_SelfCheckStage");
        tips.text = LanguageManager.GetString("Message_PleasePatient");
        SetColor(colorYellow);
    }

    void SetColor(Color color)
    {
        title.color = color;
        label.color = color;
        tips.color = color;
    }
}
