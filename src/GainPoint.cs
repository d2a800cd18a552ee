/*
 * Shows the centre gain point panel: each team's gain-point value, blood-pack count and energy
 * bar, plus the point's cooldown. A blood-pack notification from the server switches one side into
 * a full-bar highlight. Update holds that highlight for about 0.7 seconds, then returns to
 * SetNormal and resumes redrawing every frame from the team data in ClientDataManager. A
 * game-progress reply resets the highlight. Handlers are registered in Start and released in
 * OnDestroy through the same notifier.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GainPoint : MonoBehaviour
{
    public Text redEnergyLable;
    public Text blueEnergyLable;
    public Text redX;
    public Text blueX;
    public Text redBloodPackNumLable;
    public Text blueBloodPackNumLable;
    public Text gainPonitCoolTimeLabel;
    public Image middleIcon;
    public Image redBar;
    public Image blueBar;
    public Image redIcon;
    public Image blueIcon;

    private int redEnergy;
    private int blueEnergy;
    private int redBloodPackNum;
    private int blueBloodPackNum;

    private int gainponitcooltime;
    private ClientDataManager m_data;

    /// <summary>
    /// Highlight state: PlayRedFullAnimation or PlayBlueFullAnimation sets a flag, and
    /// animation_stay_time counts the seconds Update has seen either flag. All three are cleared
    /// together when the highlight ends.
    /// </summary>
    private bool redanimation = false;
    private bool blueanimation = false;
    private float animation_stay_time = 0;
    void Start()
    {
        m_data = ClientDataManager.Instance;
        InitEvent();
        InitUIAndData();
    }

    private void InitUIAndData()
    {
        redEnergy = 0;
        blueEnergy = 0;
        redBloodPackNum = 0;
        blueBloodPackNum = 0;
        animation_stay_time = 0;
        redanimation = false;
        blueanimation = false;
        redX.text = "X";
        blueX.text = "X";
    }
    private INotifier notifier;
    public void InitEvent()
    {
        notifier = new Notifier(ThreadPool.MainLoop);
        notifier.AddEvent(ProtoDef.S2C_中心增益点_Notify_添加血包, OnAddBloodPack);
        notifier.AddEvent(ProtoDef.CurGameProgressAck, OnCurGameProgress);
    }

    /// <summary>
    /// A game-progress reply drops any running highlight and puts the X labels back.
    /// </summary>
    void OnCurGameProgress(RecvProtoEvent obj)
    {
        InitUIAndData();
    }

    private void OnAddBloodPack(RecvProtoEvent ev)
    {
        S2C_中心增益点_Notify_添加血包 proto = ev.proto as S2C_中心增益点_Notify_添加血包;
        // Team id 0 is treated as red; any other value highlights blue.
        if (proto.teamid == 0)
        {
            PlayRedFullAnimation();
        }
        else
        {
            PlayBlueFullAnimation();
        }
    }

    void Update()
    {
        // While a highlight runs, the normal redraw is skipped, so the labels and bar scale stay
        // at the forced full values.
        if (redanimation || blueanimation)
        {
            // If both flags are set, only the red side is reapplied each frame. Blue keeps what
            // its own call last set until the shared timer ends both highlights.
            if (redanimation)
                PlayRedFullAnimation();
            else
                PlayBlueFullAnimation();

            animation_stay_time += Time.deltaTime;
            // Once more than 0.7 s of frame time has built up, both highlights end together and
            // the idle sprites return in the same frame.
            if (animation_stay_time > 0.7f)
            {
                redanimation = false;
                blueanimation = false;
                animation_stay_time = 0;
                SetNormal();
            }
        }
        else
        {
            // SetNormal runs every frame here, so the middle icon shows the loading sprite unless
            // the zero-cooldown check below replaces it.
            SetNormal();
            redEnergyLable.text = m_data.teamInfos[RobotCampType.ROBOT_CAMP_TYPE_RED].gainPointData.ToString();
            blueEnergyLable.text = m_data.teamInfos[RobotCampType.ROBOT_CAMP_TYPE_BLUE].gainPointData.ToString();
            redBloodPackNumLable.text = m_data.teamInfos[RobotCampType.ROBOT_CAMP_TYPE_RED].bloodPackNum.ToString();
            blueBloodPackNumLable.text = m_data.teamInfos[RobotCampType.ROBOT_CAMP_TYPE_BLUE].bloodPackNum.ToString();
            // The cooldown is rounded up to whole seconds, so 2.3 becomes 3 and the label reads
            // "3S".
            gainponitcooltime = (int)Math.Ceiling(m_data.中心增益点冷却时间);
            gainPonitCoolTimeLabel.text = gainponitcooltime.ToString() + "S";
            if (gainponitcooltime == 0)
            {
                gainPonitCoolTimeLabel.text = "";
                middleIcon.sprite = SpriteManager.Get("Elements-BloodPack-Mid-Norm@2x");
            }

            // Bar width on the x axis is gainPointData over 100, so 45 gives a scale of 0.45; the
            // y scale stays 1.
            float redbarscale = m_data.teamInfos[RobotCampType.ROBOT_CAMP_TYPE_RED].gainPointData / 100f;
            float bluebarscale = m_data.teamInfos[RobotCampType.ROBOT_CAMP_TYPE_BLUE].gainPointData / 100f;
            redBar.rectTransform.localScale = new Vector2(redbarscale, 1);
            blueBar.rectTransform.localScale = new Vector2(bluebarscale, 1);
        }
    }

    /// <summary>
    /// Forces the red side to its full look and sets the flag that Update watches. Calling it again
    /// does not reset the stay timer.
    /// </summary>
    public void PlayRedFullAnimation()
    {
        redanimation = true;
        redBar.rectTransform.localScale = new Vector2(1, 1);
        redEnergyLable.text = "100";
        redX.text = "";
        redBloodPackNumLable.text = "";
        redBar.sprite = SpriteManager.Get("Elements-BloodPack-EnergyBar-L-Fill-Red@2x_0");
        middleIcon.sprite = SpriteManager.Get("Elements-BloodPack-Mid-Active-Red@2x");
        redIcon.sprite = SpriteManager.Get("Elements-BloodPack-PackVolumn-Red-Active@2x");
    }

    public void PlayBlueFullAnimation()
    {
        blueanimation = true;
        blueBar.rectTransform.localScale = new Vector2(1, 1);
        blueEnergyLable.text = "100";
        blueX.text = "";
        blueBloodPackNumLable.text = "";
        blueBar.sprite = SpriteManager.Get("Elements-BloodPack-EnergyBar-R--Fill-Blue@2x_0");
        middleIcon.sprite = SpriteManager.Get("Elements-BloodPack-Mid-Active-Blue@2x");
        blueIcon.sprite = SpriteManager.Get("Elements-BloodPack-PackVolumn-Blue-Active@2x");
    }

    /// <summary>
    /// Restores the idle sprites and X labels on both sides. It leaves the bar scale and number
    /// labels alone; the normal branch of Update rewrites those.
    /// </summary>
    public void SetNormal()
    {
        redX.text = "X";
        blueX.text = "X";
        redBar.sprite = SpriteManager.Get("Elements-BloodPack-EnergyBar-L-Fill-Norm@2x_0");
        redIcon.sprite = SpriteManager.Get("Elements-BloodPack-PackVolumn-Red-Norm@2x");
        blueBar.sprite = SpriteManager.Get("Elements-BloodPack-EnergyBar-R--Fill-Norm@2x_0");
        blueIcon.sprite = SpriteManager.Get("Elements-BloodPack-PackVolumn-Blue-Norm@2x");
        middleIcon.sprite = SpriteManager.Get("Elements-BloodPack-Mid-Loading@2x");
    }

    /// <summary>
    /// The null check covers destruction before Start has created the notifier.
    /// </summary>
    void OnDestroy()
    {
        if (notifier != null)
        {
            notifier.Clear();
        }
    }
}
