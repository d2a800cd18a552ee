/*
 * Plays a floating "+value" popup for gold or silver mineral exchanges, with red on the left panel
 * and blue on the right. OnMineralExchangeNotify filters each notification and queues it for its
 * side. Update takes one event per side only while that panel is hidden, so a side's popups play
 * one at a time. ProcessQueue fills sprite and text, and AniFloat shows the panel and runs a tween
 * whose kill callback hides it again, freeing the side for the next event.
 */
using DG.Tweening;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MineAnimation : MonoBehaviour
{
    public Transform leftMine;
    public Transform rightMine;

    private Sequence seqLeft;
    private Sequence seqRight;

    Queue<EconomicEvent> queueLeft = new Queue<EconomicEvent>();
    Queue<EconomicEvent> queueRight = new Queue<EconomicEvent>();

    private Color gold;
    private Color silver;

    INotifier notifier;
    // Use this for initialization
    void Start()
    {
        gold = new Color(251/255f, 227/255f, 111/255f, 1f);
        silver = new Color(247 / 255f, 248f / 255f, 250f / 255f, 1f);
        notifier = new Notifier(ThreadPool.MainLoop);
        notifier.AddEvent(ProtoDef.MineralExchangeNotify, OnMineralExchangeNotify);
    }

    // Update is called once per frame
    void Update()
    {
        if (queueLeft.Count > 0 && !leftMine.gameObject.activeSelf)
            ProcessQueue(seqLeft, leftMine, queueLeft.Dequeue());
        if (queueRight.Count > 0 && !rightMine.gameObject.activeSelf)
           ProcessQueue(seqRight, rightMine, queueRight.Dequeue());

    }

    /// <summary>
    /// An event whose id is not 1 has already been dequeued and is dropped without showing the
    /// panel.
    /// </summary>
    void ProcessQueue(Sequence seq ,Transform panel, EconomicEvent economicEvent)
    {
        if (economicEvent.id == 1)
        {
            iniMineral(panel, economicEvent.type, economicEvent.val);
        }
        else
        {
            return;
        }
        AniFloat(panel,seq);
    }

    void AniFloat(Transform obj, Sequence seq)
    {
        obj.gameObject.SetActive(true);
        Image img = obj.transform.Find("img").GetComponent<Image>();
        Text coin = obj.transform.Find("coin").GetComponent<Text>();

        // The panel moves to y -44 in 0.5 s and waits 1 s. It then rises to -15 over 1 s while
        // image and text fade out in the first 0.3 s of that rise, about 2.5 s in total.
        seq = DOTween.Sequence();
        seq.Append(obj.DOLocalMoveY(-44, 0.5f));
        seq.AppendInterval(1);
        seq.Append(obj.DOLocalMoveY(-15, 1));
        seq.Join(img.DOFade(0, 0.3f));
        seq.Join(coin.DOFade(0, 0.3f));

        // DOTween kills a finished sequence by default, so this runs after the 2.5 s. It puts the
        // panel back at y -59, hidden, which lets Update start the next queued event.
        seq.OnKill(() => {
            obj.gameObject.SetActive(false);
            obj.localPosition = new Vector3(obj.localPosition.x, -59);
        });
    }

    public struct EconomicEvent
    {
        public int id;//1金币，2剩余弹药,12红方金币，22蓝方金币
        /// <summary>
        /// mineral 1金 2银
        /// gold 1红 2蓝
        /// </summary>
        public int type;
        public int val;
        public int team;
        
    }

    private void OnMineralExchangeNotify(RecvProtoEvent ev)
    {
        MineralExchangeNotify exchange = (MineralExchangeNotify)ev.proto;
        // Zero or negative values and minerals other than gold and silver are skipped; a team
        // other than red or blue is dropped below without queueing.
        if (exchange.value <= 0) return;
        if (exchange.mineralType != (int) MineralCode.Gold && 
            exchange.mineralType != (int) MineralCode.Silver) return;
        EconomicEvent ec = new EconomicEvent();
        ec.val = exchange.value;
        ec.type = exchange.mineralType;
        ec.team = exchange.teamId;
        ec.id = 1;//统一用1

        
        if (ec.team == (int)TeamCode.RED)
        {
            //红方
            queueLeft.Enqueue(ec);
        }
        else if (ec.team == (int)TeamCode.BLUE)
        {
            queueRight.Enqueue(ec);
            //蓝方
        }

    }
    
    void iniMineral(Transform obj, int type, int val)
    {
        // The panel is found by name under this object, so it must be a direct child that has img
        // and coin children.
        Image img = base.transform.Find(obj.name + "/img").GetComponent<Image>();
        Text txt = base.transform.Find(obj.name + "/coin").GetComponent<Text>();
        // White, together with the full-alpha gold or silver text colour below, undoes the fade
        // left by the previous popup.
        img.color = Color.white;
        if (type == (int)MineralCode.Gold)
        {
            img.sprite = SpriteManager.Get("ic_gold mine@2x");
        }
        else
        {
            img.sprite = SpriteManager.Get("ic_Silver Mine@2x");
        }
        txt.text = "+" + val;
        if (type == (int)MineralCode.Gold)
        {
            txt.color = gold;
        }
        else
        {
            txt.color = silver;
        }

    }

    private void OnDestroy()
    {
        notifier.RemoveEvent(ProtoDef.MineralExchangeNotify, OnMineralExchangeNotify);
    }
}
