/*
 * Shows one supply station's bullet total, refreshed every frame from the SupplyItem given to
 * InitParent, along with a message text that is set from outside.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 补给站中部：可用弹丸总数和提示信息。
/// </summary>
public class SupplyMiddle : MonoBehaviour
{
    public Text bulletsLabel;
    public Text messageLabel;
    private SupplyItem parent;

    public void InitParent(SupplyItem _parent)
    {
        parent = _parent;
    }

    public void SetMiddleMessage(string msg)
    {
        messageLabel.text = msg;
    }

    void Update()
    {
        // Until InitParent runs, the label keeps whatever text it has in the scene.
        if (parent != null)
            bulletsLabel.text = parent.allBullets.ToString();
    }
}
