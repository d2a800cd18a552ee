/*
 * Top-of-screen header that rewrites the round counter, both team scores and the match clock from
 * ClientDataManager on a 0.1 s cadence.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Assets._scripts.Proto;
using Newtonsoft.Json.Linq;

public class TopRoundItem : MonoBehaviour
{
    public Text round;
    public Text redscore;
    public Text bluescore;
    public Text time;

    ClientDataManager data;

    float updateTimeSpan = 0;

    public Color normalColor;
    public Color redColor;
    // Use this for initialization
    void Start()
    {
        data = ClientDataManager.Instance;
    }

    // Update is called once per frame
    void Update()
    {
        updateTimeSpan += Time.deltaTime;
        if (updateTimeSpan >= 0.1F)
        {
            this.DoUpdate();
        }
    }

    void DoUpdate()
    {
        // Subtracting instead of zeroing keeps the cadence: 0.13 leaves 0.03 toward the next tick.
        updateTimeSpan -= 0.1F;

        this.UpdateRound();
        this.UpdateScore();
        this.UpdateTime();
    }

    void UpdateRound()
    {
        // A total of 0 means there is no round data yet, shown as Round -/-.
        if (data.totalRound == 0)
        {
            this.round.text = string.Format("Round -/-");
            return;
        }

        this.round.text = string.Format("Round  {0}/{1}", data.currentRound, data.totalRound);
    }

    void UpdateScore()
    {
        this.redscore.text = data.teamInfos[RobotCampType.ROBOT_CAMP_TYPE_RED].score.ToString();
        this.bluescore.text = data.teamInfos[RobotCampType.ROBOT_CAMP_TYPE_BLUE].score.ToString();
    }

    void UpdateTime()
    {
        if (data.GameProgressStatus == (int)GameStatus.Playing)
        {
            int t = data.GameCountDownTime;
            // Seconds are shown as m:ss, so 75 shows 1:15 and 5 shows 0:05. The last ten seconds
            // are drawn larger in redColor, and outside Playing the clock reads --:--.
            this.time.text = string.Format("{0}:{1:D2}", t / 60, t % 60);

            if (t > 0 && t <= 10)
            {
                this.time.fontSize = 50;
                this.time.color = redColor;
            }
            else
            {
                this.time.fontSize = 44;
                this.time.color = normalColor;
            }
        }
        else
        {
            this.time.text = "--:--";
            this.time.fontSize = 44;
            this.time.color = normalColor;
        }
    }
}
