/*
 * Turns hit notifications and base buff state into on-screen alerts and alarm sounds. Start
 * registers OnHitNofity on a Notifier. Once the client is logged in, Update ticks the hit cooldown
 * and log timers and calls DoUpdate to cache each base's shield and HP after its outpost falls.
 * updateHitSpan is shared between Update and the handler, so an alert for the client's own base
 * fires at most once per cooldown. checkTeamShield keeps one byte of per-team flags so each shield
 * or invincibility message appears once.
 */
using UnityEngine;
using rv;
using model;

public class MessageListener : MonoBehaviour {

    bool redBaseLoseInvincible;
    bool blueBaseLoseInvincible;
    private int redShield;
    private int redCurBasehp;
    private float redShowBaseLogTiming;
    private int blueShield;
    private int blueCurBasehp;
    private float blueShowBaseLogTiming;
    private Notifier notifier;
    private float updateTimeSpan;
    private ClientDataManager data;
    private float updateHitSpan;
    /// <summary>
    /// Per-team shown-message flags written by checkTeamShield; apart from the zeroing in Start,
    /// bits are only ever ORed in, never cleared.
    /// </summary>
    private byte baseShieldRemovedAlready;
    private bool baseCheckReadY;
    // Use this for initialization
    void Start () {
        // With a whole-number MessageCD, Floor of this start value equals MessageCD, so the first
        // base hit passes the cooldown test at once.
        updateHitSpan = NetControlCode.MessageCD + 0.1f;
        redBaseLoseInvincible = true;
        blueBaseLoseInvincible = true;
        baseShieldRemovedAlready = 0;
        baseCheckReadY = false;

        data = ClientDataManager.Instance;
        notifier = new Notifier(ThreadPool.MainLoop);
        notifier.AddEvent(ProtoDef.HitNotify, OnHitNofity);
    }
	
	// Update is called once per frame
	void Update () {
        // Nothing below runs until login succeeds, so the timers and the hit cooldown stay frozen
        // while logged out.
        if (data.LoginStatus != (int)SELECT_SERVER_TYPE.YES) return;
        #region 基地状态监控
        // Both log timers count down by frame time and are then clamped to zero, so a frame that
        // overshoots leaves 0 rather than a negative value.
        if (redShowBaseLogTiming > 0)
        {
            redShowBaseLogTiming -= Time.deltaTime;
        }
        if (redShowBaseLogTiming < 0)
        {
            redShowBaseLogTiming = 0;
        }
        if (blueShowBaseLogTiming > 0)
        {
            blueShowBaseLogTiming -= Time.deltaTime;
        }
        if (blueShowBaseLogTiming < 0)
        {
            blueShowBaseLogTiming = 0;
        }
        // The cooldown only grows while its floor is below MessageCD, so it stops instead of
        // growing without bound; OnHitNofity resets it to 0 after an alert. If MessageCD were 3,
        // it climbs from 0 until it reaches 3.0 and then stays there.
        if (Mathf.Floor(updateHitSpan) < NetControlCode.MessageCD)
        {
            updateHitSpan += Time.deltaTime;
        }
        #endregion
        #region mark
        // DoUpdate is called whenever the accumulated frame time exceeds 0.1 s.
        updateTimeSpan += Time.deltaTime;
        if (updateTimeSpan > 0.1f)
        {
            DoUpdate();
        }
        #endregion
    }

    /// <summary>
    /// Caches a base's HP and shield only once that team's outpost is no longer alive; while the
    /// outpost stands, the cached pair keeps its old values.
    /// </summary>
    private void DoUpdate()
    {
        //无敌状态变化信息

        if (!data.robotsData[(int) RobotCode.Red_Outpost].robotStatus.survivalState)
        {
            // The pair is refreshed only when HP or shield differs from the stored values, and
            // both are written together so they stay in step.
            if (redCurBasehp != data.robotsData[(int) RobotCode.Red_Base].curHP
                || redShield != data.baseShield.redShield)
            {
                redShield = data.baseShield.redShield;
                redCurBasehp = data.robotsData[(int) RobotCode.Red_Base].curHP;
            }
        }

        if (!data.robotsData[(int)RobotCode.Blue_Outpost].robotStatus.survivalState)
        {
            if (blueCurBasehp != data.robotsData[(int) RobotCode.Blue_Base].curHP
                || blueShield != data.baseShield.blueShield)
            {
                blueShield = data.baseShield.blueShield;
                blueCurBasehp = data.robotsData[(int) RobotCode.Blue_Base].curHP;
            }
        }
    }

