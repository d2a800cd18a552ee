// The engine's player (stand-in): the scene the engine would load, built in code.
using UnityEngine;

public static class Scene
{
    /// <summary>The roots with their components; Awake runs on all once every field is set.</summary>
    public static void Build()
    {
        var camera = Root("Main Camera");
        var cam = camera.AddComponent<Camera>();
        camera.AddComponent<RmRecorder>().targetCamera = cam;
        camera.AddComponent<RMVideoRecoder>();
        var gm = Root("GameManager");
        // GameManager.bReadUserInput is set in the scene; RM_READ_USER_INPUT=0 turns it off.
        gm.AddComponent<GameManager>().bReadUserInput = System.Environment.GetEnvironmentVariable("RM_READ_USER_INPUT") != "0";
        gm.AddComponent<ClientManager>();
        gm.AddComponent<SpriteManager>();
        gm.AddComponent<MessageListener>();
        gm.AddComponent<MapManager>();
        gm.AddComponent<RobotInput>();
        var canvas = Root("Canvas");
        foreach (var name in new[] { "BattlePanel", "Panel_0", "Panel_1", "Panel_2", "CustomUICanvas" })
            new GameObject(name).transform.SetParent(canvas.transform, false);
        canvas.transform.Find("CustomUICanvas").gameObject.AddComponent<CustomUICtl>();
        // BattlePanel's GameProgressWidgets makes the settings panel, and the HUD once logged in.
        canvas.transform.Find("BattlePanel").gameObject.AddComponent<GameProgressWidgets>();
        foreach (var root in new[] { camera, gm, canvas }) root.SetActive(true);
    }

    static GameObject Root(string name)
    {
        var g = new GameObject(name);
        g.SetActive(false);
        return g;
    }
}
