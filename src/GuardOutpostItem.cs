/*
 * Draws one small status card for a guard or outpost robot, chosen by robotId, from that robot's
 * entry in ClientDataManager.robotsData. DoUpdate checks that the entry exists. It then refreshes
 * the HP bar and bullet count, and runs both the guard and outpost sprite logic; each returns
 * early unless robotType matches. The sprite logic builds names by appending a state suffix (dead,
 * invincible, low, normal, abnormal) to a base name. Each name is then passed with teamType to
 * SpriteManager.Get. A low HP state starts the blinking lowBloodEffect, and most other states stop
 * it at full.
 */
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// 7,11 红方哨兵兵种和己方哨兵兵种
/// 107,111 蓝方哨兵兵种和己方哨兵兵种
/// </summary>
public class GuardOutpostItem : MonoBehaviour
{
    public int robotId;
    public Text bloodValue;
    public Image avatar;
    public Image bloodSlid;
    public Image bloodbg;
    public Image bg;
    public Image border;
    public Image bulletImg;
    public Text bullet;
    public Material gray_effect;
    public TransAlpha lowBloodEffect;

    private GameObject guard;
    private float updateTimeSpan;
    private ClientDataManager data;
    /// <summary>
    /// "red" for ids 7 and 11, "blue" for 107 and 111. Any other id leaves it null, which is then
    /// passed to every SpriteManager.Get call.
    /// </summary>
    private string teamType;

    void Start()
    {
        data = ClientDataManager.Instance;
        if (robotId == 7 || robotId == 11)
        {
            teamType = "red";
        }
        if(robotId == 107 || robotId == 111)
        {
            teamType = "blue";
        }
        // Only ids 7 and 107 pass their id to the child MouseMove component.
        if(robotId == 7)
        {
            GetComponentInChildren<MouseMove>().SetRobotId(7);
        }
        if (robotId == 107)
        {
            GetComponentInChildren<MouseMove>().SetRobotId(107);
        }

    }

    void Update()
    {
        updateTimeSpan += Time.deltaTime;
        if (updateTimeSpan >= 0.1f)
        {
            DoUpdate();
        }
    }

    void DoUpdate()
    {
        // Out-of-range ids and empty slots skip the whole refresh, so the card keeps its last
        // sprites and text.
        if (robotId < 0 || robotId >= data.robotsData.Length)
        {
            return;
        }

        if (data.robotsData[robotId] == null)
        {
            return;
        }
        UpdateBlood();
        UpdateBullet();
        UpdateGuardLogic();
        UpdateOutpostLogic();
    }

    void UpdateBlood()
    {
        int cur = data.robotsData[robotId].curHP;
        int max = data.robotsData[robotId].fixHP;
        // With no HP or no max HP the number is not shown. An abnormal robot (not joined, offline,
        // or banned) gets a full bar with invisible text; otherwise the bar is empty with a grey
        // "0".
        if(max == 0 || cur == 0)
        {
            if (CheckAbnormalState())
            {
                bloodSlid.fillAmount = 1f;
                bloodValue.color = Color.clear;
            }
            else
            {
                bloodSlid.fillAmount = 0f;
                bloodValue.color = Color.gray;
                bloodValue.text = "0";
            }
            return;
        }

        bloodValue.text = "" + cur;
        bloodValue.color = Color.white;
        float percent = (float)cur / (float)max;
        // Low non-zero values are drawn at no less than 10% so the bar stays visible. For example,
        // 50 of 1000 gives 0.05, shown as 0.1, while 300 of 1000 shows as 0.3.
        bloodSlid.fillAmount = (percent > 0.1f || percent == 0f ? percent : 0.1f);
    }

    void UpdateBullet()
    {
        if(bullet == null)
        {
            return;
        }
        bool notJoined = false;
        // Only robots 7 and 107 are checked for joining; an unjoined one shows "-" instead of a
        // count.
        if ((robotId == 7 || robotId == 107) && !data.robotsData[robotId].robotStatus.joinState)
        {
            notJoined = true;
        }
        int num = data.robotsData[robotId].small_shooter1_left_sum;
        bullet.text = notJoined ? "-" : "" + (num > 0 ? num : 0);
        // The bullet is greyed when bulletSum is 500 or more, when the robot is dead or not
        // joined, or when it has no bullets left. Negative counts are shown as 0.
        if (data.robotsData[robotId].bulletSum >= 500 || !data.robotsData[robotId].robotStatus.survivalState|| notJoined || num <= 0)
        {
            bullet.color = Color.gray;
            bulletImg.sprite = SpriteManager.Get("wingman_bullet_dark");
        }
        else
        {
            bullet.color = Color.white;
            bulletImg.sprite = SpriteManager.Get("wingman_bullet_light");
        }
    }

