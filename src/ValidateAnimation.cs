/*
 * Plays the match result stamp. Start picks victory, defeat or draw art relative to the client's
 * team, and the image then grows from zero scale. Afterwards the object destroys itself, and
 * OnDestroy asks UIWidgetFactory for the validate item.
 */
using UnityEngine;
using UnityEngine.UI;

public class ValidateAnimation : MonoBehaviour
{
    public Image image;
    public float speed;

    /// <summary>
    /// Progress from 0 to 100. The value -1 marks the animation as finished, so Update does nothing
    /// while the delayed Destroy is pending.
    /// </summary>
    float current;
    ClientDataManager data;

    // Use this for initialization
    void Start()
    {
        data = ClientDataManager.Instance;
        this.image.transform.localScale = Vector3.zero;

        SetWinner();
    }

    // Update is called once per frame
    void Update()
    {
        if (current == -1)
        {
            return;
        }

        if (current >= 100)
        {
            current = -1;
            Destroy(this.gameObject, 0.5f);
            return;
        }

        this.current += this.speed * Time.deltaTime;
        // Scale is capped at 0.6, reached at progress 60 and held until 100. For example, at speed
        // 100 the stamp grows for 0.6 s, holds until 1 s, and the object is destroyed 0.5 s later.
        float sc = this.current / 100;
        if (sc > 0.6f)
        {
            sc = 0.6f;
        }
        this.image.transform.localScale = new Vector3(sc, sc, sc);
    }

    void SetWinner()
    {
        int winTeam = data.WinTeamID; //0-无胜利方数据 1-红方胜利 2-蓝方胜利 3-平局

        if (winTeam == 3)//平局
        {
            image.sprite = SpriteManager.Get("validate_equal");
            return;
        }

        // Any other ClientTeamID, or a winTeam of 0, matches no branch and keeps the image's
        // existing sprite.
        if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)//客户端红方
        {
            if (winTeam == 1)//红方胜利
            {
                image.sprite = SpriteManager.Get("validate_victory");
            }

            if (winTeam == 2)
            {
                image.sprite = SpriteManager.Get("validate_defeated");

            }
        }

        if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_BLUE)//客户端蓝方
        {
            if (winTeam == 1)//红方胜利
            {
                image.sprite = SpriteManager.Get("validate_defeated");
            }

            if (winTeam == 2)
            {
                image.sprite = SpriteManager.Get("validate_victory");
            }
        }
    }

    void OnDestroy()
    {
        UIWidgetFactory.Instance.CreateValidateItem();
    }
}
