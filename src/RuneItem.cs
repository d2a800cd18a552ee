/*
 * Fills one energy-mechanism (rune) notice card for a team. SetBigRune lays out three text lines
 * showing the ring count and the buff values. SetSmallRune shifts the labels, hides the third line
 * and shows fixed text. Both methods set positions, colors and the team sprite on every call, so
 * either can follow the other on the same card.
 */
using UnityEngine;
using UnityEngine.UI;

public class RuneItem : MonoBehaviour
{
    public Image bg;
    public Text team;
    public Text tip1;
    public Text tip2;
    public Text tip3;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Repositions tip1 and tip2 before filling them, which undoes the offsets SetSmallRune
    /// applies. It also reactivates tip3 if an earlier small-rune call hid it.
    /// </summary>
    public void SetBigRune(int teamid, int ringSum, int atkBuffVal, int defBuffVal)
    {
        tip1.rectTransform.localPosition = new Vector2(-114f, -354f);
        tip2.rectTransform.localPosition = new Vector2(0f, -401f);
        tip2.color = new Color(138f / 255, 144f / 255, 140f / 255, 1f);
        if (!tip3.gameObject.activeSelf)
        {
            tip3.gameObject.SetActive(true);
        }
        // Team 0 gets the red sprite and label; any other id, not just 1, gets the blue one.
        if (teamid == 0)
        {
            bg.sprite = SpriteManager.Get("rune_red_icon_big");
            team.text = "红方";
            team.rectTransform.localPosition = new Vector2(-140f, -355.5f);
            team.color = new Color(218f / 255, 65f / 255, 61f / 255);
        }
        else
        {
            bg.sprite = SpriteManager.Get("rune_blue_icon_big");
            team.text = "蓝方";
            team.rectTransform.localPosition = new Vector2(-140f, -354f);
            team.color = new Color(31f / 255, 125f / 255, 1f);
        }
        tip1.text = string.Format(LanguageManager.GetString("Rune_RuneRingNumberTip"), ringSum);
        // A positive attack buff is shown offset by 100, so 50 becomes 150; zero or negative
        // values are shown as 0. Only the local parameter changes.
        if (atkBuffVal > 0)
        {
            atkBuffVal += 100;
        }
        else
        {
            atkBuffVal = 0;
        }
        tip2.text = string.Format(LanguageManager.GetString("Rune_RuneBuffTip"), atkBuffVal, defBuffVal);
    }
    public void SetSmallRune(int teamid)
    {
        tip1.rectTransform.localPosition = new Vector2(-48f, -354f);
        tip2.rectTransform.localPosition = new Vector2(0f, -401f);
        tip2.color = new Color(1f, 1f, 1f, 1f);
        if (tip3.gameObject.activeSelf)
        {
            tip3.gameObject.SetActive(false);
        }
        if (teamid == 0)
        {
            team.text = "红方";
            bg.sprite = SpriteManager.Get("rune_red_icon_big");
            team.rectTransform.localPosition = new Vector2(-85f, -355.5f);
            team.color = new Color(218f / 255, 65f / 255, 61f / 255);
        }
        else
        {
            team.text = "蓝方";
            team.color = new Color(31f / 255, 125f / 255, 1f);
            team.rectTransform.localPosition = new Vector2(-85f, -354f);
            bg.sprite = SpriteManager.Get("rune_blue_icon_big");
        }
        tip1.text = "激活小能量机关";
        tip2.text = "获得25%防御";
    }
}
