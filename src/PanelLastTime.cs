/*
 * Counts frame time up to latetime, then either destroys its GameObject or, with autoDestroy off,
 * sets a flag that other code reads through CanbeDestroy.
 */
using UnityEngine;

class PanelLastTime : MonoBehaviour
{

    public bool autoDestroy;         //是否销毁消息
    public float latetime;           //倒计时*关闭
    private float updateTimeSpan;    //倒计时更新间隔
    private bool canDestroy;         //可以销毁

    void Start()
    {
        updateTimeSpan = 0;
        this.canDestroy = false;

    }


    void Update()
    {
        updateTimeSpan += Time.deltaTime;
        // With latetime at 0 or below, the first Update already triggers.
        if (updateTimeSpan >= latetime)
        {

            if (autoDestroy)
            {
                Destroy(this.gameObject);
            }
            else
            {
                this.canDestroy = true;
            }
        }
    }
    public bool CanbeDestroy()
    {
        return this.canDestroy;
    }
}
