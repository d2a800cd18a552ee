using UnityEngine;
using UnityEngine.UI;

public class DropDownItem : MonoBehaviour
{
    public Text label;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Auto options stay locked. The others lock while own HP is 0 or below and unlock on the
        // first frame it is positive again.
        if (label.text == "自动底盘" || label.text == "自动模式")
        {
            GetComponent<Toggle>().interactable = false;
            label.color = Color.gray;
            return;
        }
        if (ClientDataManager.Instance.rdata.curHP <= 0)
        {
            GetComponent<Toggle>().interactable = false;
            label.color = Color.gray;
            return;
        }
        GetComponent<Toggle>().interactable = true;
        label.color = Color.white;
    }
}
