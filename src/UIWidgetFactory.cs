/*
 * Builds the game's UI widgets by loading prefabs from Unity Resources paths and instantiating
 * them under a parent transform. A lazily created singleton finds the canvas, the battle panel and
 * three numbered panels by name when Instance is first read, so that first read must come after
 * those objects exist and are active in the scene. Most creators take the parent as an argument
 * and return the new GameObject; some use a cached panel instead, and the red/blue pair creators
 * add two objects and return nothing. Each call loads the asset and makes a new copy, and nothing
 * here tracks or destroys what it creates.
 */
using UnityEngine;

public class UIWidgetFactory
{
    #region WidgetPath
    // 状态栏 UI 路径
    private const string prefabPath_statusbarItem = "Prefabs/UI/StatusbarItem";
    // 准星 UI 路径
    private const string prefabPath_crosshairItem = "Prefabs/UI/CrosshairItem";
    // 警告提示 UI 路径
    private const string prefabPath_signallampItem = "Prefabs/UI/SignallampItem";
    // 顶部轮次 UI 路径
    private const string prefabPath_TopWidget = "Prefabs/UI/TopWidget/TopRoundItem";
    // 队友状态 UI 路径
    private const string prefabPath_teammateItem = "Prefabs/UI/Teammate/TeammateItem";
    // 飞机状态条 UI 路径
    private const string prefabPath_airplaneStatusbarItem = "Prefabs/UI/Airplane/AirplaneStatusbarItem";
    // 工程车状态条 UI 路径
    private const string prefabPath_siloItem = "Prefabs/UI/SiloItem";
    // 基地 UI 路径
    private const string prefabPath_GainPoint = "Prefabs/UI/GainPoint";
    /// <summary>
    /// These red/blue prefabs are used in pairs by CreateBaseItem, CreateGuardItem,
    /// CreateOutpostItem and CreateAirplaneItem, which instantiate the red one first.
    /// </summary>
    private const string prefabPath_redBaseItem = "Prefabs/UI/TopWidget/RedBaseItem";
    private const string prefabPath_blueBaseItem = "Prefabs/UI/TopWidget/BlueBaseItem";
    private const string prefabPath_redGuardItem = "Prefabs/UI/TopWidget/RedGuardItem";
    private const string prefabPath_blueGuardItem = "Prefabs/UI/TopWidget/BlueGuardItem";
    private const string prefabPath_redOutpostItem = "Prefabs/UI/TopWidget/RedOutpostItem";
    private const string prefabPath_blueOutpostItem = "Prefabs/UI/TopWidget/BlueOutpostItem";
    private const string prefabPath_redAirplaneItem = "Prefabs/UI/Airplane/RedAirplaneItem";
    private const string prefabPath_blueAirplaneItem = "Prefabs/UI/Airplane/BlueAirplaneItem";
    // 冰冻效果 UI 路径
    private const string prefabPath_freezeItem = "Prefabs/UI/FreezeItem";
    // 杂项 UI 路径
    private const string prefabPath_sundryItem = "Prefabs/UI/Sundry/SundryItem";
    // 地图item UI 路径
    private const string prefabPath_mapItem = "Prefabs/UI/Map/MapItem";
    // 地图panel UI 路径
    private const string prefabPath_mapPanel = "Prefabs/UI/Map/MapPanel";
    // 控制区、中间弹药站 UI 路径
    private const string prefabPath_ControlZone = "Prefabs/UI/ControlZone";
    // 工程车配置 UI 路径
    private const string prefabPath_SetModulePanel = "Prefabs/UI/SetModulePanel/SetModulePanel";
    // 设置面板 UI 路径
    private const string prefabPath_settingPanel = "Prefabs/UI/SetModulePanel/SettingPanel";
    // 帮助面板 UI 路径
    private const string prefabPath_helpItem = "Prefabs/UI/HelpItem";
    // GM面板 UI 路径
    private const string prefabPath_gmcodeItem = "Prefabs/UI/GMCodeItem";
    // 游戏前准备 UI 路径
    private const string prefabPath_gamePreItem = "Prefabs/UI/GamePrepItem";
    // 无Boss一血传送门开始倒计时前判定界面
    private const string prefabPath_validateItem = "Prefabs/UI/Validate/ValidateItem";
    private const string prefabPath_validateItemLMS = "Prefabs/UI/Validate/ValidateItemLMS";
    // 判罚胜负动画
    private const string prefabPath_validateAnimationRedWin = "Prefabs/UI/Validate/AnimationRedWin";
    /// <summary>
    /// Each outcome animation has its own creator, and all four are parented to the cached battle
    /// panel rather than to a caller-given transform.
    /// </summary>
    private const string prefabPath_validateAnimationBlueWin = "Prefabs/UI/Validate/AnimationBlueWin";
    private const string prefabPath_validateAnimationDraw = "Prefabs/UI/Validate/AnimationDraw";
    private const string prefabPath_validateAnimationTermination = "Prefabs/UI/Validate/AnimationTermination";
    // 资源岛信息item
    private const string prefabPath_islandInfoItem = "Prefabs/UI/IslandInfoItem";
    // 技能升级提示 UI 路径
    private const string prefabPath_skillUpItem = "Prefabs/UI/SkillUpItem";

