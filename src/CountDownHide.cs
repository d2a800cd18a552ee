/*
 * Deactivates its GameObject once tick seconds have passed since it was last enabled; OnEnable and
 * ResetTick restart the count.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountDownHide : MonoBehaviour
{
    /// 消失时长
    public float tick;

    private float showTime;

    void Start()
    {
    }

    void OnEnable()
    {
        showTime = 0.0f;
    }

    void Update()
    {
        showTime += Time.deltaTime;
        if (showTime > tick)
            gameObject.SetActive(false);
    }

    /// 重置计时器
    public void ResetTick()
    {
        // Does nothing while inactive, because OnEnable resets the timer on the next activation
        // anyway.
        if(gameObject.activeSelf)
            showTime = 0.0f;
    }
}
