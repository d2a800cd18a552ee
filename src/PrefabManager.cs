using UnityEngine;

/// <summary>
/// 加载预设: reads every prefab under Resources/Prefabs once at start, so a later Resources.Load of one
/// returns the loaded template.
/// </summary>
public static class PrefabManager
{
    public static void Load()
    {
        GameObject[] prefabs = Resources.LoadAll<GameObject>("Prefabs/");
        Debuger.Log(DebugLogEnum.GAMESERVICE, "预设加载完毕: " + prefabs.Length);
    }
}