    // 补给站/能量机关补给图标
    private const string prefabPath_supplyItem = "Prefabs/UI/StandSupplyItem2021";
    // 英雄自身补给效果UI
    private const string prefabPath_supplyHeroItem = "Prefabs/UI/HeroSupplyItem2021";
    // 消息中心
    private const string prefabPath_messageCenter = "Prefabs/UI/Messages/MessageCenter";
    // 战斗中信息提示
    private const string prefabPath_battleMessage = "Prefabs/UI/Messages/BattleMessage";
    // 插槽Tab项
    private const string prefabPath_tabItem = "Prefabs/UI/Tab/TabItem";
    /// <summary>
    /// Loaded by CreateMaskManager under the panel the caller passes.
    /// </summary>
    private const string prefabPath_maskManager = "Prefabs/UI/Masks/MaskItem";
    // 遮罩
    private const string prefabPath_mask = "Prefabs/UI/Masks/Mask";
    /// <summary>
    /// The over-heat, over-power and over-speed masks are each created under a parent chosen by the
    /// caller.
    /// </summary>
    private const string prefabPath_overHeatMask = "Prefabs/UI/Masks/OverHeatMask";
    private const string prefabPath_overPowerMask = "Prefabs/UI/Masks/OverPowerMask";
    private const string prefabPath_overSpeedMask = "Prefabs/UI/Masks/OverSpeedMask";
    private const string prefabPath_moduleofflineMask = "Prefabs/UI/Masks/ModuleOfflineMask";
    private const string prefabPath_HitEffectMask = "Prefabs/UI/Masks/HittedMask";
    private const string prefabPath_lowblood = "Prefabs/UI/Masks/LowBloodMask";//["低处效果1-4"，"低血效果提示2"，"低血效果"]
    private const string prefabPath_warning_1 = "Prefabs/UI/Masks/Waring1Mask";
    private const string prefabPath_warning_2 = "Prefabs/UI/Masks/Waring2Mask";
    private const string prefabPath_warning_3 = "Prefabs/UI/Masks/Waring3Mask";
    /// <summary>
    /// CreateWarningMask loads this prefab for level 2 and the next one for level 1.
    /// </summary>
    private const string prefabPath_yellow_warning = "Prefabs/UI/Masks/YellowWarningMask";
    private const string prefabPath_both_yellow_warning = "Prefabs/UI/Masks/BothYellowWarningMask";
    private const string prefabPath_serverKill = "Prefabs/UI/Masks/ServerKillMask";//行政击杀提示界面
    private const string prefabPath_reborn = "Prefabs/UI/Masks/RevivingMask";//死亡“重生”界面
    private const string prefabPath_death = "Prefabs/UI/Masks/DeathMask";//死亡界面
    private const string prefabPath_kickoff = "Prefabs/UI/Masks/KickOff";//踢出房间界面
    private const string prefabPath_performance_tp = "Prefabs/UI/Tip/XingNengTip";//性能提示
    private const string prefabPath_kickoff_byjudge = "Prefabs/UI/Tip/KickOffByJudge";//被踢出房间界面
    private const string prefabPath_kickoff_byserver = "Prefabs/UI/Tip/KickOffByServer";//被踢出房间界面
    //神符
    private const string prefabPath_smallRune = "Prefabs/UI/Rune/SmallRuneItem";
    private const string prefabPath_bigRune = "Prefabs/UI/Rune/BigRuneItem";
    //飞镖
    private const string prefabPath_missileTip = "Prefabs/UI/Missile/MissileTip";
    /// <summary>
    /// Both missile masks, like the missile tip, are created under panel_0 without a parent
    /// argument.
    /// </summary>
    private const string prefabPath_missileMask = "Prefabs/UI/Masks/MissileHitMask";
    private const string prefabPath_missileBlockMask = "Prefabs/UI/Masks/MissileBlockMask";
    //金币系统
    private const string prefabPath_CoinItem = "Prefabs/UI/CoinSystem/CoinItem";
    private const string prefabPath_Exchange = "Prefabs/UI/Exchange/ExchangeItem2023";
    //工程车夹矿器
    private const string prefabPath_Gripper = "Prefabs/UI/RMUT/Sapper/ReleaseMiner";
    private const string prefabPath_MinerCount = "Prefabs/UI/RMUT/Sapper/IROStatusPrefab";
    private const string prefabPath_DiskTip = "Prefabs/UI/Masks/DiskTip";
    private const string prefabPath_RemoteExchange = "Prefabs/UI/RemoteExchange";
    private const string prefabPath_GuardWarning = "Prefabs/UI/GuardWarning";
    private const string prefabPath_RuneTab = "Prefabs/UI/Rune/RuneTab";

