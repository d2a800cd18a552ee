/*
 * Result panel that, on Start, shows the round counter and the match duration from ResultInfo. It
 * removes itself once the game status leaves End or Escape is pressed.
 */
using DG.Tweening;
using Proto;
using UnityEngine;
using UnityEngine.UI;

public class ValidatePanel : MonoBehaviour
{
    public Text round;
    public Text time;

    ClientDataManager data;

    // Use this for initialization
    void Start()
    {
        data = ClientDataManager.Instance;

        if(data.totalRound==0)
        {
            this.round.text = string.Format("Round -/-");
        }       
        else
        {
            this.round.text = string.Format("Round {0}/{1}", data.currentRound, data.totalRound);
        }

        int t = data.ResultInfo.durationTime;
        // Duration in seconds shown as m:ss, so 420 gives 7:00.
        this.time.text = string.Format("{0}:{1:D2}", t / 60, t % 60);
        
    }

    // Update is called once per frame
    void Update()
    {
        if (this.data.GameProgressStatus != (int)GameStatus.End && this.gameObject != null)
        {
            GameObject.Destroy(this.gameObject);
        }

        if (Input.GetKeyDown(KeyCode.Escape) && this.gameObject != null)
        {
            GameObject.Destroy(this.gameObject);
        }
    }
}
