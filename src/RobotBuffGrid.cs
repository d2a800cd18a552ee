using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 机器人增益图标栏: one icon "buff_{tid}" per buff the robot holds, filled by the share of its
/// time left. InitId may be called again at any time to follow another robot.
/// </summary>
public class RobotBuffGrid : MonoBehaviour
{
    // 图标模板, copied under this grid
    public GameObject item;

    private int m_id;
    private List<Image> icons = new List<Image>();

    public void InitId(int id)
    {
        m_id = id;
    }

    void Update()
    {
        ClientDataManager data = ClientDataManager.Instance;
        if (m_id <= 0 || m_id >= data.robotsData.Length || data.robotsData[m_id] == null)
        {
            return;
        }
        var slots = data.robotsData[m_id].buffSlots;
        int n = 0;
        for (int i = 0; i < slots.Count; i++)
        {
            // tid 0 is an empty slot
            if (slots[i].buff_tid == 0)
            {
                continue;
            }
            if (n == icons.Count)
            {
                icons.Add(Instantiate(item, transform, false).GetComponent<Image>());
            }
            icons[n].gameObject.SetActive(true);
            icons[n].sprite = SpriteManager.Get("buff_{0}", slots[i].buff_tid);
            icons[n].fillAmount = slots[i].buff_max_time > 0 ? slots[i].buff_left_time / slots[i].buff_max_time : 1;
            n++;
        }
        for (int i = n; i < icons.Count; i++)
        {
            icons[i].gameObject.SetActive(false);
        }
    }
}
