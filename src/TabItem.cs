/*
 * Shows the red and blue team summary panel: HP and hurt totals, silo hit counts and a grid of
 * per-robot rows for each side. Awake puts one exchange tip under each team's ExchangeCount slot.
 * OnEnable rebuilds the robot rows from ClientDataManager. Update refreshes the summary text about
 * every 0.1 seconds while the game server is connected, and zeroes it otherwise. Each row is a
 * TabRobot that polls its own robot's data once InitId has given it an id.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabItem : MonoBehaviour
{   
    private string remoteExchangeTipPath = "Prefabs/UI/RemoteExchange/RemotExchangeTip";

    public Text red_silo;
    public Text red_totalHurt;
    public Text red_totalBlood;
    public GameObject red_robot;
    public Transform red_robotGrid;

    public Text blue_silo;
    public Text blue_totalHurt;
    public Text blue_totalBlood;
    public GameObject blue_robot;
    public Transform blue_robotGrid;
   
    /// <summary>
    /// Seconds since the last summary refresh; DoUpdate resets it to zero, so refreshes happen
    /// roughly every 0.1 s and never more than once per frame.
    /// </summary>
    private float updateTimeSpan = 0f;
    private ClientDataManager data;

    Notifier notifier;

    void Awake()
    {
        var _red_valueTip = transform.Find("ExchangeCount/Red");
        var _blue_valueTip = transform.Find("ExchangeCount/Blue");

        GameObject _exchangeTipPrefab = Resources.Load(remoteExchangeTipPath) as GameObject;
        // Passing false keeps the prefab's local layout relative to each slot rather than its
        // world placement; the two copies differ only in the team given to SetTeamID.
        var _red = GameObject.Instantiate(_exchangeTipPrefab, _red_valueTip, false);
        var _blue = GameObject.Instantiate(_exchangeTipPrefab, _blue_valueTip, false);
        _red.GetComponent<RemoteExchangeOnTab>().SetTeamID(TeamType.Red);
        _blue.GetComponent<RemoteExchangeOnTab>().SetTeamID(TeamType.Blue);
    }

    void Update()
    {
        updateTimeSpan += Time.deltaTime;
        if (updateTimeSpan > 0.1f)
        {
            DoUpdate();
        }
    }

    void OnEnable()
    {
        if(data == null)
        {
            data =  ClientDataManager.Instance;
        }
        // Before the match starts, rows are rebuilt only when a grid doesn't hold exactly five
        // children, and all five robots per side are shown; in any other progress state rows are
        // always rebuilt and robots that haven't joined are left out.
        if (data.GameProgressStatus == (int)GameProgressDef.NOT_READY || data.GameProgressStatus == (int)GameProgressDef.PREP_READY || data.GameProgressStatus == (int)GameProgressDef.INIT)
        {
            if(red_robotGrid.transform.childCount != 5 || blue_robotGrid.transform.childCount != 5)
            {
                CreateTabRobots(false);
            }
        }
        else
        {
            CreateTabRobots(true);
        }
    }
    void CreateTabRobots(bool ignoreJoinState)
    {
        // Children are removed from the last index down; Unity defers Destroy to the end of the
        // frame, so the old rows still exist until then.
        int count = red_robotGrid.transform.childCount;
        while (count > 0)
        {
            GameObject.Destroy(red_robotGrid.transform.GetChild(--count).gameObject);
        }
        count = blue_robotGrid.transform.childCount;
        while (count > 0)
        {
            GameObject.Destroy(blue_robotGrid.transform.GetChild(--count).gameObject);
        }

        for (int i = 1; i <= 5; ++i)
        {
            // Keeps a robot when it has joined or when ignoreJoinState is false; red ids run 1 to
            // 5 and blue ids 101 to 105.
            if(!(!data.robotsData[i].robotStatus.joinState && ignoreJoinState))
            {
                var instance = GameObject.Instantiate(red_robot, red_robotGrid, false);
                // InitId runs right after Instantiate, so the row has its id and data reference
                // before its first Update reads them.
                instance.GetComponent<TabRobot>().InitId(i);
            }
        }
        for (int i = 101; i <= 105; ++i)
        {
            if (!(!data.robotsData[i].robotStatus.joinState && ignoreJoinState))
            {
                var instance = GameObject.Instantiate(blue_robot, blue_robotGrid, false);
                instance.GetComponent<TabRobot>().InitId(i);
            }
        }
    }

    void DoUpdate()
    {
        updateTimeSpan = 0f;
        if (data.LoginStatus == (int)LoginStatusDef.GameServerConnected)
        { 
            if (data.teamInfos[(int)TeamType.Red] != null && data.teamInfos[(int)TeamType.Blue] != null)
            {

                red_totalBlood.text = data.teamInfos[(int)TeamType.Red].totalHP + string.Empty;
                red_totalHurt.text = data.teamInfos[(int)TeamType.Red].totalHurt + string.Empty;                
            }

            if (data.siloData.silotDevStatus != null)
            {
                // The text is the team's missile hit count followed by a fixed 4, for example 2 |
                // 4.
                red_silo.text = data.siloData.silotDevStatus[(int)TeamType.Red].missile_hit_count + " | " + "4";
                blue_silo.text = data.siloData.silotDevStatus[(int)TeamType.Blue].missile_hit_count + " | " + "4";
            }
            
            if (data.teamInfos[(int)TeamType.Red] != null && data.teamInfos[(int)TeamType.Blue] != null)
            {             
                blue_totalBlood.text = data.teamInfos[(int)TeamType.Blue].totalHP + string.Empty;
                blue_totalHurt.text = data.teamInfos[(int)TeamType.Blue].totalHurt + string.Empty;
            }
        }
        else
        {
            // With no game-server connection the labels fall back to zeros, and the silo text
            // becomes 0 | 0.
            ClearData();
        }
    }

    void ClearData()
    {
         red_silo.text = "0 | 0";
         red_totalHurt.text = "0";
         red_totalBlood.text = "0";

         blue_silo.text = "0 | 0";
         blue_totalHurt.text = "0";
         blue_totalBlood.text = "0";
    }
}
