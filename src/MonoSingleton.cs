using UnityEngine;

/// <summary>
/// A component that the scene holds once: Instance is that component, found in the scene the
/// first time it is asked for; UnInitlize runs when it is destroyed.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T m_ins;

    public static T Instance
    {
        get
        {
            if (m_ins == null)
            {
                m_ins = FindObjectOfType<T>();
            }
            return m_ins;
        }
    }

    protected virtual void UnInitlize()
    {
    }

    protected virtual void OnDestroy()
    {
        UnInitlize();
        if (m_ins == this)
        {
            m_ins = null;
        }
    }
}
