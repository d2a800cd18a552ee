/*
 * Keeps the red and blue teammate rows in step with game progress. Start builds a row for every
 * robot and subscribes to the progress and first-sync messages, and both route to
 * OnProgressChange. Before the match (NOT_READY, PREP_READY, SELF_CHECK) all six robots per side
 * are shown. In PREPARE or BATTLE the rows are rebuilt without robots whose connState is false.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeammateItem : MonoBehaviour
{
    public Transform redGrid;
    public Transform blueGrid;
    public GameObject redRobot;
    public GameObject blueRobot;

    private Notifier notifier;
    private ClientDataManager data;

    private List<GameObject> redRobots;
    private List<GameObject> blueRobots;

    void Start()
    {
        data = ClientDataManager.Instance;
        redRobots = new List<GameObject>();
        blueRobots = new List<GameObject>();

        notifier = new Notifier(ThreadPool.MainLoop);
        notifier.AddEvent(ProtoDef.CurGameProgressAck, OnCurGameProgress);
        notifier.AddEvent(ProtoDef.FirstSyncAck, OnFirstSync);

        CreateRedTeammates(false);
        CreateBlueTeammates(false);
        displayAllRobot = true;
    }

    private void OnFirstSync(RecvProtoEvent ev)
    {
        var firstSync = (FirstSync)ev.proto;
        OnProgressChange(firstSync.battleFirstData.progress);
    }

    private void OnCurGameProgress(RecvProtoEvent ev)
    {
        OnProgressChange(data.GameProgressStatus);
    }
    
    /// <summary>
    /// True while the unfiltered rows are showing, so repeated pre-match progress messages don't
    /// rebuild rows that are already complete; progress values outside both groups change nothing.
    /// </summary>
    private bool displayAllRobot = true;
    public void OnProgressChange(int progress)
    {
      
        if (progress == (int)GameProgressDef.NOT_READY || progress == (int)GameProgressDef.PREP_READY || progress == (int)GameProgressDef.SELF_CHECK)
        {
            if(!displayAllRobot)
            {
                displayAllRobot = true;
                CreateRedTeammates(false);
                CreateBlueTeammates(false);
            }
        }
        else if(progress == (int)GameProgressDef.PREPARE || progress == (int)GameProgressDef.BATTLE)
        {
            displayAllRobot = false;
            CreateRedTeammates(true);
            CreateBlueTeammates(true);
        }
    }

    private void CreateRedTeammates(bool passDisconnect)
    {
        // The tracked rows are destroyed and the list cleared first, so a rebuild replaces the
        // earlier rows instead of adding to them.
        foreach (var instance in redRobots)
        {
            Destroy(instance);
        }
        redRobots.Clear();

        // Rows are created from id 6 down to 1, so their sibling order under the grid starts with
        // 6; the row's TeammateRobot and the MouseMove found in its children get the same id.
        for (int i = 6; i >= 1; --i)
        {
            if (!(passDisconnect && !data.robotsData[i].robotStatus.connState))
            {
                var instance = Instantiate(redRobot, redGrid, false);
                instance.GetComponent<TeammateRobot>().SetRobotId(i);
                redRobots.Add(instance);

                var mouseMoveComp = instance.GetComponentInChildren<MouseMove>();
                mouseMoveComp.SetRobotId(i);
            }
        }
    }


    private void CreateBlueTeammates(bool passDisconnect)
    {
        foreach (var instance in blueRobots)
        {
            Destroy(instance);
        }
        blueRobots.Clear();

        // Blue mirrors red with ids 106 down to 101.
        for (int i = 106; i >= 101; --i)
        {
            if (!(passDisconnect && !data.robotsData[i].robotStatus.connState))
            {
                var instance = Instantiate(blueRobot, blueGrid, false);
                instance.GetComponent<TeammateRobot>().SetRobotId(i);
                blueRobots.Add(instance);

                var mouseMoveComp = instance.GetComponentInChildren<MouseMove>();
                mouseMoveComp.SetRobotId(i);
            }
        }
    }

    /// <summary>
    /// Releases the event registrations made in Start.
    /// </summary>
    void OnDestroy()
    {
        if (notifier != null)
        {
            notifier.Clear();
        }
    }
}
