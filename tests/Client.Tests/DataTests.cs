/*
 * Checks how server data reaches the shared ClientDataManager and the widgets that read it. The
 * cases are a JSON sync merging into the own robot's record, a performance notify whose Base64
 * text is read back through rdata, and resurgence lines worded by team. Each test parents its
 * objects under one root, which Dispose destroys, and starts as logged-in robot 3.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestLoop;

[CollectionDefinition("Data", DisableParallelization = true)]
public class DataCollection { }

[Collection("Data")]
public class DataTests : System.IDisposable
{
    private readonly ClientDataManager m_data = ClientDataManager.Instance;
    private readonly GameObject m_root = new GameObject("DataTests");

    public DataTests()
    {
        m_data.robotID = 3;
        m_data.LoginStatus = 1;
    }

    public void Dispose()
    {
        PlayerLoop.DestroyNow(m_root);
        m_data.LoginStatus = 0;
    }

    /// <summary>
    /// Every object goes under m_root, so one destroy in Dispose removes them all.
    /// </summary>
    private T Add<T>(string name) where T : Component
    {
        var g = new GameObject(name);
        g.transform.SetParent(m_root.transform, false);
        return g.AddComponent<T>();
    }

    /// <summary>
    /// Gives the dropdown a caption Text for its selected option.
    /// </summary>
    private Dropdown MakeDropdown(string name)
    {
        Dropdown dp = Add<Dropdown>(name);
        dp.captionText = Add<Text>(name + "Label");
        return dp;
    }

    [Fact]
    public void SyncJsonFillsOwnRobotInPlace()
    {
        // The item labelled 血量优先 is expected to turn non-interactive while the own robot's curHP
        // is 0, and interactive again at 150.
        var item = Add<Toggle>("Item").gameObject.AddComponent<DropDownItem>();
        item.label = Add<Text>("Label");
        item.label.text = "血量优先";
        // Kept to prove that the sync updates the existing rdata object rather than replacing it.
        var before = m_data.rdata;
        _ = UINetManager.Instance; // registers the sync handler on MainLoop
        Post(ProtoDef.ClientDataSync, "{\"robotsData\":{\"3\":{\"curHP\":0,\"fixHP\":200}}}");
        Frames(2);
        Assert.False(item.GetComponent<Toggle>().interactable);

        // A later sync naming only curHP keeps the other fields and the same object.
        Post(ProtoDef.ClientDataSync, "{\"robotsData\":{\"3\":{\"curHP\":150}}}");
        Frames(1);
        Assert.True(item.GetComponent<Toggle>().interactable);
        Assert.Same(before, m_data.rdata);
        Assert.Equal(200, m_data.robotsData[3].fixHP);
    }

    [Fact]
    public void PerformanceNotifyIsReadBackThroughRdata()
    {
        m_data.robotsData[3].robotType = 1;
        m_data.GameProgressStatus = 1;
        var panel = Add<SettingPanel_Performance>("Performance");
        panel.Chassis = MakeDropdown("ChassisOp");
        panel.Shoot1 = MakeDropdown("Shoot1Op");
        panel.Shoot2 = MakeDropdown("Shoot2Op");
        panel.ChassisText = Add<Text>("ChassisText");
        panel.Shoot1Text = Add<Text>("Shoot1Text");
        panel.Shoot2Text = Add<Text>("Shoot2Text");
        Frames(1);

        // As the server sends them: Base64 of GB2312 text (功率优先, 弹速优先, 初始设置).
        var notify = new S2C_性能体系_Notify_数据 { clientid = 3, data = new[] { "uabCytPFz8g=", "ta/L2dPFz8g=", "s/XKvMno1sM=" }
            .Select(s => new Proto.PerformanceTypeData { 性能类型 = s }).ToArray() };
        Post(ProtoDef.S2C_性能体系_Notify_数据, notify);
        Frames(1);

        // Both dropdowns land on index 2 from the sent strings, and rdata keeps the Base64 text as
        // it arrived.
        Assert.Equal(2, panel.Chassis.value);
        Assert.Equal(2, panel.Shoot1.value);
        Assert.Equal("功率优先", UserIDConvertor.GetGB2312FromBase64(m_data.rdata.performance.data[0].性能类型));
    }

    [Fact]
    public void ResurgenceMessageSaysWhoseRobotByTeamOfId()
    {
        var box = new GameObject("BattleMessage");
        box.transform.SetParent(m_root.transform, false);
        box.AddComponent<CanvasGroup>();
        box.AddComponent<VerticalLayoutGroup>();
        var template = new GameObject("TemplateTextBattleMessageItem");
        template.transform.SetParent(box.transform, false);
        template.AddComponent<Text>();
        template.AddComponent<Outline>();
        box.AddComponent<BattleMessage>();
        // The client is robot 103, so robot 105 shares its team and robot 5 does not. Both lines
        // show the robot's number within its team, 5.
        m_data.robotID = 103;
        Frames(1);

        Post(ProtoDef.RobotResurgenceNotify, new RobotResurgenceNotify { robotId = 105 });
        Post(ProtoDef.RobotResurgenceNotify, new RobotResurgenceNotify { robotId = 5 });
        Frames(1);

        // The template's Text is left out, so only the lines BattleMessage made are compared.
        var lines = box.GetComponentsInChildren<Text>().Where(t => t.gameObject != template).Select(t => t.text).ToList();
        Assert.Equal(new[] { "我方5号机器人已复活", "敌方5号机器人已复活" }, lines);
    }
}
