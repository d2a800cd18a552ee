/*
 * EventLoop is a queue of events shared between threads, plus a table of handler delegates indexed
 * by event id. Producers on any thread call PostEvent. A consumer drains the queue with GetEvent
 * and hands each event to SendEvent, which invokes whatever delegates are stored under that
 * event's id. Only the queue is guarded by m_lock; the handler table is read and written without
 * it. Run is a blocking consumer loop with no exit.
 */
using System;
using System.Collections.Generic;

using System.Threading;

using UnityEngine;
public class EventLoop
{
    private System.Object m_lock = new System.Object();
    public string name;
    public const int MAX_QUE_EVENT_NUM = 5000;
    /// <summary>
    /// The constant only sets the initial capacity; the queue still grows past it, because
    /// PostEvent enqueues even when full.
    /// </summary>
    public Queue<BaseEvent> queEvent = new Queue<BaseEvent>(MAX_QUE_EVENT_NUM);

    /// <summary>
    /// The slot index is the event id, so any id at or above MAX_ID_NET throws
    /// IndexOutOfRangeException in every method here.
    /// </summary>
    protected System.Delegate[] m_funArr = new Delegate[(int)RecvProtoEventID.MAX_ID_NET];


    public void AddEvent(int id, Delegate del)
    {
        if (m_funArr[id] == null)
        {
            m_funArr[id] = del;
        }
        else
        {
            // Combine builds a multicast delegate whose handlers run in the order they were added;
            // adding the same delegate twice makes it run twice.
            m_funArr[id] = System.Delegate.Combine(m_funArr[id], del);
        }
    }

    public void AddEvent<T>(int id, Action<T> del) where T : BaseEvent
    {
        AddEvent(id, (Delegate)del);
    }

    public void RemoveEvent(int id, Delegate del)
    {
        if (m_funArr[id] != null)
        {
            // Delegate.Remove drops the last matching entry, and if nothing remains the slot
            // becomes null, so GetAllEvents stops reporting this id.
            m_funArr[id] = System.Delegate.Remove(m_funArr[id], del);
        }
    }

    public void RemoveAllEvent(int id)
    {
        if (m_funArr[id] != null)
        {
            m_funArr[id] = null;
        }
    }
    public void PostEvent(BaseEvent ev)
    {
        lock (m_lock)
        {
            // A full queue is only logged; the event is still enqueued below.
            if(queEvent.Count >= MAX_QUE_EVENT_NUM)
            {
                Debuger.LogError(DebugLogEnum.GAMESERVICE, "Queue is Full");
            }
            queEvent.Enqueue(ev);
        }
    }

    public BaseEvent GetEvent()
    {
        lock (m_lock)
        {
            if (queEvent.Count > 0)
            {
                return queEvent.Dequeue();
            }
        }
        return null;
    }

    public void SendEvent(BaseEvent ev)
    {
        // An event with no registered handler is silently ignored.
        var del = m_funArr[ev.id];
        try
        {
            if (del != null)
            {
                // DynamicInvoke passes ev as the single argument. If the handler's parameter type
                // does not accept the event's runtime type, the call throws, and the catch below
                // logs it. In a multicast, an exception stops the handlers after it.
                del.DynamicInvoke(ev);
            }
        }
        catch (System.Exception e)
        {
            if(ev != null)
            {
                Debuger.LogError(DebugLogEnum.GAMESERVICE,"事件ID : " + ev.id);
            }
            // DynamicInvoke wraps a handler's exception in TargetInvocationException, so
            // InnerException holds the handler's own message and stack.
            Debuger.LogError(DebugLogEnum.GAMESERVICE,"错误原因 : " + (e.InnerException ?? e).Message);
            Debuger.LogError(DebugLogEnum.GAMESERVICE,(e.InnerException ?? e).StackTrace);
        }
    }

    public int[] GetAllEvents()
    {
        List<int> list = new List<int>();
        for (int i = 0; i < m_funArr.Length; i++)
        {
            if (m_funArr[i] != null)
            {
                list.Add(i);
            }
        }
        return list.ToArray();
    }
    public void ClearEventQueue()
    {
        lock (m_lock)
        {
            queEvent.Clear();
        }
    }

    public void Run()
    {
        BaseEvent ev = null;
        while (true)
        {
            ev = GetEvent();
            if (ev == null)
            {
                // An empty queue is polled again every 10 ms.
                Thread.Sleep(10);
                continue;
            }
            // Events with id 0 are dropped without dispatch.
            if (ev.id == 0)
            {
                continue;
            }
            SendEvent(ev);
        }
    }

}
