/*
 * Abstract animation base with speed, delay and lifetime, plus an empty overridable Update.
 */
using UnityEngine;

public abstract class BaseAnimation
{
    public float speed;
    public float delayTime;
    public float aliveTime;
    public virtual void Update()
    {

    }
}
