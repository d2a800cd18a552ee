/*
 * Each frame it flips the shared map flag on M, makes the map object's active state follow that
 * flag, and counts down the marker cooldown.
 */
using UnityEngine;

/// <summary>
/// 中间大地图: M 键开关 (DataManager.isMiddleMapShow), 并倒数地图标记的冷却 clickTime, 到时再允许标记.
/// </summary>
public class MiddleMapSwitch : MonoBehaviour
{
    public GameObject map;
    private ClientDataManager data;

    void Start()
    {
        data = ClientDataManager.Instance;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.M))
        {
            DataManager.Instance.isMiddleMapShow = !DataManager.Instance.isMiddleMapShow;
        }
        // 在 Update 里同步, 地图上的图标已先跑过 Start 注册了网络标记.
        if (map.activeSelf != DataManager.Instance.isMiddleMapShow)
        {
            map.SetActive(DataManager.Instance.isMiddleMapShow);
        }
        // Example: with clickTime at 0.5 and a 0.6 s frame, the value drops to -0.1, is clamped to
        // 0 and marking is allowed again. At exactly 0 this block does not run.
        if (data.clickTime > 0f)
        {
            data.clickTime -= Time.deltaTime;
            if (data.clickTime <= 0f)
            {
                data.clickTime = 0f;
                data.allowClick = true;
            }
        }
    }
}
