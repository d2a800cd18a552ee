/*
 * Shows a grid of hardware-module status entries for the client's own robot, each a prefab copy
 * marked online or offline by its sprite. OnEnable builds the entries and forces an immediate
 * refresh. After that, Update calls DoUpdate whenever accumulated time exceeds 0.1 s, and DoUpdate
 * restarts the count only after passing its login and connection checks. DoUpdate tears the
 * entries down when either check fails, rebuilds them when the lamp or armor count changes, and
 * refreshes their sprites. The dart entry is kept apart, so that teardown leaves it in place, and
 * only OnEnable creates it.
 */
using UnityEngine;
using UnityEngine.UI;
using rv;

public class ModuleInfo : MonoBehaviour
{
    public GameObject prefab;
    public Transform grid;
    float updateTimeSpan;
    ClientDataManager data;

    /// <summary>
    /// These arrays are null after DestroyModule; a null lamps array is what DoUpdate reads as
    /// needing a rebuild.
    /// </summary>
    ModuleItem_[] shooters;
    ModuleItem_[] armors;//0红  1白
    ModuleItem_[] lamps;//0正  1反
    /// <summary>
    /// A single entry stays null when the robot lacks that module; dart stays null unless the robot
    /// is a dart robot.
    /// </summary>
    ModuleItem_ r_camera, rfid ,uwb, dart;
    ModuleItem_ cap;
    ModuleItem_ maincontrol;
    ModuleItem_ pm;//性能模式
    // Use this for initialization
    void Start()
    {
        updateTimeSpan = 0;
        data = ClientDataManager.Instance;
    }

    // Update is called once per frame
    void Update()
    {
        updateTimeSpan += Time.deltaTime;
        if (updateTimeSpan > 0.1f)
        {
            DoUpdate();
        }
    }

    void DoUpdate()
    {
        // The dart entry is refreshed before the connection check, so it keeps updating while the
        // other entries are torn down.
        if (data.LoginStatus == (int)SELECT_SERVER_TYPE.YES && data.rdata.robotType == (int)RobotTypeCode.Robot_Type_Dart)
        {
            UpdateDartModule();
        }
        // updateTimeSpan is not reset on this path, so while disconnected the teardown repeats
        // every frame; DestroyModule skips entries that are already null.
        if (data.LoginStatus != (int)SELECT_SERVER_TYPE.YES || data.rdata.robotStatus.connState == false)
        {
            DestroyModule();
            return;
        }
        updateTimeSpan = 0;
        // Only a change in lamp or armor count, or modules destroyed while offline, triggers a
        // rebuild; other module counts are read only when building.
        if (lamps == null || lamps.Length != data.rdata.robotModule.bloodNum || armors.Length != data.rdata.robotModule.strikeNum)
        {
            CreateModule();
        }
        UpdateModule();
    }

    private void OnEnable()
    {
        data = ClientDataManager.Instance;
        CreateModule();
        CreatDartModule();
        // Setting the timer above 0.1 makes the very next Update refresh the sprites instead of
        // waiting for the interval.
        updateTimeSpan = 1;
    }
    
