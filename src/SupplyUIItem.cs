/*
 * Shows the state of one gate of a SupplyItem, using left or right data depending on whether this
 * is that item's leftUI. Each frame the effect value indexes effectText and picks a colour for
 * both the label and the icon. Listed effects get green, yellow or red, and any other effect gets
 * white.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 补给站一侧闸门的状态显示，按 SupplyDataItem.effect 显示文字和颜色。
/// </summary>
public class SupplyUIItem : MonoBehaviour
{
    public Image icon;
    public Text stateLabel;
    private SupplyItem parent;

    // 下标为 SupplyUIEffect 的值
    static readonly string[] effectText = { "", "服务器掉线", "准备区无弹丸", "队友占用", "释放中", "空闲",
        "未达合并量", "可用", "补弹机构非空闲", "补给余额不足", "已达上限" };

    public void InitParent(SupplyItem _parent)
    {
        parent = _parent;
    }

    void Update()
    {
        if (parent == null)
            return;
        // Any instance other than the item's leftUI, including one never assigned there, reads
        // rightData.
        SupplyDataItem data = parent.leftUI == this ? parent.leftData : parent.rightData;
        stateLabel.text = effectText[data.effect];
        Color c = Color.white;
        switch (data.effect)
        {
            case SupplyUIEffect.NormalEffect:
                c = parent.greenColor;
                break;
            case SupplyUIEffect.OccupyEffect:
            case SupplyUIEffect.FreedEffect:
            case SupplyUIEffect.InCompelEffect:
                c = parent.yellowColor;
                break;
            case SupplyUIEffect.ClientOfflineEffect:
            case SupplyUIEffect.BulletEmptyEffect:
            case SupplyUIEffect.ErrorWithNotIdie:
            case SupplyUIEffect.CoinNotEnough:
            case SupplyUIEffect.ReachTheUpperLimit:
                c = parent.redColor;
                break;
        }
        stateLabel.color = c;
        icon.color = c;
    }
}
