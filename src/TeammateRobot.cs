/*
 * Drives one teammate's status card in the HUD. SetRobotId picks the team and id badge from the
 * robot id. Update then polls the shared ClientDataManager and, once its timer passes 0.1 s,
 * redraws the avatar, level badge, health or drone bar, status tip, background, bullet count and
 * id tint. DoUpdate first chooses between an offline view and the online path. The online helpers
 * run in a fixed order because UpdateOnline re-enables tip, level and avatar before UpdateLevel
 * and UpdateTip may hide them again. A WarningAck for this robot sets a two-second warning flag
 * that UpdateTip and UpdateBlood read, and drone (Unmanned) cards read team-wide airplane status
 * instead of per-robot HP.
 */
using Assets._scripts.Proto;
using DG.Tweening;
using Proto;
using UnityEngine;
using UnityEngine.UI;

public class TeammateRobot : MonoBehaviour
{
    /// <summary>
    /// Robot id, used directly as an index into data.robotsData by every refresh helper; it stays 0
    /// until SetRobotId is called.
    /// </summary>
    private int m_id = 0;
    /// <summary>
    /// Stays Spec unless SetRobotId matches a red or blue id range. While Spec, the airplane status
    /// lookups are skipped and UpdateBG leaves its path placeholders unformatted. UpdateAvatar
    /// falls back to the blue art in that case.
    /// </summary>
    TeamType team = TeamType.Spec;

    public Image tip;
    public Image level;
    public Image idShow;
    public Image avatar;
    public Image addbuff;
    public Image invincible;
    public Text reliving;
    public Text coolingTime;
    public Image bulletBg;
    public Image bulletIcon;
    public Text bullet;
    public Image bulletOff;
    public Image background;
    public RobotBuffGrid buffgrid;

    /// <summary>
    /// Gray and mask share a sprite chosen by UpdateBlood from max HP, or blood_0 for drones and
    /// the offline view. blood_slid's fillAmount carries the actual value and its colour the rune
    /// state.
    /// </summary>
    public Image blood_gray;
    public Image blood_mask;
    public Image blood_slid;

    /// <summary>
    /// Seconds since the last refresh; DoUpdate runs once it exceeds 0.1. Nothing in this class
    /// sets it back to 0, so after the first crossing the card is refreshed every frame.
    /// </summary>
    float updateTimeSpan = 0;

    ClientDataManager data;
    /// <summary>
    /// Holds the WarningAck subscription made in Start, which OnDestroy removes from the main loop.
    /// </summary>
    INotifier notifier;

    void Start()
    {
        this.updateTimeSpan = 0.0f;
        this.data = ClientDataManager.Instance;

        this.notifier = new Notifier(ThreadPool.MainLoop);
        notifier.AddEvent(ProtoDef.WarningAck, OnShowWarningTip);
    }

    /// <summary>
    /// Ids 1–6 map to red and 101–106 to blue; for example 103 gives team Blue and the sprite
    /// blue_teammate_id_3. Any other id leaves team unchanged and the path unformatted. Setting
    /// updateTimeSpan to 1 makes the next Update refresh at once. The same id is handed to the buff
    /// grid and to the TeammateRobotBlood that must exist under this object.
    /// </summary>
    public void SetRobotId(int _id)
    {
        m_id = _id;
        updateTimeSpan = 1;

        string path = "{0}_teammate_id_{1}";
        if (m_id >= 1 && m_id <= 6)
        {
            team = TeamType.Red;
            path = string.Format(path, "red", m_id);
        }

        if (m_id >= 101 && m_id <= 106)
        {
            team = TeamType.Blue;
            path = string.Format(path, "blue", m_id - 100);
        }

        this.idShow.sprite = SpriteManager.Get(path);
        this.buffgrid.InitId(_id);
        this.GetComponentInChildren<TeammateRobotBlood>().Init(_id);
    }

    void Update()
    {
        updateTimeSpan += Time.deltaTime;
        if (updateTimeSpan > 0.1f)
        {
            this.DoUpdate();
        }

        // The warning countdown runs every frame, independent of the refresh throttle. When it
        // reaches zero the flag clears and the next refresh stops showing the warning tip.
        if (warningTipShowTime > 0)
        {
            warningTipShowTime -= Time.deltaTime;
            if (warningTipShowTime <= 0)
            {
                isShowWarningTip = false;
            }
        }
    }