    #endregion

    // 画布
    private Transform m_canvas;
    /// <summary>
    /// Parent of the four validate outcome animations, found by the name BattlePanel during
    /// construction.
    /// </summary>
    private Transform m_battlePanel;
    /// <summary>
    /// Found by name at construction; panel_0 is the fixed parent of most creators that take no
    /// argument and panel_2 that of the validate item. These fields are writable, so reassigning
    /// one changes where those creators place their copies.
    /// </summary>
    public Transform panel_0;
    public Transform panel_1;
    public Transform panel_2;

    #region Construction
    /// <summary>
    /// Kept in this static field once created; no code here clears it, so every later read returns
    /// the same object with the transforms found the first time.
    /// </summary>
    private static UIWidgetFactory m_instance;

    public static UIWidgetFactory Instance
    {
        get
        {
            // Creation waits until the first access, so the name lookups in the constructor run
            // then; Unity's Find may only be called from the main thread.
            if (m_instance == null)
            {
                m_instance = new UIWidgetFactory();
            }

            return m_instance;
        }
    }
    /// <summary>
    /// Private, so Instance is the only way to obtain a factory.
    /// </summary>
    private UIWidgetFactory()
    {
        // GameObject.Find only matches active objects by name; if any of the five is missing or
        // inactive it returns null and reading transform throws, which leaves m_instance unset so
        // the next Instance read tries again.
        m_canvas = GameObject.Find("Canvas").transform;
        m_battlePanel = GameObject.Find("BattlePanel").transform;
        panel_0 = GameObject.Find("Panel_0").transform;
        panel_1 = GameObject.Find("Panel_1").transform;
        panel_2 = GameObject.Find("Panel_2").transform;
    }
    #endregion

    public GameObject CreateGamePreItem(Transform panel)
    {
        // Pattern shared by the creators: Resources.Load takes a path relative to a Resources
        // folder without extension, Instantiate copies it under the parent with
        // instantiateInWorldSpace false so the prefab's local position, rotation and scale stay
        // relative to the parent, and the as-cast gives a GameObject. If the path loads nothing,
        // Instantiate receives null and throws.
        return GameObject.Instantiate(Resources.Load(prefabPath_gamePreItem), panel, false) as GameObject;
    }

