/*
 * Represents one difficulty option in the ore-exchange panel. SetData stores its index and coin
 * limit, finds the owning ExchangePanel2023 up the hierarchy and wires the click. Init then
 * enables the option only while the panel's total exchanged coins are below the limit, and checks
 * it if it is the panel's current selection. A click reports the index back to the panel.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 兑换难度选项。点击选中该难度；累计兑换经济达到本难度上限后不可选。
/// </summary>
public class DifficultySelectionItem : MonoBehaviour
{
    public Text nameLabel;
    public Text silverLabel;
    public Text goldLabel;
    public GameObject checkIcon;
    public Button button;

    private int index;
    private int coinLimit;
    private ExchangePanel2023 panel;

    // 序号、名称、银矿石/金矿石兑换金币、累计兑换经济上限
    public void SetData(int _index, string levelName, int silver, int gold, int limit)
    {
        index = _index;
        coinLimit = limit;
        // 各项同名，按序号命名以便区分
        gameObject.name = "difficulty" + index;
        // Walks from this object up through its parents until one carries ExchangePanel2023. The
        // loop stops as soon as panel is set, so later SetData calls reuse it.
        for (Transform t = transform; panel == null; t = t.parent)
            panel = t.GetComponent<ExchangePanel2023>();
        nameLabel.text = levelName;
        silverLabel.text = "银矿石 " + silver;
        goldLabel.text = "金矿石 " + gold;
        button.onClick.AddListener(OnClick);
    }

    public bool CheckSelected(int cur)
    {
        return cur == index;
    }

    public void SetChecked()
    {
        checkIcon.SetActive(true);
        nameLabel.color = panel.able_green;
    }

    public void SetUnChecked()
    {
        checkIcon.SetActive(false);
        // An unchecked item is white while selectable and uses the panel's grey once its limit is
        // reached.
        nameLabel.color = button.interactable ? Color.white : panel.disable_grey;
    }

    // 打开选择面板时刷新可选状态，保留上次的选择
    public void Init()
    {
        button.interactable = panel.GetTotalExchangeCoin() < coinLimit;
        if (CheckSelected(panel.GetCurSelected()))
            SetChecked();
        else
            SetUnChecked();
    }

    void OnClick()
    {
        panel.SetCurSelected(index);
    }
}
