/*
 * Lazily created singleton holding a duplicate-free list of own-side robot IDs. AddOwnSide ignores
 * an ID already present, RemoveOwnSide ignores a missing one, and GetOwnSideID reads by index from
 * 0 to GetOwnSideCount() - 1.
 */
using System.Collections.Generic;

public class MapMarkData
{
    private static MapMarkData m_ins;
    public static MapMarkData Instance
    {
        get
        {
            if (m_ins == null)
            {
                m_ins = new MapMarkData();
            }
            return m_ins;

        }
    }

    public int subId = 0;
    private List<int> ownSideID;
    /// <summary>
    /// The constructor is public, so instances other than Instance can exist.
    /// </summary>
    public MapMarkData()
    {
        ownSideID = new List<int>();
    }
    public void ClearOwnSide()
    {
        ownSideID.Clear(); 
    }
    public void AddOwnSide(int id)
    {
        if (ownSideID.Contains(id) == false)
        {
            ownSideID.Add(id);
        }
    }
    public int GetOwnSideCount()
    {
        return ownSideID.Count;
    }
    public int GetOwnSideID(int index)
    {
        return ownSideID[index];
    }

    internal void RemoveOwnSide(int robotId)
    {
        if (ownSideID.Contains(robotId))
        {
            ownSideID.Remove(robotId);
        }
    }
}