    public GameObject CreateValidateItem()
    {
        // Takes no parent and always places the copy under panel_2.
        return GameObject.Instantiate(Resources.Load(prefabPath_validateItem), panel_2, false) as GameObject;
    }
    public GameObject CreateValidateAnimationRedWin()
    {
        // Each call adds another copy under the battle panel, so showing a result twice stacks two
        // animations.
        return GameObject.Instantiate(Resources.Load(prefabPath_validateAnimationRedWin), m_battlePanel, false) as GameObject;
    }
    public GameObject CreateValidateAnimationBlueWin()
    {
        // Same as the red-win creator but with the blue-win prefab.
        return GameObject.Instantiate(Resources.Load(prefabPath_validateAnimationBlueWin), m_battlePanel, false) as GameObject;
    }
    public GameObject CreateValidateAnimationDraw()
    {
        // Draw variant, also placed under the battle panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_validateAnimationDraw), m_battlePanel, false) as GameObject;
    }
    public GameObject CreateValidateAnimationTermination()
    {
        // Termination variant; like the others it returns the new object for the caller to manage.
        return GameObject.Instantiate(Resources.Load(prefabPath_validateAnimationTermination), m_battlePanel, false) as GameObject;
    }

    //创建帮助信息tips
    public GameObject CreateHelpItem(Transform panel)
    {
        // A null parent puts the copy at the scene root, outside any canvas.
        return GameObject.Instantiate(Resources.Load(prefabPath_helpItem), panel, false) as GameObject;
    }

    //创建试用版性能调整界面
    public GameObject CreatePerformanceTip(Transform panel)
    {
        // Loads the performance tip under the caller's panel and returns the new object.
        return GameObject.Instantiate(Resources.Load(prefabPath_performance_tp), panel, false) as GameObject;
    }

    //踢出房间
    public GameObject CreateKickOffByJudgeWidget(Transform panel)
    {
        // Judge kick-off tip under a caller panel, separate from CreateKickOff, which uses panel_0
        // and a mask prefab.
        return GameObject.Instantiate(Resources.Load(prefabPath_kickoff_byjudge), panel, false) as GameObject;
    }

    public GameObject CreateKickOffByServerWidget(Transform panel)//比赛开始就被踢出来，无法显示
    {
        return GameObject.Instantiate(Resources.Load(prefabPath_kickoff_byserver), panel, false) as GameObject;
    }

    //创建顶部HUD界面
    public GameObject CreateTopWidget(Transform panel)
    {
        // Top round HUD, created under whatever panel the caller passes.
        return GameObject.Instantiate(Resources.Load(prefabPath_TopWidget), panel, false) as GameObject;
    }

    //创建获得底盘积分和获得经验条目
    public GameObject CreateGainPointItem(Transform panel)
    {
        // Each call adds one more gain-point copy to the panel, so repeated calls stack.
        return GameObject.Instantiate(Resources.Load(prefabPath_GainPoint), panel, false) as GameObject;
    }

    //创建基地item
    public void CreateBaseItem(Transform panel)
    {
        // Both prefabs are loaded before either is instantiated, and red is instantiated first so
        // it comes before blue among the panel's children; nothing is returned, so callers reach
        // the copies through the panel.
        GameObject redBase = Resources.Load(prefabPath_redBaseItem) as GameObject;
        GameObject blueBase = Resources.Load(prefabPath_blueBaseItem) as GameObject;
        // If the red path loads nothing, the as-cast gives null and this call throws, so the blue
        // copy is not created either.
        GameObject.Instantiate(redBase, panel, false);
        GameObject.Instantiate(blueBase, panel, false);
    }

    //创建状态栏item
    public GameObject CreateStatusbar(Transform panel)
    {
        // Status bar item under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_statusbarItem), panel, false) as GameObject;
    }

    //创建飞机状态条item
    public GameObject CreateAirplaneStatusbar(Transform panel)
    {
        // Single airplane status bar, unlike CreateAirplaneItem, which makes the red/blue pair and
        // returns nothing.
        return GameObject.Instantiate(Resources.Load(prefabPath_airplaneStatusbarItem), panel, false) as GameObject;
    }