    void UpdateGuardLogic()
    {
        if(data.robotsData[robotId].robotType != (int)RobotType.Guard)
        {
            return;
        }
        // The {0} in each base name is filled through SpriteManager.Get with teamType; the
        // branches below only append suffixes.
        string bgImgName = "{0}_wingman_bg";
        string borderImgName = "{0}_wingman_bullet";
        string avatarImgName = "{0}_guard_avatar";
        string bloodbgStr = "{0}_wingman_blood_bg";
        string bloodStr = "{0}_wingman_blood";

        // The branches are checked in order: offline with 0 HP, dead, invincible buff, low HP,
        // then normal. The first match decides the background and blood bar suffixes.
        if (!data.robotsData[robotId].robotStatus.connState && data.robotsData[robotId].curHP == 0)
        {
            //离线
            bgImgName += "_dead";
            if (CheckAbnormalState())
            {
                bloodStr += "_abnormal";
            }
            else
            {
                bloodStr += "_normal";
            }
            if (lowBloodEffect.running)
            {
                lowBloodEffect.StopAndFull();
            }
        }
        else if (!data.robotsData[robotId].robotStatus.survivalState)
        {
            //死亡
            bgImgName += "_dead";
            if (CheckAbnormalState())
            {
                bloodStr += "_abnormal";
            }
            else
            {
                bloodStr += "_normal";
            }
            if (lowBloodEffect.running)
            {
                lowBloodEffect.StopAndFull();
            }
        }
        else if (Utility.CheckInvincibleBuffExist(robotId))
        {
            //战车上线无敌状态
            bgImgName += "_invincible";
            bloodStr += "_invincible";
            if (lowBloodEffect.running)
            {
                lowBloodEffect.StopAndFull();
            }
        }
        else if (data.robotsData[robotId].curHP * 5 <= data.robotsData[robotId].fixHP && data.robotsData[robotId].curHP != 0)
        {
            //低血量
            bloodStr += "_low";
            if (!lowBloodEffect.running)
            {
                lowBloodEffect.StartByOne();
            }
        }
        else
        {
            //正常状态
            bloodStr += "_normal";
            if (lowBloodEffect.running)
            {
                lowBloodEffect.StopAndFull();
            }
        }
        // Runs after the state branches and can replace the whole avatar name for offline or
        // sent-off robots.
        CheckOtherState(robotId, ref avatarImgName);

        bg.sprite = SpriteManager.Get(bgImgName, teamType);
        border.sprite = SpriteManager.Get(borderImgName, teamType);
        avatar.sprite = SpriteManager.Get(avatarImgName, teamType);
        bloodbg.sprite = SpriteManager.Get(bloodbgStr, teamType);
        bloodSlid.sprite = SpriteManager.Get(bloodStr, teamType);
    }

    void UpdateOutpostLogic()
    {
        if(data.robotsData[robotId].robotType != (int)RobotType.Outpost)
        {
            return;
        }
        string bloodStr = "{0}_wingman_blood";
        string bgImgName = "{0}_wingman_bg";
        string avatarImgName = "{0}_outpost_avatar";
        // Uses the same state order as the guard logic. It does not set the border or blood
        // background, and the invincible branch leaves lowBloodEffect running if it already is.
        if (!data.robotsData[robotId].robotStatus.connState && data.robotsData[robotId].curHP == 0)
        {
            //离线
            bgImgName += "_dead";
            if (CheckAbnormalState())
            {
                bloodStr += "_abnormal";
            }
            else
            {
                bloodStr += "_normal";
            }
            if (lowBloodEffect.running)
            {
                lowBloodEffect.StopAndFull();
            }
        }
        else if (!data.robotsData[robotId].robotStatus.survivalState)
        {
            //死亡
            bgImgName += "_dead";
            if (CheckAbnormalState())
            {
                bloodStr += "_abnormal";
            }
            else
            {
                bloodStr += "_normal";
            }
            if (lowBloodEffect.running)
            {
                lowBloodEffect.StopAndFull();
            }
        }
        else if (Utility.CheckInvincibleBuffExist(robotId))
        {
            //战车上线无敌状态
            bgImgName += "_invincible";
            bloodStr += "_invincible";
        }
        else if (data.robotsData[robotId].curHP * 5 <= data.robotsData[robotId].fixHP && data.robotsData[robotId].curHP != 0)
        {
            //低血量
            bloodStr += "_low";
            if (!lowBloodEffect.running)
            {
                lowBloodEffect.StartByOne();
            }
        }
        else
        {
            //正常状态
            bloodStr += "_normal";
            if (lowBloodEffect.running)
            {
                lowBloodEffect.StopAndFull();
            }
        }
        CheckOtherState(robotId, ref avatarImgName);

        bg.sprite = SpriteManager.Get(bgImgName, teamType);
        avatar.sprite = SpriteManager.Get(avatarImgName, teamType);
        bloodSlid.sprite = SpriteManager.Get(bloodStr, teamType);
    }

    void SetGrayEffect(bool enable)
    {
        if (enable)
        {
            bg.material = gray_effect;
            border.material = gray_effect;
            avatar.material = gray_effect;
            if(bullet != null)
                bullet.material = gray_effect;
        }
        else
        {
            bg.material = null;
            border.material = null;
            avatar.material = null;
            if (bullet != null)
                bullet.material = null;
        }
    }

    /// <summary>
    /// True when the robot has not joined, is not connected, or is dead with the Ban death
    /// substate.
    /// </summary>
    bool CheckAbnormalState()
    {
        if (!data.robotsData[robotId].robotStatus.joinState
            || !data.robotsData[robotId].robotStatus.connState
            || (!data.robotsData[robotId].robotStatus.survivalState
                && data.robotsData[robotId].robotStatus.deathSubState == (int)DeathSubState.Ban))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Offline takes priority over banned. When either matches, the avatar name is replaced with a
    /// bare key that has no {0} placeholder, so the team name has no effect on that sprite.
    /// </summary>
    void CheckOtherState(int id, ref string avatar)
    {
        string key = "";
        if (!data.robotsData[id].robotStatus.connState)
        {
            key = "offline";
        }
        else if (!data.robotsData[id].robotStatus.survivalState && data.robotsData[id].robotStatus.deathSubState == (int)DeathSubState.Ban)
        {
            key = "sendoff";
        }
        if (key != "")
        {
            avatar = key;
        }
    }
}
