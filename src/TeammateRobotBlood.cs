/*
 * Draws one robot's HP as a row of child Image segments. Each refresh collapses all segments, then
 * restores full native size to the filled ones and a proportional width to the partly filled one.
 * Init sets the team from the id, and blue robots have their segment order reversed once so their
 * bar fills from the opposite end. Colours come from the inspector: green under a rune buff,
 * otherwise the team colour.
 */
using Newtonsoft.Json.Linq;
using Proto;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class TeammateRobotBlood : MonoBehaviour
{
    private int m_id = 0;
    TeamType team = TeamType.Spec;

    float updateTimeSpan = 0;
    ClientDataManager data;

    Image[] bloodArr;

    bool bBlueInit = false;

    public Color red;
    public Color blue;
    public Color green;

    void Start()
    {
        bBlueInit = false;
        updateTimeSpan = 0;
        data = ClientDataManager.Instance;

        // Collects the segments in hierarchy order; all indexing in DoUpdate works on this array.
        bloodArr = this.transform.GetComponentsInChildren<Image>();
    }

    public void Init(int id)
    {
        m_id = id;

        if (m_id >= 1 && m_id <= 11)
        {
            team = TeamType.Red;
        }

        if (m_id >= 101 && m_id <= 111)
        {
            team = TeamType.Blue;
        }
    }

    // Update is called once per frame
    void Update()
    {
        updateTimeSpan += Time.deltaTime;
        if (updateTimeSpan > 0.1F)
        {
            this.DoUpdate();
        }
    }

    void DoUpdate()
    {
        // The reversal happens here rather than in Init because bloodArr is only filled in Start.
        // bBlueInit keeps it from flipping back on later ticks.
        if (bBlueInit == false && m_id >= 101 && m_id <= 111)
        {
            List<Image> list = new List<Image>(bloodArr);
            list.Reverse();
            bloodArr = list.ToArray();

            bBlueInit = true;
        }

        updateTimeSpan = 0;

        if (data == null)
        {
            data = ClientDataManager.Instance;
        }

        // Skips ids outside robotsData, leaving the segment sizes from the last valid tick.
        if (!(m_id > 0 && m_id < data.robotsData.Length && data.robotsData[m_id] != null))
        {
            return;
        }

        // Segments are collapsed first, so when hp or max HP is 0 the early return below leaves
        // the bar empty.
        for (int i = 0; i < bloodArr.Length; i++)
        {
            bloodArr[i].rectTransform.sizeDelta = new Vector2(0, 0);
        }


        int hp = data.robotsData[m_id].curHP;
        int maxHp = data.robotsData[m_id].fixHP;

        if (hp == 0 || maxHp == 0)
        {
            return;
        }

        // Example: hp 150 of 400 with 10 segments gives 3.75, so three segments are drawn at
        // native size and the fourth at 75% width. At full HP the index reaches Length and no
        // partial segment is drawn.
        float filledSegments = (float)hp / maxHp * bloodArr.Length;
        int fullSegments = (int)Math.Floor(filledSegments);

        int index;
        float overSize;
        for (index = 0; index < fullSegments; index++)
        {
            if (index >= bloodArr.Length)
            {
                break;
            }

            bloodArr[index].SetNativeSize();
        }

        overSize = filledSegments - fullSegments;

        if (index < bloodArr.Length)
        {
            bloodArr[index].SetNativeSize();

            Vector2 tmpSize = bloodArr[index].rectTransform.sizeDelta;
            tmpSize = new Vector2(tmpSize.x * overSize, tmpSize.y);
            bloodArr[index].rectTransform.sizeDelta = tmpSize;
        }

        if (Utility.CheckBuffExist(m_id, (int)rv.BUFF.RUNE) || Utility.CheckBuffExist(m_id, (int)rv.BUFF.RUNE))
        {
            foreach (var item in bloodArr)
            {
                item.color = green;
            }
        }
        else if (team == TeamType.Red)
        {
            foreach (Image item in bloodArr)
            {
                item.color = red;
            }
        }
        else if (team == TeamType.Blue)
        {
            foreach (Image item in bloodArr)
            {
                item.color = blue;
            }
        }
    }
}