    //创建工程车状态条
    public GameObject CreateSiloItem(Transform panel)
    {
        // Silo item under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_siloItem), panel, false) as GameObject;
    }

    //创建警告提示item
    public GameObject CreateSignallampItem(Transform panel)
    {
        // Signal lamp warning item under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_signallampItem), panel, false) as GameObject;
    }

    //创建哨塔item
    public void CreateGuardItem(Transform panel)
    {
        // Same red-then-blue pattern as CreateBaseItem, with the guard prefabs.
        GameObject redGuard = Resources.Load(prefabPath_redGuardItem) as GameObject;
        GameObject blueGuard = Resources.Load(prefabPath_blueGuardItem) as GameObject;
        GameObject.Instantiate(redGuard, panel, false);
        GameObject.Instantiate(blueGuard, panel, false);
    }

    //创建前哨站item
    public void CreateOutpostItem(Transform panel)
    {
        // Outpost pair, again red first and with no return value.
        GameObject redOutpost = Resources.Load(prefabPath_redOutpostItem) as GameObject;
        GameObject blueOutpost = Resources.Load(prefabPath_blueOutpostItem) as GameObject;
        GameObject.Instantiate(redOutpost, panel, false);
        GameObject.Instantiate(blueOutpost, panel, false);
    }
    //创建队友状态item
    public GameObject CreateTeammateItem(Transform panel)
    {
        // Each call adds one teammate item under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_teammateItem), panel, false) as GameObject;
    }

    //创建准星item
    public GameObject CreateCrosshairItem(Transform panel)
    {
        // Crosshair item under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_crosshairItem), panel, false) as GameObject;
    }

    //创建兵种模块控制面板item
    public GameObject CreateSetModulePanel(Transform panel)
    {
        // Placed under the canvas cached at construction and deactivated before return, so it
        // stays hidden until a caller calls SetActive(true); Instance here is the same object this
        // method runs on.
        GameObject go = GameObject.Instantiate(Resources.Load(prefabPath_SetModulePanel), Instance.m_canvas, false) as GameObject;
        go.SetActive(false);
        return go;
    }

    //创建ui设置面板
    public GameObject CreateSettingPanel(Transform panel)
    {
        // Settings panel under the caller's panel, left active.
        return GameObject.Instantiate(Resources.Load(prefabPath_settingPanel), panel, false) as GameObject;
    }

    // 创建GM面板
    public GameObject CreateGMPanel(Transform panel)
    {
        // GM code panel under the caller's panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_gmcodeItem), panel, false) as GameObject;
    }

    //创建空中支援状态条item
    public void CreateAirplaneItem(Transform panel)
    {
        // Red and blue airplane items, red first; if either prefab fails to load, Instantiate
        // throws.
        GameObject red = Resources.Load(prefabPath_redAirplaneItem) as GameObject;
        GameObject blue = Resources.Load(prefabPath_blueAirplaneItem) as GameObject;
        GameObject.Instantiate(red, panel, false);
        GameObject.Instantiate(blue, panel, false);
    }

    //控制区
    public GameObject CreateControlZone(Transform panel)
    {
        // Control zone widget under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_ControlZone), panel, false) as GameObject;
    }
    // 热量罩效果
    public GameObject CreateOverHeatMask(Transform parent)
    {
        // Over-heat mask under the caller's parent.
        return GameObject.Instantiate(Resources.Load(prefabPath_overHeatMask), parent, false) as GameObject;
    }

    // 功率罩效果
    public GameObject CreateOverPowerMask(Transform parent)
    {
        // Over-power mask under the caller's parent.
        return GameObject.Instantiate(Resources.Load(prefabPath_overPowerMask), parent, false) as GameObject;
    }

    // 速度罩效果
    public GameObject CreateOverSpeedMask(Transform parent)
    {
        // Over-speed mask under the caller's parent.
        return GameObject.Instantiate(Resources.Load(prefabPath_overSpeedMask), parent, false) as GameObject;
    }

