/*
 * Makes an Image blink by moving a 0–100 value at speed units per second and mapping it to alpha,
 * reversing direction at each end. StartByOne and StartByZero set the starting point and
 * direction. Continue resumes without resetting, and the Stop variants freeze the blink,
 * optionally forcing alpha to 1 or 0. The control methods only change state; the fade itself
 * happens in Update while running is true.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// 此脚本用于leftbottom框上的其他类型的图片显示
/// </summary>
public class TransAlpha : MonoBehaviour
{

    /// <summary>
    /// Can also be set in the inspector. If it is already true, Update starts from current 0 going
    /// up, so the alpha of 1 set in Start drops to near 0 on the first frame.
    /// </summary>
    public bool running;
    /// <summary>
    /// Units per second on the 0–100 scale, so 50 gives a two-second fade each way.
    /// </summary>
    public float speed;

    bool addAlpha = true;
    float current;
    Image component;

    // Use this for initialization
    void Start()
    {
        this.component = this.transform.GetComponent<Image>();

        Debuger.Log(DebugLogEnum.GAMESERVICE, "{0}其他类型marker新建", this.gameObject.name);
        addAlpha = true;

        if (component != null)
        {
            Color c = component.color;
            c.a = 1;
            component.color = c;
        }

        Debuger.Log(DebugLogEnum.GAMESERVICE, "{0}其他类型marker新建", this.gameObject.name);
    }

    // Update is called once per frame
    void Update()
    {
        if (!running || component == null)
        {
            return;
        }

        if (addAlpha)
        {
            this.current += Time.deltaTime * speed;
        }
        else
        {
            this.current -= Time.deltaTime * speed;
        }

        // Clamping at each end flips direction, so the alpha ping-pongs between 0 and 1.
        if (this.current > 100)
        {
            this.current = 100;
            addAlpha = false;
        }

        if (this.current < 0)
        {
            this.current = 0;
            addAlpha = true;
        }

        Color c = component.color;
        c.a = this.current / 100;
        component.color = c;
    }

    /// <summary>
    /// Same as StartByOne: starts at full alpha and fades out first.
    /// </summary>
    public void Begin()
    {    
        this.StartByOne();
    }

    /// <summary>
    /// Resumes from the current value and direction, which Stop does not reset.
    /// </summary>
    public void Continue()
    {
        this.running = true;
    }

    public void StartByOne()
    {
        // Without an Image there is nothing to fade, so running is never set.
        if (component == null)
        {
            return;
        }
            
        this.current = 100;
        this.running = true;
        this.addAlpha = false;

        Debuger.Log(DebugLogEnum.GAMESERVICE, "StartByOne", this.gameObject.name);
    }

    public void StartByZero()
    {
        if (component == null)
        {
            return;
        }
            
        this.current = 0;
        this.running = true;
        this.addAlpha = true;

        Debuger.Log(DebugLogEnum.GAMESERVICE, "StartByZero", this.gameObject.name);
    }

    public void Stop()
    {
        this.running = false;

        Debuger.Log(DebugLogEnum.GAMESERVICE, "Stop", this.gameObject.name);
    }

    public void StopAndFull()
    {
        this.Stop();
        SetFullAlpha();

        Debuger.Log(DebugLogEnum.GAMESERVICE, "StopAndFull", this.gameObject.name);
    }

    public void StopAndEmpty()
    {
        this.Stop();
        SetEmptyAlpha();

        Debuger.Log(DebugLogEnum.GAMESERVICE, "StopAndEmpty", this.gameObject.name);
    }

    public void SetFullAlpha()
    {
        if (component != null)
        {
            Color c = component.color;
            c.a = 1;
            component.color = c;
        }

        Debuger.Log(DebugLogEnum.GAMESERVICE, "SetFullAlpha", this.gameObject.name);
    }

    public void SetEmptyAlpha()
    {
        if (component != null)
        {
            Color c = component.color;
            c.a = 0;
            component.color = c;
        }

        Debuger.Log(DebugLogEnum.GAMESERVICE, "SetEmptyAlpha", this.gameObject.name);
    }

    public bool IsRunning()
    {
        return this.running;
    }

    public void SetSpeed(float _speed)
    {
        this.speed = _speed;
    }

    public void OnDestroy()
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, "其他类型marker销毁");
    }
}