    void DoUpdate()
    {   
        // While not logged in, the card shows the offline view whatever the robot data says.
        if (data.LoginStatus != (int)ConnectStatus.Logined)
        {
            this.UpdateOffline();
            return;
        }   

        // A disconnected robot goes offline only outside game statuses 4, Playing and 6. In those
        // statuses it stays on the online path, so UpdateTip can show the disconnect icon and the
        // drone bar can empty.
        if (data.robotsData[m_id].robotStatus.connState == false && data.GameProgressStatus != 4 && data.GameProgressStatus != (int)GameStatus.Playing && data.GameProgressStatus != 6)
        {
            this.UpdateOffline();
            return;
        }

        // UpdateOnline comes first because it re-activates tip, level and avatar, which
        // UpdateLevel and UpdateTip may then hide again on the same tick.
        this.UpdateOnline();

        this.UpdateAvatar();
        this.UpdateLevel();         
        this.UpdateBlood();
        this.UpdateTip();
        this.UpdateBG();
        this.UpdateBullet();
        this.UpdateRobotId();
    }

    /// <summary>
    /// Hides the card's details and shows full blood_0 sprites. blood_slid, the background, the id
    /// badge and the buff icons are left as they were.
    /// </summary>
    void UpdateOffline()
    {
        if (tip.IsActive())
        {
            this.tip.gameObject.SetActive(false);
        }

        if (level.IsActive())
        {
            this.level.gameObject.SetActive(false);
        }

        if (avatar.IsActive())
        {
            this.avatar.gameObject.SetActive(false);
        }

        if (reliving.IsActive())
        {
            this.reliving.gameObject.SetActive(false);
        }

        if (coolingTime.IsActive())
        {
            this.coolingTime.gameObject.SetActive(false);
        }

        // activeSelf looks only at the bullet object's own flag, unlike the IsActive checks above,
        // which also depend on the component being enabled and its parents active.
        if (this.bulletBg.gameObject.activeSelf)
        {
            this.bulletBg.gameObject.SetActive(false);
        }

        this.blood_gray.sprite = SpriteManager.Get("blood_0");
        this.blood_mask.sprite = SpriteManager.Get("blood_0");
        this.blood_gray.fillAmount = 1;
        this.blood_mask.fillAmount = 1;
    }