    void CreatDartModule()
    {
        if (data.rdata.robotType ==(int) RobotTypeCode.Robot_Type_Dart)
        {
            // Any earlier dart entry is destroyed in both branches, so at most one exists.
            DestroyDartModule();
            GameObject obj = GameObject.Instantiate(prefab, grid, false);
            dart = new ModuleItem_(ref obj, "Robot_Dart");
        }
        else
        {
            DestroyDartModule();
        }
    }
    //模块创建
    void CreateModule()
    {
        // Old entries are destroyed first so a rebuild never duplicates them. Instantiation order
        // sets sibling order: armors, shooters, camera, RFID, UWB, main control, lamps, capacitor.
        DestroyModule();
        updateTimeSpan = 1;
        lamps = new ModuleItem_[data.rdata.robotModule.bloodNum];
        armors = new ModuleItem_[data.rdata.robotModule.strikeNum];
        //装甲板
        for (int i = 0; i < armors.Length; i++)
        {
            GameObject obj = GameObject.Instantiate(prefab, grid, false);
            armors[i] = new ModuleItem_(ref obj, "Module_Armor", "" + i);
        }
        //发射机构
        if (!data.rdata.robotModule.hasExShooter)
        {
            // Without an extra shooter, dart and engineer robots get no shooter entry and shooters
            // stays null; other types get one 主 entry. With an extra shooter, a dart robot gets a
            // single entry and every other type two, 主 then 副.
            if (data.rdata.robotType != (int)RobotTypeCode.Robot_Type_Dart && data.rdata.robotType != (int)RobotTypeCode.Robot_Type_Engineer)
            {
                shooters = new ModuleItem_[1];
                GameObject obj1 = GameObject.Instantiate(prefab, grid, false);
                shooters[0] = new ModuleItem_(ref obj1, "Module_SpeedMon", "主");
            }
        }
        else
        {
            if (data.rdata.robotType == (int)RobotTypeCode.Robot_Type_Dart)
            {
                shooters = new ModuleItem_[1];
                GameObject obj1 = GameObject.Instantiate(prefab, grid, false);
                shooters[0] = new ModuleItem_(ref obj1, "Module_SpeedMon", "主");
            }
            else
            {
                shooters = new ModuleItem_[2];
                GameObject obj1 = GameObject.Instantiate(prefab, grid, false);
                GameObject obj2 = GameObject.Instantiate(prefab, grid, false);
                if (data.rdata.robotType == (int)RobotTypeCode.Robot_Type_Hero)
                {
                    shooters[0] = new ModuleItem_(ref obj1, "Module_SpeedMon", "主");
                    shooters[1] = new ModuleItem_(ref obj2, "Module_SpeedMon", "副");
                }
                else
                {
                    shooters[0] = new ModuleItem_(ref obj1, "Module_SpeedMon", "主");
                    shooters[1] = new ModuleItem_(ref obj2, "Module_SpeedMon", "副");
                }
            }

        }

        //摄像头
        if (data.rdata.robotModule.cameraNum >= 1)
        {
            GameObject obj = GameObject.Instantiate(prefab, grid, false);
            r_camera = new ModuleItem_(ref obj, "Module_VTM");
        }
        //rfid
        if (data.rdata.robotModule.rfidNum >= 1)
        {
            GameObject obj = GameObject.Instantiate(prefab, grid, false);
            rfid = new ModuleItem_(ref obj, "Module_RFID");
        }
        //UWB
        if (data.rdata.robotModule.uwbNum >= 1)
        {
            GameObject obj = GameObject.Instantiate(prefab, grid, false);
            uwb = new ModuleItem_(ref obj, "Module_UWB");
        }
        //maincontrol
        if (data.rdata.robotStatus.connState == true)
        {
            GameObject obj = GameObject.Instantiate(prefab, grid, false);
            maincontrol = new ModuleItem_(ref obj, "Module_WIFI");
        }
        //血量指示灯
        for (int i = 0; i < lamps.Length; i++)
        {
            GameObject obj = GameObject.Instantiate(prefab, grid, false);
            lamps[i] = new ModuleItem_(ref obj, "Module_LightInd", "" + i);
        }
        //超电
        if (data.rdata.robotModule.capNum >= 1)
        {
            GameObject obj = GameObject.Instantiate(prefab, grid, false);
            cap = new ModuleItem_(ref obj, "Module_CAP");
        }
    }
    //模块销毁
    void DestroyModule()
    {
        if (uwb != null) uwb.DoDestroy();
        if (rfid != null) rfid.DoDestroy();
        if (r_camera != null) r_camera.DoDestroy();
        if (lamps != null)
        {
            foreach (var item in lamps)
            {
                if (item != null) item.DoDestroy();
            }
        }
        if (armors != null)
        {
            foreach (var item in armors)
            {
                if (item != null) item.DoDestroy();
            }
        }
        if (shooters != null)
        {
            foreach (var item in shooters)
            {
                if (item != null) item.DoDestroy();
            }
        }
        if (cap != null) cap.DoDestroy();
        if (maincontrol != null) maincontrol.DoDestroy();
        if (pm != null) pm.DoDestroy();
        uwb = rfid = r_camera = cap = maincontrol = pm = null;
        lamps = armors = shooters = null;
    }
    
    void DestroyDartModule()
    {
        if (dart != null) dart.DoDestroy();
        dart = null;
    }

    void UpdateDartModule()
    {
        if (dart != null)
        {
            // The dart status comes from the own team's dart robot in robotsData rather than from
            // rdata. A ClientTeamID other than red or blue leaves the sprite unchanged.
            if (data.ClientTeamID == (int)TeamCode.RED)
            {
                if (data.robotsData[(int)RobotCode.Red_Dart].robotStatus.connState)
                {
                    dart.img.sprite = SpriteManager.Get("sundry_online");
                }
                else
                {
                    dart.img.sprite = SpriteManager.Get("sundry_offline");
                }
            }
            if (data.ClientTeamID == (int)TeamCode.BLUE)
            {
                if (data.robotsData[(int)RobotCode.Blue_Dart].robotStatus.connState)
                {
                    dart.img.sprite = SpriteManager.Get("sundry_online");
                }
                else
                {
                    dart.img.sprite = SpriteManager.Get("sundry_offline");
                }
            }
        }
    }