    // 血量警告罩效果
    public GameObject CreateHPReduceMask(Transform parent)
    {
        return GameObject.Instantiate(Resources.Load(prefabPath_overSpeedMask), parent, false) as GameObject;
    }

    // 控制仿真舱备用资源岛信息提示
    public GameObject CreateIslandInfoItem(Transform panel)
    {
        // Island info item under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_islandInfoItem), panel, false) as GameObject;
    }

    //遮罩清理
    public GameObject CreateMaskManager(Transform panel)
    {
        // Mask manager item under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_maskManager), panel, false) as GameObject;
    }

    // 警告提示效果
    public GameObject CreateWarningMask(int level)
    {
        // Level 1 gives the both-sides yellow warning and level 2 the single yellow warning, both
        // under panel_0; any other value, such as 0 or 3, creates nothing and returns null, so
        // callers must check the result.
        if (level == 1)
            return GameObject.Instantiate(Resources.Load(prefabPath_both_yellow_warning), panel_0, false) as GameObject;
        if (level == 2)
            return GameObject.Instantiate(Resources.Load(prefabPath_yellow_warning), panel_0, false) as GameObject;
        return null;
    }

    // 红UI遮罩效果
    public GameObject CreateMask()
    {
        // Fixed parent panel_0, like the death, kick-off, big rune and missile creators below.
        return GameObject.Instantiate(Resources.Load(prefabPath_mask), panel_0, false) as GameObject;
    }

    // 模块离线后遮罩效果
    public GameObject CreateModuleOfflineMask(Transform parent)
    {
        // Module offline mask under the caller's parent.
        return GameObject.Instantiate(Resources.Load(prefabPath_moduleofflineMask), parent, false) as GameObject;
    }

    //受击特效
    public GameObject CreateHitEffectMask(Transform parent)
    {
        // Hit effect mask under the caller's parent.
        return GameObject.Instantiate(Resources.Load(prefabPath_HitEffectMask), parent, false) as GameObject;
    }

    // 低生命值遮罩
    public GameObject CreateLowBloodMask(Transform parent)
    {
        // Low blood mask under the caller's parent.
        return GameObject.Instantiate(Resources.Load(prefabPath_lowblood), parent, false) as GameObject;
    }

    // 服务器踢出房间提示
    public GameObject CreateServerKill()
    {
        // Created under panel_0; takes no parent argument.
        return GameObject.Instantiate(Resources.Load(prefabPath_serverKill), panel_0, false) as GameObject;
    }
    //死亡界面
    public GameObject CreateReborn()
    {
        // Logs before instantiating, so the entry is written even if the load then fails.
        Debuger.Log(DebugLogEnum.GAMESERVICE, "creat relive widget ");
        return GameObject.Instantiate(Resources.Load(prefabPath_reborn), panel_0, false) as GameObject;
    }
    public GameObject CreateDeath()
    {
        // Death mask under panel_0.
        return GameObject.Instantiate(Resources.Load(prefabPath_death), panel_0, false) as GameObject;
    }
    public GameObject CreateKickOff()
    {
        // Kick-off mask under panel_0; the judge and server variants above take a caller panel
        // instead.
        return GameObject.Instantiate(Resources.Load(prefabPath_kickoff), panel_0, false) as GameObject;
    }

    // 技能升级提示
    public GameObject CreateSkillUpItem(Transform panel)
    {
        // Skill-up tip under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_skillUpItem), panel, false) as GameObject;
    }

    // 站上补给效果图标
    public GameObject CreateSupplyItem(Transform panel)
    {
        // Supply station icon under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_supplyItem), panel, false) as GameObject;
    }

    // 自身补给效果图标
    public GameObject CreateSupplyHeroItem(Transform panel)
    {
        // Own supply effect icon under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_supplyHeroItem), panel, false) as GameObject;
    }

    //消息中心
    public GameObject CreateMessageCenter(Transform panel)
    {
        // Message center under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_messageCenter), panel, false) as GameObject;
    }

