/*
 * Keeps the live MessageCenter in a static field so that static ShowMiddle* calls from anywhere
 * can add banners to it. Text banners are cloned from a template, given a background sprite by
 * name and added to the shown list. The ShowMessage handler adds rune banners through the widget
 * factory and kill banners through that same list. Update removes any banner whose PanelLastTime
 * allows it, and Add trims the oldest banner once there are too many.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using MessageEventDefine;

/// <summary>
/// 消息中心: 屏幕中间的横幅, 最多同时显示 3 条 (新的在下, 多了先去掉最旧的); 每条显示到它的 PanelLastTime 到时.
/// 也显示机器人击毁和能量机关激活的横幅.
/// </summary>
public class MessageCenter : MonoBehaviour
{
    public GameObject middleMessage;            //中间消息模板 (未激活)
    public MiddleRobotDeathItem robotDeathItem;  //击毁横幅模板 (未激活)

    private static MessageCenter instance;
    private const int MaxShown = 3;
    private List<GameObject> shown = new List<GameObject>();
    private Notifier notifier;

    void Awake()
    {
        // The instance is set in Awake so that static calls made during other objects' Start
        // already find it.
        instance = this;
    }

    void Start()
    {
        notifier = new Notifier(ThreadPool.MainLoop);
        notifier.AddEvent(ProtoDef.ShowMessage, new System.Action<RecvProtoEvent>(OnShowMessage));
    }

    public static void ShowMiddleRed(string msg)
    {
        Show("middle_message_red", msg);
    }

    public static void ShowMiddleBlue(string msg)
    {
        Show("middle_message_blue", msg);
    }

    public static void ShowMiddleGreen(string msg)
    {
        Show("middle_message_green", msg);
    }

    // 没有消息中心时 (界面未创建) 只记日志.
    private static void Show(string bg, string msg)
    {
        Debuger.Log(DebugLogEnum.GAMESERVICE, "MessageCenter: " + msg);
        // 同一条正在显示时不再叠一条 (如本机器人的地图图标和队友栏都报同一个标记).
        if (instance == null || instance.shown.Exists(g => g.GetComponentInChildren<Text>().text == msg)) return;
        GameObject item = Instantiate(instance.middleMessage, instance.transform, false);
        item.GetComponent<Image>().sprite = SpriteManager.Get(bg);
        item.transform.Find("Text").GetComponent<Text>().text = msg;
        instance.Add(item);
    }

    private void Add(GameObject item)
    {
        item.SetActive(true);
        shown.Add(item);
        if (shown.Count > MaxShown)
        {
            // Example: a fourth banner raises the count to 4, so shown[0], the oldest, is
            // destroyed, leaving three.
            Destroy(shown[0]);
            shown.RemoveAt(0);
        }
    }

    void Update()
    {
        // The loop runs backwards so RemoveAt does not skip the next item. Every shown item, kill
        // banners included, needs a PanelLastTime component.
        for (int i = shown.Count - 1; i >= 0; i--)
        {
            if (shown[i].GetComponent<PanelLastTime>().CanbeDestroy())
            {
                Destroy(shown[i]);
                shown.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// 两方都显示的横幅: 能量机关激活, 机器人击毁 (有击杀者时双头像, 左击杀者右被击毁者).
    /// 参数格式同 BattleMessage 的 ShowMessage.
    /// </summary>
    private void OnShowMessage(RecvProtoEvent ev)
    {
        var packet = (ShowMessage)ev.proto;
        var type = (MarqueeType)packet.msg_enum;
        // Only the three types from S0_SmallRuneActivated to S0_RobotDestroyed are handled here;
        // all others return.
        if (type < MarqueeType.S0_SmallRuneActivated || type > MarqueeType.S0_RobotDestroyed) return;
        // The bytes are decoded as GB2312 with trailing NULs stripped, then passed through
        // UserIDConvertor.GetGB2312FromBase64, stripped again and split on commas. The first field
        // is always parsed as an id.
        var info = Encoding.GetEncoding("gb2312").GetString(packet.msg_params);
        var sArray = UserIDConvertor.GetGB2312FromBase64(info.TrimEnd('\0')).TrimEnd('\0').Split(',');
        int id = int.Parse(sArray[0]);
        if (type == MarqueeType.S0_SmallRuneActivated)
        {
            UIWidgetFactory.Instance.CreateSmallRuneItem(UIWidgetFactory.Instance.panel_0).GetComponent<RuneItem>().SetSmallRune(id);
        }
        else if (type == MarqueeType.S0_BigRuneActivated)
        {
            UIWidgetFactory.Instance.CreateBigRuneItem().GetComponent<RuneItem>()
                .SetBigRune(id, int.Parse(sArray[1]), int.Parse(sArray[2]), int.Parse(sArray[3]));
        }
        else if (type == MarqueeType.S0_RobotDestroyed)
        {
            MiddleRobotDeathItem item = Instantiate(robotDeathItem, transform, false);
            // Example: "3,101" has two fields, so the double banner shows 101 destroying 3. "3" on
            // its own shows 3 as destroyed.
            if (sArray.Length > 1)
            {
                item.SetDouble("击毁", int.Parse(sArray[1]), id);
            }
            else
            {
                item.SetSingle("被击毁", id);
            }
            Add(item.gameObject);
        }
    }

    void OnDestroy()
    {
        // The static reference is cleared only if it still points here, so a newer MessageCenter
        // that took over in Awake stays registered.
        if (instance == this) instance = null;
        if (notifier != null) notifier.Clear();
    }
}
