/*
 * Runs a settings panel for on-screen display options. It can hide, show or clear a custom-UI
 * canvas found by name in Start, and it has two pop-up choosers that write the setGunSight and
 * setControlType flags on ClientDataManager. Opening one chooser closes the other and marks the
 * entry that matches the current flag; picking an entry writes the flag and closes the chooser.
 * Update refreshes the crosshair and control labels from LanguageManager about ten times a second.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingPanel_UI : MonoBehaviour
{
    public Text corssLabel;
    public Text controlLabel;
    public Button btn_hid;
    public Button btn_clear;

    public Button btn_transCross;
    public Button btn_transControlType;
    public GameObject transCorssObj;
    public GameObject transControlTypeObj;
    public Button btn_showCorss;
    public Button btn_hideCorss;
    public Button btn_showControl;
    public Button btn_hideControl;
    public Image showChecked;
    public Image hideChecked;
    public Image showControlChecked;
    public Image hideControlChecked;
    public Text showText;
    public Text hideText;
    public Text showControlText;
    public Text hideControlText;

    /// <summary>
    /// GameObject.Find returns only active objects, so this stays null if "CustomUICanvas" is
    /// inactive or absent when Start runs. The hide and clear buttons then only log.
    /// </summary>
    private GameObject customUIObj;
    private Color checkedColor;
    private Color red;
    private Color green;
    private float updateTimeSpan = 0;
    private ClientDataManager data;
    // Start is called before the first frame update
    void Start()
    {
        data = ClientDataManager.Instance;
        checkedColor = new Color(0, 0.86f, 1);
        green = new Color(0.54f, 0.9f, 0.615f);
        red = new Color(0.69f, 0.24f, 0.23f);

        btn_hid.onClick.AddListener(OnHideCustomUI);
        btn_clear.onClick.AddListener(OnClearCustomUI);

        btn_transCross.onClick.AddListener(OnShowTransCrossObj);
        btn_transControlType.onClick.AddListener(OnShowTransControlTypeObj);

        btn_showCorss.onClick.AddListener(OnShowCorss);
        btn_hideCorss.onClick.AddListener(OnHideCorss);
        btn_showControl.onClick.AddListener(OnShowControl);
        btn_hideControl.onClick.AddListener(OnHideControl);
        customUIObj = GameObject.Find("CustomUICanvas");
    }

    // Update is called once per frame
    void Update()
    {
        updateTimeSpan = updateTimeSpan + Time.deltaTime;
        // The span adds up frame time and DoUpdate resets it to zero, so the labels refresh once
        // the total passes 0.1 s; at 60 fps that is about every sixth or seventh frame.
        if (updateTimeSpan > 0.1f)
        {
            DoUpdate();
        }
    }

    private void DoUpdate()
    {
        updateTimeSpan = 0f;
        // The crosshair label follows setGunSight, so a choice made in the chooser shows up here
        // within one refresh.
        if (data.setGunSight)
        {
            corssLabel.text = LanguageManager.GetString("SitePanel_Display");
        }
        else
        {
            corssLabel.text = LanguageManager.GetString("SitePanel_Hide");
        }
        controlLabel.text = LanguageManager.GetString("Noun_RC")+"+"+LanguageManager.GetString("Noun_CC")+"+"+LanguageManager.GetString("Module_VTM");
    }
    void OnDisable()
    {
        // Closing both choosers here keeps either one from still being open when the panel is
        // shown again.
        this.transCorssObj.SetActive(false);
        this.transControlTypeObj.SetActive(false);
    }
    private void OnHideCustomUI()
    {
        if (customUIObj == null)
        {
            Debuger.Log(DebugLogEnum.GAMESERVICE, "Not Find CustomUI Canvas");
            return;
        }
        // The button text names the action the next click will perform, so hiding the canvas sets
        // it to "SitePanel_Display".
        if (customUIObj.activeSelf)
        {
            customUIObj.SetActive(false);
            this.btn_hid.GetComponentInChildren<Text>().text = LanguageManager.GetString("SitePanel_Display");
        }
        else
        {
            customUIObj.SetActive(true);
            this.btn_hid.GetComponentInChildren<Text>().text = LanguageManager.GetString("SitePanel_Hide");
        }
    }
    private void OnClearCustomUI()
    {
        if (customUIObj == null)
        {
            Debuger.Log(DebugLogEnum.GAMESERVICE, "Not Find CustomUI Canvas");
            return;
        }
        // The request sets only operate_type to 5 and passes null as the second argument; the
        // canvas must carry a CustomUICtl component.
        CustomUIRawData delAll = new CustomUIRawData();
        delAll.operate_type = 5;
        customUIObj.GetComponent<CustomUICtl>().DrawCustomUI(delAll, null);
    }

    private void OnShowCorss()
    {
        data.setGunSight = true;
        // Picking an entry writes the shared flag and closes the chooser; DoUpdate and the next
        // opening read the flag back.
        this.transCorssObj.SetActive(false);
    }
    private void OnHideCorss()
    {
        data.setGunSight = false;
        this.transCorssObj.SetActive(false);
    }

    private void OnShowTransCrossObj()
    {
        // Opening this chooser closes the control chooser and resets both entries to white and
        // unchecked, then highlights the one matching setGunSight.
        transCorssObj.SetActive(true);
        transControlTypeObj.SetActive(false);
        showText.color = Color.white;
        hideText.color = Color.white;
        showChecked.gameObject.SetActive(false);
        hideChecked.gameObject.SetActive(false);
        if (data.setGunSight)
        {
            showText.color = checkedColor;
            showChecked.gameObject.SetActive(true);
        }
        else
        {
            hideText.color = checkedColor;
            hideChecked.gameObject.SetActive(true);
        }
    }
    private void OnShowControl()
    {
        data.setControlType = true;
        transControlTypeObj.SetActive(false);
    }
    private void OnHideControl()
    {
        data.setControlType = false;
        transControlTypeObj.SetActive(false);
    }
    private void OnShowTransControlTypeObj()
    {
        // Follows the same pattern as the crosshair chooser, driven by setControlType and closing
        // the crosshair chooser instead.
        transControlTypeObj.SetActive(true);
        transCorssObj.SetActive(false);
        showControlText.color = Color.white;
        hideControlText.color = Color.white;
        showControlChecked.gameObject.SetActive(false);
        hideControlChecked.gameObject.SetActive(false);
        if (data.setControlType)
        {
            showControlText.color = checkedColor;
            showControlChecked.gameObject.SetActive(true);
        }
        else
        {
            hideControlText.color = checkedColor;
            hideControlChecked.gameObject.SetActive(true);
        }
    }

}
