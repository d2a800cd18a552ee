/*
 * Sets a dart-hit banner to the attacking team's background, name and colour, with tip text for a
 * hit on a base or an outpost.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MissileItem : MonoBehaviour  {
    public Image bg;
    public Text team;
    public Text tip;
    public Text hitNum;
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// 飞镖击中基地
    /// </summary>
    public void SetDartHitBase(int teamid)
    {
        // Only teamid 1 gives the red banner; any other value, including 0, gives blue. The red
        // name colour is RGB 218, 65, 61 and the blue one 31, 125, 255.
        if (teamid == 1)
        {
            bg.sprite = SpriteManager.Get("dart_middle_red");
            team.text = "红方";
            team.color = new Color(218f / 255f, 65f / 255f, 61f / 255f, 1f);
            tip.text = "飞镖击中基地";
        }
        else
        {
            bg.sprite = SpriteManager.Get("dart_middle_blue");
            team.text = "蓝方";
            team.color = new Color(31f / 255f, 125f / 255f, 1f, 1f);
            tip.text = "飞镖击中基地";
        }
    }

    /// <summary>
    /// Same team choice and colours as SetDartHitBase; only the tip text differs.
    /// </summary>
    public void SetDartHitOutpost(int teamid)
    {
        if (teamid == 1)
        {
            bg.sprite = SpriteManager.Get("dart_middle_red");
            team.text = "红方";
            team.color = new Color(218f / 255f, 65f / 255f, 61f / 255f, 1f);
            tip.text = "飞镖击中前哨站";
        }
        else
        {
            bg.sprite = SpriteManager.Get("dart_middle_blue");
            team.text = "蓝方";
            team.color = new Color(31f / 255f, 125f / 255f, 1f, 1f);
            tip.text = "飞镖击中前哨站";
        }
    }

    
}
