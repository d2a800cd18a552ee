/*
 * Fills one death-message row: its text, a red or blue background chosen by the first robot's
 * team, and avatar and ID sprites whose resource names are built from the robot's team, type and
 * number. SetSingle fills only the left side, with the robot's dead avatar. SetDouble shows the
 * left robot alive and the right one dead. The setter must run first, because the name builders
 * read robotsData through the data field it assigns.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MiddleRobotDeathItem : MonoBehaviour
{
    public Image background;
    public Text message;
    public Image left_avatar;
    public Image left_id;
    public Image right_avatar;
    public Image right_id;

    private ClientDataManager data;

    //msg，易损本体编号
    public void SetSingle(string msg, int id)
    {
        message.text = msg;
        // data is assigned here because GetRobotAvatar reads robotsData through it, and this row
        // has no Start that would set it.
        data = ClientDataManager.Instance;
        if (GetTeamID(id) == (int)TeamCode.RED)
        {
            background.sprite = SpriteManager.Get("message_red");
        }
        else
        {
            background.sprite = SpriteManager.Get("message_blue");
        }
        left_avatar.sprite = SpriteManager.Get(GetRobotAvatar(id) + "_dead");
        // When no sprite matches the built name, the image object is hidden instead of showing an
        // Image with no sprite.
        if (left_avatar.sprite == null)
        {
            left_avatar.gameObject.SetActive(false);
        }
        left_id.sprite = SpriteManager.Get(GetRobotID(id));
        if (left_id.sprite == null)
        {
            left_id.gameObject.SetActive(false);
        }
    }

    public void SetDouble(string msg, int leftId, int rightId)
    {
        message.text = msg;
        data = ClientDataManager.Instance;
        if (GetTeamID(leftId) == (int)TeamCode.RED)
        {
            background.sprite = SpriteManager.Get("message_red");
        }
        else
        {
            background.sprite = SpriteManager.Get("message_blue");
        }
        left_avatar.sprite = SpriteManager.Get(GetRobotAvatar(leftId));
        right_avatar.sprite = SpriteManager.Get(GetRobotAvatar(rightId) + "_dead");

        left_id.sprite = SpriteManager.Get(GetRobotID(leftId));
        if (left_id.sprite == null)
        {
            left_id.gameObject.SetActive(false);
        }
        right_id.sprite = SpriteManager.Get(GetRobotID(rightId));
        if (right_id.sprite == null)
        {
            right_id.gameObject.SetActive(false);
        }
    }
    
    //mark
    //获取队伍ID
    private int GetTeamID(int robotid)
    {
        // IDs are matched by enum range, Red_Hero through Red_Outpost and Blue_Hero through
        // Blue_Outpost; anything outside both ranges falls back to red.
        if (robotid >= (int)RobotCode.Red_Hero && robotid <= (int)RobotCode.Red_Outpost) return (int)TeamCode.RED;
        if (robotid >= (int)RobotCode.Blue_Hero && robotid <= (int)RobotCode.Blue_Outpost) return (int)TeamCode.BLUE;

        return (int)TeamCode.RED;
    }

    /// <summary>
    /// 获取头像资源
    /// </summary>
    /// <param name="robotid"></param>
    /// <returns></returns>
    private string GetRobotAvatar(int robotid)
    {
        // Builds names such as red_message_hero or blue_message_sapper. The type checks run in
        // order, so a later match overrides an earlier one, and unlisted types keep the infantry
        // default.
        string teamname = "red";
        if (GetTeamID(robotid) == (int)TeamCode.BLUE) teamname = "blue";

        string typename = "infantry";
        if (data.robotsData[robotid].robotType == (int)RobotTypeCode.Robot_Type_Hero)
        {
            typename = "hero";
        }
        if (data.robotsData[robotid].robotType == (int)RobotTypeCode.Robot_Type_Guard)
        {
            typename = "guard";
        }
        if (data.robotsData[robotid].robotType == (int)RobotTypeCode.Robot_Type_Engineer)
        {
            typename = "sapper";
        }
        if (data.robotsData[robotid].robotType == (int)RobotTypeCode.Robot_Type_Outpost)
        {
            typename = "outpost";
        }
        if (data.robotsData[robotid].robotType == (int)RobotType.Unmanned)
        {
            typename = "airplane";
        }
        if (data.robotsData[robotid].robotType == (int)RobotTypeCode.Robot_Type_Dart)
        {
            typename = "launcher";
        }

        return string.Format("{0}_message_{1}", teamname, typename);
    }

    /// <summary>
    /// 获取ID资源
    /// </summary>
    /// <param name="robotid"></param>
    /// <returns></returns>
    private string GetRobotID(int robotid)
    {
        string teamname = "red";
        if (GetTeamID(robotid) == (int)TeamCode.BLUE)
        {
            teamname = "blue";
            // Blue IDs are shifted onto the red range, so Blue_Hero becomes the value of Red_Hero.
            // A red and a blue robot in the same slot therefore share one number suffix and differ
            // only by team prefix.
            robotid = robotid - (int)RobotCode.Blue_Hero + (int)RobotCode.Red_Hero;
        }


        return string.Format("{0}_message_id_{1}", teamname, robotid);
    }
}
