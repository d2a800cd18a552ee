using UnityEngine;

public class CountDownDestory : MonoBehaviour
{
    /// 消失时长
    public float tick;

	/// Use this for initialization
	void Start()
    {
        // Destroys the object tick seconds after Start. Changing tick later has no effect.
        Destroy(gameObject, tick);
	}
}