    // 神符 小
    public GameObject CreateSmallRuneItem(Transform panel)
    {
        // Small rune item, placed under a caller-given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_smallRune), panel, false) as GameObject;
    }

    // 神符 大
    public GameObject CreateBigRuneItem()
    {
        // Unlike the small rune, the big rune is always created under panel_0.
        return GameObject.Instantiate(Resources.Load(prefabPath_bigRune), panel_0, false) as GameObject;
    }

    // 飞镖tips
    public GameObject CreateMissleTipItem()
    {
        // Missile tip under panel_0.
        return GameObject.Instantiate(Resources.Load(prefabPath_missileTip), panel_0, false) as GameObject;
    }

    // 飞镖mask
    public GameObject CreateMissleMaskItem()
    {
        // Missile hit mask under panel_0.
        return GameObject.Instantiate(Resources.Load(prefabPath_missileMask), panel_0, false) as GameObject;
    }

    //创建飞镖禁止部署遮罩
    public GameObject CreateMissleBlockMask()
    {
        // Missile block mask under panel_0.
        return GameObject.Instantiate(Resources.Load(prefabPath_missileBlockMask), panel_0, false) as GameObject;
    }

    // 创建插槽Tab项
    public GameObject CreateTabItem(Transform panel)
    {
        // Slot tab item under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_tabItem), panel, false) as GameObject;
    }

    // 创建冰冻效果
    public GameObject CreateFreezeItem(Transform panel)
    {
        // Freeze effect under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_freezeItem), panel, false) as GameObject;
    }

    /// <summary>
    /// 创建杂项
    /// </summary>
    public GameObject CreateSundryItem(Transform panel)
    {
        // Sundry item under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_sundryItem), panel, false) as GameObject;
    }

    /// <summary>
    /// 创建地图item
    /// </summary>
    public GameObject CreateMapItem(Transform panel)
    {
        // One map item per call under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_mapItem), panel, false) as GameObject;
    }

    /// <summary>
    /// 创建地图中间panel
    /// </summary>
    public GameObject CreateMapPanel(Transform panel)
    {
        // Map panel under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_mapPanel), panel, false) as GameObject;
    }

    // 创建战斗中信息提示
    public GameObject CreateBattleMessage(Transform panel)
    {
        // Battle message under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_battleMessage), panel, false) as GameObject;
    }

    //创建金币item
    public GameObject CreateCoinItem(Transform panel)
    {
        // Coin item under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_CoinItem), panel, false) as GameObject;
    }

    //创建兑换item
    public GameObject CreateExchangeItem(Transform panel)
    {
        // Exchange item prefab under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_Exchange), panel, false) as GameObject;
    }

    public GameObject CreateGripperItem(Transform panel)
    {
        // Gripper prefab from the Sapper folder, under the given panel.
        return GameObject.Instantiate(Resources.Load(prefabPath_Gripper), panel, false) as GameObject;
    }

    public GameObject CreateMinerCountItem(Transform panel)
    {
        // Miner count status prefab, also from the Sapper folder.
        return GameObject.Instantiate(Resources.Load(prefabPath_MinerCount), panel, false) as GameObject;
    }

    public GameObject CreateDiskTip(Transform panel)
    {
        // Disk tip, loaded from the Masks folder but parented by the caller.
        return GameObject.Instantiate(Resources.Load(prefabPath_DiskTip), panel, false) as GameObject;
    }

    public GameObject CreateRemoteExchangePanel(Transform panel)
    {
        // Remote exchange panel under the given parent.
        return GameObject.Instantiate(Resources.Load(prefabPath_RemoteExchange), panel, false) as GameObject;
    }

    public GameObject CreateGuardWarningPanel(Transform panel)
    {
        // Guard warning panel under the given parent.
        return GameObject.Instantiate(Resources.Load(prefabPath_GuardWarning), panel, false) as GameObject;
    }

    public GameObject CreateRuneTabPanel(Transform panel)
    {
        // Rune tab panel under the given parent; like the others it throws if the prefab path
        // loads nothing.
        return GameObject.Instantiate(Resources.Load(prefabPath_RuneTab), panel, false) as GameObject;
    }
}
