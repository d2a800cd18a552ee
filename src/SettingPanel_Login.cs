/*
 * Handles seat login and logout from a dropdown. Start restores the last seat from a one-byte
 * file. The button either logs in with the chosen seat or logs out, and a notifier event shows the
 * result banner. Update polls ClientDataManager each frame: it disables the button while logging
 * out, and it switches the caption and the dropdown lock whenever the login status changes.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SettingPanel_Login : MonoBehaviour
{
    public Button login;
    public Dropdown combobox;
    public GameObject loginSuc;
    public GameObject loginFailed;
    public GameObject loginExist;
    public Text LoginLabel;
    private ClientDataManager data;
    /// <summary>
    /// Last login status seen by Update. Because it starts at 0, no caption change is applied until
    /// the status first differs from 0.
    /// </summary>
    private int state = 0;
    private INotifier notifier;
    // Start is called before the first frame update
    void Start()
    {
        data = ClientDataManager.Instance;
        notifier = new Notifier(ThreadPool.MainLoop);
        if (!File.Exists("./Login.bin"))
        {
            combobox.value = 0;
            combobox.captionText.text = combobox.options[0].text;
        }
        else
        {
            FileStream fs = File.Open("./Login.bin", FileMode.Open);
            int value = fs.ReadByte();
            fs.Close();
            // Stored seats map back to dropdown indices: 1 to 7 become 0 to 6, and 101 onward
            // become 7 onward. This matches the seat encoding in OnBtnClick_Login.
            if (value >= 101) combobox.value = value - 100 + 6;
            else combobox.value = value - 1;

            combobox.captionText.text = combobox.options[combobox.value].text;
        }

        login.onClick.AddListener(OnBtnClick_Login);
        notifier.AddEvent(2503, new System.Action<UILoginStatusEvent>(OnLoginStatus));
    }

    // Update is called once per frame
    void Update()
    {
        if (data.isLogouting)
        {
            if (login.interactable) login.interactable = false;
            LoginLabel.text = "登出中...";

        }
        else
        {
            if (!login.interactable) login.interactable = true;
            // Work is done only on a change, and only statuses 0 and 1 alter the caption; other
            // values leave it as it was.
            if (state != data.LoginStatus)
            {
                state = data.LoginStatus;
                if (state == 0)
                {
                    combobox.enabled = true;
                    LoginLabel.text = LanguageManager.GetString("Message_Login");
                }
                else if (state == 1)
                {
                    combobox.enabled = false;
                    LoginLabel.text = LanguageManager.GetString("Button_Logout");
                }
            }
        }
    }

    private void OnLoginStatus(UILoginStatusEvent ev)
    {

        string msg = ev.msg;
        // All banners are cleared first so that only the one matching this message shows. Unlisted
        // messages leave every banner hidden and the dropdown enabled.
        combobox.enabled = true;
        loginSuc.SetActive(false);
        loginFailed.SetActive(false);
        loginExist.SetActive(false);
        switch (msg)
        {
            case "服务器拒绝":
                loginFailed.SetActive(true);
                break;
            case "未知错误":
                loginFailed.SetActive(true);
                break;
            case "登录成功":
                combobox.enabled = false;
                loginSuc.SetActive(true);
                break;
            case "登录角色已存在":
                loginExist.SetActive(true);
                break;
            case "TCP连接失败":
                loginFailed.SetActive(true);
                break;
            default:
                break;
        }
    }

    private void OnDestroy()
    {
        if (notifier != null) notifier.Clear();
    }

    private void OnBtnClick_Login()
    {
        if (data.LoginStatus != (int)ConnectStatus.Logined)
        {
            int seat = 0;
            // Indices 0 to 6 become seats 1 to 7, and 7 to 13 become 101 to 107, so index 8 is
            // seat 102. Any other index gives seat 0.
            if (combobox.value >= 0 && combobox.value <= 6)
            {
                seat = combobox.value + 1;
            }
            else if (combobox.value >= 7 && combobox.value <= 13)
            {
                seat = combobox.value - 6 + 100;
            }
            else
            {
                seat = 0;
            }
            string name = "";
            // A name is built only for seats 1 to 6 and 101 to 106; for example, seat 102 gives
            // BLUE2. Seats 7, 107 and 0 are sent with an empty name.
            if (seat >= 1 && seat <= 6) name = "RED" + seat;
            else if (seat >= 101 && seat <= 106) name = "BLUE" + (seat - 100);

            UILoginManager.Instance.Login((byte)seat, name);
        }
        else
        {
            UILoginManager.Instance.Manual = true;
            UILoginManager.Instance.Logout();
            loginSuc.SetActive(false);
        }
    }
}
