/*
 * Entry point of the app. Awake publishes the static instance and loads configuration and prefabs,
 * and Start keeps the object across scene loads and creates the thread pool, event loops and
 * config singletons in order. Each frame, Update dispatches every queued MainLoop event on the
 * Unity main thread, and OnDestroy tells all worker threads to exit.
 */
using UnityEngine;

/// <summary>
/// 整个游戏的控制中心接口
/// </summary>

public class GameManager : MonoBehaviour
{
    //用户输入字段
    public bool bReadUserInput = true;

    #region << 单例 >>
    private static GameManager m_ins;
    public static GameManager Instance
    {
        get { return m_ins; }
    }

    #endregion

    //一下为分割线
    LanguageManager lanconfig;
    ConfigManager configMgr;
    EventLoop m_mainLoop;

    void Awake()
    {
        // Instance stays null until this Awake runs.
        m_ins = this;
        //需要设定 log 的输出终端 cdm->unity
        gameObject.AddComponent<LogOutput>();
        Debuger.Log(DebugLogEnum.GAMESERVICE, string.Format("GameManager Start"));
        lanconfig = LanguageManager.Instance;
        configMgr = ConfigManager.Instance;
        //初始化配置和加载预设
        PrefabManager.Load();
        configMgr.LoadConfig();
    }

    void Start()
    {
        DontDestroyOnLoad(gameObject);
        ClientDataManager clientdata = ClientDataManager.Instance;
        //按顺序加载manager
        var threadpool = ThreadPool.Instance;
        var evloop = ThreadPool.MainLoop;
        var evredundancydownloop = ThreadPool.RedundancyDownLinkLoop;
        var evredundancyuploop = ThreadPool.RedundancyUpLinkLoop;
        m_mainLoop = evloop;

        NetManager netmgr = UINetManager.Instance;
        PrefabConfig prefabgconfig = PrefabConfig.Instance;
        NasConfig nasconfig = NasConfig.Instance;
        GameModeConfig gameMode = GameModeConfig.Instance;        
    }

    void Update()
    {
        DoEventLoop();
    }

    void DoEventLoop()
    {
        //抛出事件
        while (true)
        {
            // Drains the whole queue each frame, so handlers such as the port managers' status
            // updates run here on the main thread.
            BaseEvent ev = m_mainLoop.GetEvent();
            if (ev == null)
            {
                return;
            }
            m_mainLoop.SendEvent(ev);
        }
    }

    void OnDestroy()
    {
        //关闭详情的线程
        ThreadPool.Instance.ExitAllSubThread();
    }
}
