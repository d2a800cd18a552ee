/*
 * Drives the settings panel: three sliders write mouse sensitivity and two volume levels into
 * DataManager as they move. A throttled refresh shows the video serial-port and link status read
 * from ClientDataManager. Update adds up frame time and calls DoUpdate once more than 0.1 seconds
 * have built up, and DoUpdate resets that counter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingPanel : MonoBehaviour
{
    public Text version;
    public Text sensitiveValue;
    public Text volumeValue;
    public Text BgVolumeValue;
    public Slider sensitiveslider;
    public Slider volumeSlider;
    public Slider bgvolumeSlider;
    private RobotInput robotInput;

    public Image serialPort;
    public Image connect;
    public Text bandwidth;
    public Text occurate;
    public Text speedRate;
    public Text mode;
    public Text aisle;
    public Color green;
    public Color red;

    private float updateTimeSpan;

    private ClientDataManager data;
    private VideoSerialPortManager video;
    /// <summary>
    /// Country codes with no entry leave the mode label unchanged. The strings are looked up once,
    /// when the component is constructed, so the labels keep the language in effect at that moment.
    /// </summary>
    private Dictionary<int, string> country_model = new Dictionary<int, string>() { { 0, LanguageManager.GetString("Message_Race") }, { 1, LanguageManager.GetString("Message_ModeOne") }, { 2, LanguageManager.GetString("Message_ModeTwo") }, { 255, LanguageManager.GetString("Message_Inactivated") } };
    // Start is called before the first frame update
    void Start()
    {
        robotInput = RobotInput.Instance;
        data = ClientDataManager.Instance;
        video = VideoSerialPortManager.Instance;

        sensitiveslider.onValueChanged.AddListener(OnChangeSensitive);
        volumeSlider.onValueChanged.AddListener(OnChangeVolume);
        bgvolumeSlider.onValueChanged.AddListener(OnChangeBGVolume);
        version.text = Application.version;
    }
    // Update is called once per frame
    void Update()
    {
        updateTimeSpan += Time.deltaTime;
        if (updateTimeSpan > 0.1f) DoUpdate();
    }
    private void DoUpdate()
    {
        updateTimeSpan = 0;
        if (video.IsConnected) serialPort.color = green;
        else serialPort.color = red;
        speedRate.text = "" + data.current_speed_rate;
        aisle.text = "" + data.current_freq;
        if (country_model.ContainsKey(data.current_country_code)) mode.text = country_model[data.current_country_code];
        // Only a tx_connect value of 4 counts as connected. Any other value turns the indicator
        // red and forces the speed text to 0, overriding the value written above.
        if (data.tx_connect == 4) connect.color = green;
        else
        {
            connect.color = red;
            speedRate.text = "0";
        }
    }
    private void OnChangeSensitive(float current)
    {
        // The slider value is truncated to int, so 3.7 is stored as 3, and the label shows the
        // stored value.
        DataManager.Instance.MouseSensitive = (int)sensitiveslider.value;
        sensitiveValue.text = "" + DataManager.Instance.MouseSensitive;
    }
    private void OnChangeVolume(float current)
    {
        // Unlike sensitivity, the label shows the raw float while the stored volume is truncated.
        volumeValue.text = "" + current ;
        DataManager.Instance.currentVolume = (int)current;
        Debuger.Log(DebugLogEnum.GAMESERVICE, "音量值" + volumeValue.text);
    }

    private void OnChangeBGVolume(float current)
    {
        BgVolumeValue.text = "" + current ;
        DataManager.Instance.currentBGVolume = (int)current;
        Debuger.Log(DebugLogEnum.GAMESERVICE, "背景音量值" + BgVolumeValue.text);
    }
}