    void UpdateModule()
    {
        //lamp
        if (lamps != null && lamps.Length != 0)
        {
            // blood and strike are indexed by entry position, so they must hold at least bloodNum
            // and strikeNum items. DoUpdate rebuilds whenever either count changes, which keeps
            // the entry arrays matched to those counts.
            for (int i = 0; i < lamps.Length; i++)
            {
                if (data.rdata.robotModule.blood[i] == true)
                {
                    lamps[i].img.sprite = SpriteManager.Get("sundry_online");
                }
                else
                {
                    lamps[i].img.sprite = SpriteManager.Get("sundry_offline");
                }
            }
        }
        //armors
        if (armors != null && armors.Length != 0)
        {
            for (int i = 0; i < armors.Length; i++)
            {
                if (data.rdata.robotModule.strike[i] == true)
                {
                    armors[i].img.sprite = SpriteManager.Get("sundry_online");
                }
                else
                {
                    armors[i].img.sprite = SpriteManager.Get("sundry_offline");
                }
            }
        }
        //shooters
        if (shooters != null)
        {
            // A single shooter entry reads the big shooter for a hero and small shooter 0
            // otherwise. With two entries, a hero shows big then small 0, and other types show
            // small 0 then small 1.
            if (shooters.Length == 1)
            {
                bool result;
                if (data.rdata.robotType == (int)RobotTypeCode.Robot_Type_Hero)
                {
                    result = data.rdata.robotModule.bigShooterDetect;
                }
                else
                {
                    result = data.rdata.robotModule.smallShooterDetect[0];
                }
                if (result == true)
                {
                    shooters[0].img.sprite = SpriteManager.Get("sundry_online");
                }
                else
                {
                    shooters[0].img.sprite = SpriteManager.Get("sundry_offline");
                }
            }
            if (shooters.Length == 2)
            {
                if (data.rdata.robotType == (int)RobotTypeCode.Robot_Type_Hero)
                {
                    if (data.rdata.robotModule.bigShooterDetect == true)
                    {
                        shooters[0].img.sprite = SpriteManager.Get("sundry_online");
                    }
                    else
                    {
                        shooters[0].img.sprite = SpriteManager.Get("sundry_offline");
                    }
                    if (data.rdata.robotModule.smallShooterDetect[0] == true)
                    {
                        shooters[1].img.sprite = SpriteManager.Get("sundry_online");
                    }
                    else
                    {
                        shooters[1].img.sprite = SpriteManager.Get("sundry_offline");
                    }
                }
                else
                {
                    if (data.rdata.robotModule.smallShooterDetect[0] == true)
                    {
                        shooters[0].img.sprite = SpriteManager.Get("sundry_online");
                    }
                    else
                    {
                        shooters[0].img.sprite = SpriteManager.Get("sundry_offline");
                    }
                    if (data.rdata.robotModule.smallShooterDetect[1] == true)
                    {
                        shooters[1].img.sprite = SpriteManager.Get("sundry_online");
                    }
                    else
                    {
                        shooters[1].img.sprite = SpriteManager.Get("sundry_offline");
                    }
                }
            }
        }
        //rfid
        if (rfid != null)
        {
            // Only the first RFID reading is shown, however many RFID modules rfidNum reports.
            if (data.rdata.robotModule.rfid[0] == true)
            {
                rfid.img.sprite = SpriteManager.Get("sundry_online");
            }
            else
            {
                rfid.img.sprite = SpriteManager.Get("sundry_offline");
            }
        }
        //uwb
        if (uwb != null)
        {
            if (data.rdata.robotModule.uwb == true)
            {
                uwb.img.sprite = SpriteManager.Get("sundry_online");
            }
            else
            {
                uwb.img.sprite = SpriteManager.Get("sundry_offline");
            }
        }
        //camera
        if (r_camera != null)
        {
            if (data.rdata.robotModule.camera == true)
            {
                r_camera.img.sprite = SpriteManager.Get("sundry_online");
            }
            else
            {
                r_camera.img.sprite = SpriteManager.Get("sundry_offline");
            }
        }
        //cap
        if (cap != null)
        {
            if (data.rdata.robotModule.cap == true)
            {
                cap.img.sprite = SpriteManager.Get("sundry_online");
            }
            else
            {
                cap.img.sprite = SpriteManager.Get("sundry_offline");
            }
        }
        if (maincontrol != null)
        {
            // This entry mirrors connState, and DoUpdate reaches UpdateModule only while
            // connected.
            if (data.rdata.robotStatus.connState == true)
            {
                maincontrol.img.sprite = SpriteManager.Get("sundry_online");
            }
            else
            {
                maincontrol.img.sprite = SpriteManager.Get("sundry_offline");
            }
        }
    }
}

/// <summary>
/// One grid entry: the instantiated prefab plus the first child Image and Text, found once at
/// construction.
/// </summary>
public class ModuleItem_
{
    public GameObject item;
    public Image img;
    public Text txt;
    //number ,上限用,血量上限指示灯，左右踏板用
    public ModuleItem_(ref GameObject _item, string label, string number = "")
    {
        this.item = _item;
        this.img = item.GetComponentInChildren<Image>();
        this.txt = item.GetComponentInChildren<Text>();
        // 主 and 副 go before the localised label, and any other number goes after it. Armor 2 reads
        // as the Module_Armor string followed by 2, and the main shooter as 主 followed by the
        // Module_SpeedMon string.
        this.txt.text = (number == "主" || number == "副") ? number + LanguageManager.GetString(label) : LanguageManager.GetString(label) + number;
    }

    public void DoDestroy()
    {
        // Destroys only the GameObject; ModuleInfo nulls its references after calling this.
        GameObject.Destroy(item);
    }
}