    void UpdateOnline()
    {
        if (!tip.IsActive())
        {
            this.tip.gameObject.SetActive(true);
        }

        if (!level.IsActive())
        {
            this.level.gameObject.SetActive(true);
        }

        if (!avatar.IsActive())
        {
            this.avatar.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Chooses the red or blue background and the _dead variant. Drones grey out when dead,
    /// disconnected or while their team's airplane cd is above zero; other robots grey out only
    /// when dead and not relivable by the client. UpdateAvatar and UpdateRobotId apply the same
    /// rule, so a change here should be mirrored there.
    /// </summary>
    void UpdateBG()
    {
        string path = "{0}_teammate_bg";
        if (team == TeamType.Red)
        {
            path = string.Format(path, "red");
        }

        if (team == TeamType.Blue)
        {
            path = string.Format(path, "blue");
        }

        float cd = 0.0f;
        if (team == TeamType.Red)
        {
            cd = data.redAirplaneStatus.cdleft;
        }

        if (team == TeamType.Blue)
        {
            cd = data.blueAirplaneStatus.cdleft;
        }


        if (data.robotsData[m_id].robotType == (int)RobotType.Unmanned)
        {
            //无人机死亡、下线或cd大于0则显示灰掉的背景
            if (!data.robotsData[m_id].robotStatus.survivalState || data.robotsData[m_id].robotStatus.connState == false
                ||cd > 0)
            {
                path += "_dead";
            }
        }
        else
        {
            if (!data.robotsData[m_id].robotStatus.survivalState && !data.robotsData[m_id].robotStatus.isCanReliveByClient)
            {
                path += "_dead";
            }
        }

        this.background.sprite = SpriteManager.Get(path);
    }

    /// <summary>
    /// Non-drones show HP, while drones reuse the bar for remaining firing time or recharge
    /// progress. The rune check at the end recolours the bar in both cases.
    /// </summary>
    void UpdateBlood()
    {   
        if (data.robotsData[m_id].robotType != (int)RobotType.Unmanned)//非无人机走正常血条显示
        {
            int hp = data.robotsData[m_id].curHP;
            int maxHp = data.robotsData[m_id].fixHP;

            // Selects the sprite variant by max HP in steps of 50 with integer division: fixHP 200
            // selects blood_4, and 225 also selects blood_4.
            int imageIndex = maxHp / 50;

            this.blood_gray.sprite = SpriteManager.Get("blood_{0}", imageIndex);
            this.blood_mask.sprite = SpriteManager.Get("blood_{0}", imageIndex);

            // Guards the division; otherwise hp 150 of 200 gives a fill of 0.75.
            if (hp == 0 || maxHp == 0)
            {
                this.blood_slid.fillAmount = 0;
            }
            else
            {
                this.blood_slid.fillAmount = (float)hp / maxHp;
            }

            if (Utility.CheckInvincibleBuffExist(m_id))
            {
                this.invincible.gameObject.SetActive(true);
            }
            else
            {
                this.invincible.gameObject.SetActive(false);
            }

        }
        else//无人机走无人机的血条显示
        {
            string path = "blood_{0}";
            this.blood_gray.sprite = SpriteManager.Get(path, 0);
            this.blood_mask.sprite = SpriteManager.Get(path, 0);

            // Both values are clamped to zero so that a negative input cannot push the fill above
            // full or below empty.
            float shootTimeLeft = 0;   
            float cdLeft = 0;

            bool isFire = false;
            if (team == TeamType.Red)
            {
                isFire = (data.redAirplaneStatus.isFire == 1);
                shootTimeLeft = data.redAirplaneStatus.curshoottime;
                if (shootTimeLeft < 0)
                {
                    shootTimeLeft = 0;
                }

                cdLeft = data.redAirplaneStatus.cdleft;
                if (cdLeft < 0)
                {
                    cdLeft = 0;
                }
            }

            if (team == TeamType.Blue)
            {
                isFire = (data.blueAirplaneStatus.isFire == 1);
                shootTimeLeft = data.blueAirplaneStatus.curshoottime;
                if (shootTimeLeft < 0)
                {
                    shootTimeLeft = 0;
                }

                cdLeft = data.blueAirplaneStatus.cdleft;
                if (cdLeft < 0)
                {
                    cdLeft = 0;
                }
            }

            // The branch order sets priority: left (Ban), disconnected, warning, firing, then
            // recharging. The warning branch only clears the text and keeps the fill from the
            // previous tick.
            if (!data.robotsData[m_id].robotStatus.survivalState && data.robotsData[m_id].robotStatus.joinState && data.robotsData[m_id].robotStatus.deathSubState == (int)DeathSubState.Ban)
            {
                //离开
                this.blood_slid.fillAmount = 0.0f;
                this.coolingTime.text = "";
            }
            else if (data.robotsData[m_id].robotStatus.connState == false)
            {
                this.blood_slid.fillAmount = 0;
                this.coolingTime.text = "";
            }
            else if (isShowWarningTip)
            {
                this.coolingTime.text = "";
            }
            else if (isFire)
            {
                // Firing time is shown out of 30 s, so 15 s left gives a half bar.
                this.blood_slid.fillAmount = shootTimeLeft / 30.0f;
                this.coolingTime.text = "";
            }
            else
            {
                // Recharge progress over 175 s: cdLeft = 120 gives 55/175 ≈ 0.31, and cdLeft = 0 gives a
                // full bar.
                this.blood_slid.fillAmount = (50 + 5 + 120 - cdLeft) / (50 + 5 + 120);//倒计时50+5，cd是120

                // The label shows whole seconds while cd remains (42.7 displays 42s) and is hidden
                // once it reaches zero.
                if (cdLeft <= 0)
                {
                    if (this.coolingTime.gameObject.activeSelf)
                    {
                        this.coolingTime.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (!this.coolingTime.gameObject.activeSelf)
                    {
                        this.coolingTime.gameObject.SetActive(true);
                    }
                    this.coolingTime.text = string.Format("{0}s", (int)cdLeft);

                }
            }
        }



        // Runs for drones and non-drones alike. With a rune buff, both sides get the same colour
        // and the buff icon. Otherwise red ids 1–6 and blue ids 101–106 get their team colour, and
        // any other id keeps its current colour.
        if (Utility.CheckRuneBuffExist(m_id))
        {
            this.addbuff.gameObject.SetActive(true);

            if (m_id >= 1 && m_id <= 6)
            {
                this.blood_slid.color = new Color(178.0f / 255, 239.0f / 255, 116.0f / 255, 1.0f);
            }

            if (m_id >= 101 && m_id <= 106)
            {
                this.blood_slid.color = new Color(178.0f / 255, 239.0f / 255, 116.0f / 255, 1.0f);
            }
        }
        else
        {
            this.addbuff.gameObject.SetActive(false);

            if (m_id >= 1 && m_id <= 6)
            {
                this.blood_slid.color = new Color(236.0f / 255, 57.0f / 255, 46.0f / 255, 1.0f);
            }

            if (m_id >= 101 && m_id <= 106)
            {
                this.blood_slid.color = new Color(33 / 255f, 162 / 255f, 244 / 255f, 1.0f);
            }
        }
    }
    
    /// <summary>
    /// Builds names such as red_teammate_avatar_hero, or blue_teammate_avatar_airplane_dead when
    /// _dead is appended before formatting. Types other than hero, engineer and drone fall back to
    /// soldier, and any non-red team, Spec included, uses blue.
    /// </summary>
    void UpdateAvatar()
    {
        float cd = 0.0f;
        if (team == TeamType.Red)
        {
            cd = data.redAirplaneStatus.cdleft;
        }

        if (team == TeamType.Blue)
        {
            cd = data.blueAirplaneStatus.cdleft;
        }

        string path = "{0}_teammate_avatar_{1}";
        string whichTeam = (team == TeamType.Red) ? "red" : "blue";
        string whichImage = "soldier";

        if (data.robotsData[m_id].robotType == (int)RobotType.Hero)
        {
            whichImage = "hero";
        }

        if (data.robotsData[m_id].robotType == (int)RobotType.Engineer)
        {
            whichImage = "engineer";
        }

        if (data.robotsData[m_id].robotType == (int)RobotType.Unmanned)
        {
            whichImage = "airplane";
            //无人机同时没有存活，连接断开，cd大于0，这三个条件满足之一，则显示为灰色头像
            if (!data.robotsData[m_id].robotStatus.survivalState || data.robotsData[m_id].robotStatus.connState == false
                ||cd > 0)
            {
                path += "_dead";
            }
        }
        else
        {
            if (!data.robotsData[m_id].robotStatus.survivalState && !data.robotsData[m_id].robotStatus.isCanReliveByClient)
            {
                path += "_dead";
            }
        }

        path = string.Format(path, whichTeam, whichImage);
        this.avatar.sprite = SpriteManager.Get(path);
    }
    /// <summary>
    /// Engineers and drones carry no level badge. Levels outside 1–3 are drawn as level 1, and a
    /// dead robot the client cannot relive gets the _dead variant, for example
    /// teammate_level_2_dead.
    /// </summary>
    void UpdateLevel()
    {
        if (data.robotsData[m_id].robotType == (int)RobotType.Engineer
            || data.robotsData[m_id].robotType == (int)RobotType.Unmanned)
        {
            if (level.IsActive())
            {
                this.level.gameObject.SetActive(false);
            }

            return;
        }

        string path = "teammate_level_{0}";
        if (!data.robotsData[m_id].robotStatus.survivalState && !data.robotsData[m_id].robotStatus.isCanReliveByClient)
        {
            path += "_dead";
        }

        switch (data.robotsData[m_id].level)
        {
            case 1:
                path = string.Format(path, "1");
                break;
            case 2:
                path = string.Format(path, "2");
                break;
            case 3:
                path = string.Format(path, "3");
                break;
            default:
                path = string.Format(path, "1");
                break;
        }

        this.level.sprite = SpriteManager.Get(path);
    }
    /// <summary>
    /// Shows at most one status: the leave icon, the warning icon, the disconnect icon, or a reborn
    /// percentage for a dead non-drone with the reborn buff. In any other case the tip is hidden.
    /// Reliving is hidden first so that it stays visible only in the reborn case.
    /// </summary>
    void UpdateTip()
    {
        this.tip.gameObject.SetActive(true);

        if (this.reliving.IsActive())
        {
            this.reliving.gameObject.SetActive(false);
        }

        if (!data.robotsData[m_id].robotStatus.survivalState &&
            data.robotsData[m_id].robotStatus.joinState &&
            data.robotsData[m_id].robotStatus.deathSubState == (int)DeathSubState.Ban)
        {
            //离开
            this.tip.sprite = SpriteManager.Get("teammate_sendoff");
            return;
        }

        else if (isShowWarningTip)
        {
            //预警
            this.tip.sprite = SpriteManager.Get("statusbar_warning_yellow");
        }
        else if (data.robotsData[m_id].robotStatus.connState == false)
        {
            this.tip.sprite = SpriteManager.Get("teammate_disconnect");
        }
        else
        {
            if (!data.robotsData[m_id].robotStatus.survivalState &&//死亡
                Utility.CheckRebornffExist(m_id) &&//有复活的buff
                data.robotsData[m_id].robotType != (int)RobotType.Unmanned)//不是无人机
            {
                if (!this.reliving.IsActive())
                {
                    this.reliving.gameObject.SetActive(true);
                }

                var buffData = Utility.GetBuffByRobotID(m_id, (int)rv.BUFF.REBORN);
                // Progress is the elapsed share of the buff, so 3 left of 10 gives 70%.
                int percent = (int)((1 - buffData.buff_left_time / buffData.buff_max_time) * 100);
                this.reliving.text = string.Format("{0:F0}%", percent);
                this.tip.gameObject.SetActive(false);
            }
            else
            {
                this.tip.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// The bullet readout appears only for a living, connected drone whose team airplane is firing.
    /// When smallShooterDetect[0] is false, the readout is dimmed to half alpha and the bulletOff
    /// overlay is shown.
    /// </summary>
    void UpdateBullet()
    {
        if (data.robotsData[m_id].robotType == (int)RobotType.Unmanned && data.robotsData[m_id].robotStatus.survivalState && data.robotsData[m_id].robotStatus.connState)
        {
            float cur = 0;
            bool isFire = false;

            if (team == TeamType.Red)
            {
                isFire = (data.redAirplaneStatus.isFire == 1);
                cur = data.redAirplaneStatus.curbullet;
            }

            if (team == TeamType.Blue)
            {
                isFire = (data.blueAirplaneStatus.isFire == 1);
                cur = data.blueAirplaneStatus.curbullet;
            }

            if (isFire)
            {
                if (!this.bulletBg.gameObject.activeSelf)
                {
                    this.bulletBg.gameObject.SetActive(true);
                }

                if (data.robotsData[m_id].robotModule.smallShooterDetect[0])
                {
                    this.bulletBg.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                    this.bulletIcon.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                    this.bullet.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                    this.bulletOff.gameObject.SetActive(false);
                }
                else
                {
                    this.bulletBg.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
                    this.bulletIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
                    this.bullet.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);

                    this.bulletOff.gameObject.SetActive(true);
                    this.bulletOff.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
                }

                this.bullet.text = "" + cur;
            }
            else
            {
                if (this.bulletBg.gameObject.activeSelf)
                {
                    this.bulletBg.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            if (this.bulletBg.gameObject.activeSelf)
            {
                this.bulletBg.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Dims the id badge to half alpha under the same grey-out rule as UpdateBG and UpdateAvatar.
    /// </summary>
    public void UpdateRobotId()
    {
        float cd = 0.0f;
        if (team == TeamType.Red)
        {
            cd = data.redAirplaneStatus.cdleft;
        }

        if (team == TeamType.Blue)
        {
            cd = data.blueAirplaneStatus.cdleft;
        }

        if (data.robotsData[m_id].robotType == (int)RobotType.Unmanned)//无人机
        {
            if (!data.robotsData[m_id].robotStatus.survivalState || data.robotsData[m_id].robotStatus.connState == false
                ||cd > 0)
            {
                this.idShow.color = new Color(1, 1, 1, 0.5f);
            }
            else
            {
                this.idShow.color = new Color(1, 1, 1, 1f);
            }
        }
        else
        {
            if (!data.robotsData[m_id].robotStatus.survivalState && !data.robotsData[m_id].robotStatus.isCanReliveByClient)
            {
                this.idShow.color = new Color(1, 1, 1, 0.5f);
            }
            else
            {
                this.idShow.color = new Color(1, 1, 1, 1f);
            }
        }
    }

    private bool isShowWarningTip;
    private float warningTipShowTime;
    /// <summary>
    /// Ignores notifications for other robots. A matching one restarts the 2 s window, so repeated
    /// warnings extend it.
    /// </summary>
    private void OnShowWarningTip(RecvProtoEvent ev)
    {
        WarningNotify p = (WarningNotify)ev.proto;
        if (p.robotID != m_id) return;

        isShowWarningTip = true;

        warningTipShowTime = 2.0f;
    }

    void OnDestroy()
    {
        // Unregisters the handler so a destroyed card no longer receives WarningAck events.
        ThreadPool.MainLoop.RemoveEvent(ProtoDef.WarningAck, OnShowWarningTip);
    }
}