    #region notifier 接口
    /// <summary>
    /// The own-base alert and the missile announcement are separate checks on the same hit, so a
    /// single notification can pass through both.
    /// </summary>
    private void OnHitNofity(RecvProtoEvent ev)
    {
        HitNotify hit = (HitNotify)ev.proto;
        if (data.GameProgressStatus != (int) GameStatusCode.Action) return;
        if (hit.hit_type > 5) return;
        if (hit.robot_id == (int)RobotCode.Red_Base || hit.robot_id == (int)RobotCode.Blue_Base)
        {
            // Only the client's own base triggers the alert; a hit on the enemy base passes this
            // check but shows nothing and leaves updateHitSpan untouched.
            if (Mathf.Floor(updateHitSpan) >= NetControlCode.MessageCD)
            {
                if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED && hit.robot_id == (int) RobotCode.Red_Base)
                {
                    // Resetting to 0 starts the cooldown; further own-base hits stay silent until
                    // Update has grown the value back to MessageCD. The UIBaseBeHitEvent below
                    // carries 0 for red and 1 for blue.
                    updateHitSpan = 0;
                    MessageCenter.ShowMiddleRed(LanguageManager.GetString(StringCode.Message_RedBaseBehit));
                    AudioManager.GetInstance().PlayByName("7-1警报声");
                    notifier.SendEvent(new UIBaseBeHitEvent(0));
                }
                else if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_BLUE && hit.robot_id == (int)RobotCode.Blue_Base)
                {
                    updateHitSpan = 0;
                    MessageCenter.ShowMiddleBlue(LanguageManager.GetString(StringCode.Message_BlueBaseBehit));
                    AudioManager.GetInstance().PlayByName("7-1警报声");
                    notifier.SendEvent(new UIBaseBeHitEvent(1));
                }
            }
        }

        // Missile hits are shown in the attacker's colour, so a hit on a red structure appears in
        // blue and vice versa. No cooldown applies here, and the missile sound plays for any of
        // the four targets.
        if (hit.hit_type == (int)RobotStatusCode.HIT_GUIDE_SKY)
        {
            if (hit.robot_id == (int)RobotCode.Red_Base || hit.robot_id == (int)RobotCode.Red_Outpost ||
                hit.robot_id == (int)RobotCode.Blue_Base || hit.robot_id == (int)RobotCode.Blue_Outpost)
            {
                if (hit.robot_id == (int)RobotCode.Red_Base)
                {
                    MessageCenter.ShowMiddleBlue(LanguageManager.GetString(StringCode.MessageCenter_BlueMissileHitRedBase));
                }
                if (hit.robot_id == (int)RobotCode.Red_Outpost)
                {
                    MessageCenter.ShowMiddleBlue(LanguageManager.GetString(StringCode.MessageCenter_BlueMissileHitRedOutpost));
                }
                if (hit.robot_id == (int)RobotCode.Blue_Base)
                {
                    MessageCenter.ShowMiddleRed(LanguageManager.GetString(StringCode.MessageCenter_RedMissileHitBlueBase));
                }
                if (hit.robot_id == (int)RobotCode.Blue_Outpost)
                {
                    MessageCenter.ShowMiddleRed(LanguageManager.GetString(StringCode.MessageCenter_RedMissileHitBlueOutpost));
                }

                AudioManager.GetInstance().PlayByName("missile");
            }
        }
    }

    private void baseShieldRemoveCheck()
    {
        //red
        checkTeamShield((int)RobotCode.Red_Base, 0x03);
        //blue
        checkTeamShield((int)RobotCode.Blue_Base, 0x0C);
    }

    /// <summary>
    /// teamBits holds this team's two flag bits. &amp; 0x05 keeps the bit gating the
    /// invincibility-removed message, and &amp; 0x0A the bit gating the shield-lost message. Red
    /// 0x03 gives 0x01 and 0x02; blue 0x0C gives 0x04 and 0x08. Each message shows once, since
    /// nothing here clears its bit.
    /// </summary>
    private void checkTeamShield(int robotId, byte teamBits)
    {
        byte invincibleBit = (byte)(teamBits & 0x05);
        byte shieldBit = (byte)(teamBits & 0x0A);
        // Invincibility counts as removed when the base has neither ARMOR_FREE nor BEGIN_TIME and
        // its message bit is still clear.
        if ((baseShieldRemovedAlready & invincibleBit) == 0 &&
            !Utility.CheckBuffExist(robotId, (int)BUFF.ARMOR_FREE) &&
            !Utility.CheckBuffExist(robotId, (int)BUFF.BEGIN_TIME)
            )
        {
            // If the defence buffs are also gone, one combined message covers both and all of this
            // team's bits are set, so neither branch fires again for this team.
            if (!Utility.CheckBuffExist(robotId, (int)BUFF.BASE_DEFENSE_INIT) &&
                !Utility.CheckBuffExist(robotId, (int)BUFF.BASE_DEFENSE_SAFETY))
            {
                baseShieldRemovedAlready |= teamBits;
                if (teamBits == 0x03)
                {
                    showRedMiddleMessage(LanguageManager.GetString(StringCode.Message_RedBaseRemoveInvincibilityAndShiledLose));
                }
                else
                {
                    showBlueMiddleMessage(LanguageManager.GetString(StringCode.Message_BlueBaseRemoveInvincibilityAndShiledLose));
                }
            }
            else
            {
                // Only the invincibility bit is set here, which leaves the shield message for a
                // later call once the defence buffs drop.
                baseShieldRemovedAlready |= invincibleBit;
                if (teamBits == 0x03)
                {
                    showRedMiddleMessage(LanguageManager.GetString(StringCode.Message_RedBaseRemoveInvincibility));
                }
                else
                {
                    showBlueMiddleMessage(LanguageManager.GetString(StringCode.Message_BlueBaseRemoveInvincibility));
                }
            }
        }
        else if ((baseShieldRemovedAlready & shieldBit) == 0 &&
            !Utility.CheckBuffExist(robotId, (int)BUFF.BASE_DEFENSE_INIT) &&
            !Utility.CheckBuffExist(robotId, (int)BUFF.BASE_DEFENSE_SAFETY)
            )
        {
            // This branch is also reached while invincibility buffs are still present. Red trace:
            // flags 0x00, defence buffs gone, ARMOR_FREE present, so this sets 0x02. A later call
            // after ARMOR_FREE ends takes the first branch, finds the defence buffs gone, shows
            // the combined message and sets 0x03.
            baseShieldRemovedAlready |= shieldBit;
            if (teamBits == 0x03)
            {
                showRedMiddleMessage(LanguageManager.GetString(StringCode.Message_RedBaseShiledLose));
            }
            else
            {
                showBlueMiddleMessage(LanguageManager.GetString(StringCode.Message_BlueBaseShiledLose));
            }
        }
    }

    /// <summary>
    /// Shows the message in red when it contains the client's own team name ("红方" for red, "蓝方" for
    /// blue), and in green otherwise.
    /// </summary>
    private void showMiddleMessage(string msg)
    {
        if ((data.ClientTeamID == (int) TeamCode.RED && msg.Contains("红方")) ||
            (data.ClientTeamID == (int) TeamCode.BLUE && msg.Contains("蓝方")))
            MessageCenter.ShowMiddleRed(msg);
        else
        {
            MessageCenter.ShowMiddleGreen(msg);
        }
    }
    private void showRedMiddleMessage(string msg)
    {
        MessageCenter.ShowMiddleRed(msg);
    }
    private void showBlueMiddleMessage(string msg)
    {
        MessageCenter.ShowMiddleBlue(msg);
    }

    /// <summary>
    /// Same cooldown-gated own-base alert as in OnHitNofity, sharing updateHitSpan, but without the
    /// game-phase and hit_type checks and without sending UIBaseBeHitEvent.
    /// </summary>
    private void OnBaseHitNofity(RecvProtoEvent ev)
    {
        HitNotify hit = (HitNotify)ev.proto;
        if ((hit.robot_id != (int)RobotCode.Blue_Base && hit.robot_id != (int)RobotCode.Red_Base)) return;
        if (Mathf.Floor(updateHitSpan) >= NetControlCode.MessageCD)
        {
            if (data.ClientTeamID == (int)TeamCode.RED && hit.robot_id == (int)RobotCode.Red_Base)
            {
                updateHitSpan = 0;
                MessageCenter.ShowMiddleRed(LanguageManager.GetString(StringCode.Message_RedBaseBehit));
                AudioManager.GetInstance().PlayByName("7-1警报声");
            }
            else if (data.ClientTeamID == (int)TeamCode.BLUE && hit.robot_id == (int)RobotCode.Blue_Base)
            {
                updateHitSpan = 0;
                MessageCenter.ShowMiddleBlue(LanguageManager.GetString(StringCode.Message_BlueBaseBehit));
                AudioManager.GetInstance().PlayByName("7-1警报声");
            }
        }
    }
    /// <summary>
    /// Sets baseCheckReadY once both bases carry ARMOR_FREE or BASE_INVINCIBLE; nothing here clears
    /// it again.
    /// </summary>
    private void ready2Check()
    {
        if (
            (Utility.CheckBuffExist((int)RobotCode.Red_Base, (int)BUFF.ARMOR_FREE) || Utility.CheckBuffExist((int)RobotCode.Red_Base, (int)BUFF.BASE_INVINCIBLE))
            && 
            (Utility.CheckBuffExist((int)RobotCode.Blue_Base, (int)BUFF.ARMOR_FREE) || Utility.CheckBuffExist((int)RobotCode.Blue_Base, (int)BUFF.BASE_INVINCIBLE))
            ) baseCheckReadY = true;
    }
    #endregion
}
