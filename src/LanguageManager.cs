/*
 * Reads the language file once, on first use of Instance, through ConfigManager.ReadPairs split on
 * '='. It logs the entry count and serves every lookup from that dictionary for the rest of the
 * run.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// 多语言文本: StreamingAssets/Config/Language.txt, "key=text" lines. An unknown key is returned as is.
/// </summary>
public class LanguageManager
{
    private static LanguageManager m_Ins;
    private Dictionary<string, string> m_strings;

    public static LanguageManager Instance
    {
        get
        {
            if (m_Ins == null)
            {
                m_Ins = new LanguageManager();
            }
            return m_Ins;
        }
    }

    LanguageManager()
    {
        m_strings = ConfigManager.ReadPairs(Path.Combine(Application.streamingAssetsPath, "Config/Language.txt"), '=');
        Debuger.Log(DebugLogEnum.GAMESERVICE, "语言文本条数 " + m_strings.Count);
    }

    public static string GetString(string key)
    {
        string text;
        // GetString is static but goes through Instance, so the first lookup is what triggers
        // loading.
        return Instance.m_strings.TryGetValue(key, out text) ? text : key;
    }
}
