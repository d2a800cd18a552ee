/*
 * Notifier wraps one EventLoop and records every handler it registers there. Clear can then
 * unregister exactly those handlers and leave handlers added by others in place. PostEvent goes to
 * the loop passed in, not to the wrapped one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Notifier : INotifier
{
    private EventLoop m_loop;
    private List<DelegateRef> m_delRefs = new List<DelegateRef>();
    public Notifier(EventLoop _loop)
    {
        m_loop = _loop;
    }
    public void AddEvent(int id, System.Delegate del)
    {
        m_loop.AddEvent(id, del);
        m_delRefs.Add(new DelegateRef(id, del));
    }
    public void RemoveEvent(int id, System.Delegate del)
    {
        m_loop.RemoveEvent(id, del);
        for (int i = 0; i < m_delRefs.Count; i++)
        {
            // Delegate equality compares target and method, so a new delegate built from the same
            // method on the same object matches. Only the first matching record is removed.
            if (m_delRefs[i].id == id && m_delRefs[i].del == del)
            {
                m_delRefs.RemoveAt(i);
                break;
            }
        }
    }
    public void SendEvent(BaseEvent ev)
    {
        m_loop.SendEvent(ev);
    }
    public void PostEvent(EventLoop loop, BaseEvent ev)
    {
        loop.PostEvent(ev);
    }
    public void Clear()
    {
        for (int i = 0; i < m_delRefs.Count; i++)
        {
            // Each record removes one entry, so a delegate added twice through this Notifier is
            // removed twice.
            m_loop.RemoveEvent(m_delRefs[i].id, m_delRefs[i].del);
        }
        if (m_delRefs.Count > 0)
        {
            m_delRefs.Clear();
        }
    }
}

/// <summary>
/// A record pairing an event id with the delegate registered under it.
/// </summary>
public class DelegateRef
{
    public int id;
    public Delegate del;
    public DelegateRef(int _id, System.Delegate _del)
    {
        id = _id;
        del = _del;
    }
}
