/*
 * Fills one robot row in the team tab from ClientDataManager.robotsData, keyed by the id passed to
 * InitId. InitId must run before the first Update, because it sets the data reference that every
 * refresh reads. About every 0.1 seconds DoUpdate writes HP, power, heat, speed and reward while
 * connected, and zeros when not. It then always refreshes the status tip, id badge, avatar, name
 * and level sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabRobot : MonoBehaviour
{
    private TeamType team;
    private int m_id;

    public Image id;
    public Image avatar;
    public Image level;
    public Image tip;

    public Text robotName;
    public Image blood;

    public Text bloodValue;
    
    public Text skill_power;
    public Text skill_heat;
    public Text skill_speed;

    public Text reward;

    string teamLabel;



    private float updateTimeSpan = 0f;
    private ClientDataManager data;  

    public void InitId(int _id)
    {
        m_id = _id;
        updateTimeSpan = 0;
        data = ClientDataManager.Instance;
    }
    private void Update()
    {
        updateTimeSpan += Time.deltaTime;
        if (updateTimeSpan > 0.1f)
        {
            DoUpdate();
        }
    }

    void DoUpdate()
    {
        updateTimeSpan = 0;
        if (data.LoginStatus != (int)LoginStatusDef.GameServerConnected)
        {
            ClearData();
        }
        else
        {
            { 
                int cur = data.robotsData[m_id].curHP;
                int fix = data.robotsData[m_id].fixHP;
                // Guards against dividing by a zero fixHP; for example cur 300 and fix 600 give a
                // fillAmount of 0.5 and the text 300 / 600.
                if (cur == 0 || fix == 0)
                {
                    blood.fillAmount = 0f;

                }
                else
                {
                    blood.fillAmount = (float)cur / (float)fix;
                }
                bloodValue.text = cur + " / " + fix;
            }
            skill_power.text = data.robotsData[m_id].fixPower + string.Empty;

            reward.text = data.robotsData[m_id].expOffer + string.Empty;

            

            // Heroes show the big values and every other type shows the small ones; the engineer
            // check below overwrites all three skill labels with a dash, so it must stay after
            // this branch.
            if (data.robotsData[m_id].robotType == (int)RobotType.Hero)
            {
                skill_heat.text = data.robotsData[m_id].bigFixHeat + string.Empty;
                skill_speed.text = data.robotsData[m_id].bigFixSpeed + string.Empty;
            }
            else
            {
                skill_heat.text = data.robotsData[m_id].smallFixHeat + string.Empty;
                skill_speed.text = data.robotsData[m_id].smallFixSpeed + string.Empty;
            }

            if(data.robotsData[m_id].robotType == (int)RobotType.Engineer)
            {
                skill_power.text = "-";
                skill_heat.text = "-";
                skill_speed.text = "-";
            }
        }
        

        // The branch order sets priority: offline beats ban, ban beats dead. A connected,
        // unbanned, living robot hides the tip.
        tip.gameObject.SetActive(true);
        if (!data.robotsData[m_id].robotStatus.connState)
        {
            tip.sprite = SpriteManager.Get("validate_offline");
        }
        else if (data.robotsData[m_id].robotStatus.deathSubState == (int)DeathSubState.Ban)
        {
            tip.sprite = SpriteManager.Get("validate_ban");
        }
        else if (!data.robotsData[m_id].robotStatus.survivalState)
        {
            tip.sprite = SpriteManager.Get("validate_dead");
        }
        else
        {
            tip.gameObject.SetActive(false);
        }

        // Ids 1 to 11 map to red badges 1 to 11 and ids 101 to 111 to blue badges 1 to 11; for
        // example id 103 gives idNum 3 and the sprite blue_tab_id_3. An id outside both ranges
        // keeps idNum 0 and leaves teamLabel and team unchanged.
        int idNum = 0;
        if(m_id >= 1 && m_id <= 11)
        {
            idNum = m_id;
            teamLabel = "red";
            team = TeamType.Red;
        }

        if (m_id >= 101 && m_id <= 111)
        {
            teamLabel = "blue";
            team = TeamType.Blue;
            idNum = (m_id - 101) + 1;
        }

        id.sprite = SpriteManager.Get(string.Format("{0}_tab_id_{1}", teamLabel, idNum));

        string kind = "";
        if (data.robotsData[m_id].robotType == (int)RobotType.Hero)
        {
            kind = "hero";
        }
        else if(data.robotsData[m_id].robotType == (int)RobotType.Engineer)
        {
            kind = "sapper";
        }
        else if(data.robotsData[m_id].robotType == (int)RobotType.Sentry)
        {
            kind = "guard";
        }
        else
        {
            kind = "infantry";
        }



        // For example a dead red hero loads red_tab_hero_dead; a living robot uses the name
        // without the suffix.
        string assetName = string.Format("{0}_tab_{1}", teamLabel, kind);
        if (!data.robotsData[m_id].robotStatus.survivalState)
            assetName += "_dead";
        avatar.sprite = SpriteManager.Get(assetName);

        // Only engineers hide the level badge; every other type shows it.
        if (data.robotsData[m_id].robotType == (int)RobotType.Hero)
        {
            robotName.text = LanguageManager.GetString("Robot_Hero");
            level.gameObject.SetActive(true);
        }
        else if(data.robotsData[m_id].robotType == (int)RobotType.Engineer)
        {
            robotName.text = LanguageManager.GetString("Robot_Engineer");
            level.gameObject.SetActive(false);
        }
        else
        {
            robotName.text = LanguageManager.GetString("Robot_Standard");
            level.gameObject.SetActive(true);
        }

        // Levels 3 and 2 get their own sprite; any other value, including 0, falls back to
        // tab_level_1.
        if (data.robotsData[m_id].level == 3)
        {
            level.sprite = SpriteManager.Get("tab_level_3");
        }
        else if (data.robotsData[m_id].level == 2)
        {
            level.sprite = SpriteManager.Get("tab_level_2");
        }
        else
        {
            level.sprite = SpriteManager.Get("tab_level_1");
        }
    }

    /// <summary>
    /// Only the numeric fields are reset here; DoUpdate still refreshes the tip, badge, avatar and
    /// name after this call.
    /// </summary>
    private void ClearData()
    {
        blood.fillAmount = 0f;
        bloodValue.text = "0";
        skill_heat.text = "0";
        skill_power.text = "0";
        skill_speed.text = "0";
        reward.text = "0";
    }
}
