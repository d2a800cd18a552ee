/*
 * SpriteManager loads every SpriteAtlas under Resources/Atlases during Awake and indexes all their
 * sprites by name in one dictionary, served through the static Get methods. Instance is set in
 * Awake, so calling Get before that, or with no SpriteManager in the scene, dereferences null and
 * throws. DontDestroyOnLoad keeps the component and its dictionary alive across scene loads.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using Object = UnityEngine.Object;
/// <summary>
/// 管理精灵图片的类，读取所有精灵图片，加载到内存中
/// 使用时调用SpriteManager.Get("spritename");即可获取
/// </summary>
public class SpriteManager : MonoBehaviour
{
    Dictionary<string, Sprite> m_spritesDic = new Dictionary<string, Sprite>();
    private SpriteAtlas[] atlaseArray;
    /// <summary>
    /// 精灵管理器单例类
    /// </summary>
    public static SpriteManager Instance { get; private set; }

    void Awake()
    {
        // Instance is assigned unconditionally, so a later SpriteManager's Awake replaces it and
        // loads the atlases again into its own dictionary.
        Instance = this;
        Init();
        DontDestroyOnLoad(this);
    }


    void Start()
    {
        Debug.Log("精灵管理器初始化完毕");
    }

    //初始化精灵管理器
    public void Init()
    {
        atlaseArray = Resources.LoadAll<SpriteAtlas>("Atlases/");//获取精灵图片文件
        for (int i = 0; i < atlaseArray.Length; i++)//遍历每张精灵图片
        {
            if (atlaseArray[i] == null)
            {
                continue;
            }
            AddSprite(atlaseArray[i]);//添加精灵图片
        }
    }

    //添加精灵图片精灵
    void AddSprite(SpriteAtlas atlas)
    {
        // The array is sized to spriteCount so GetSprites fills one entry per sprite in the atlas.
        var spritesInTheTex = new Sprite[atlas.spriteCount];
        atlas.GetSprites(spritesInTheTex);

        for (int i = 0; i < spritesInTheTex.Length; i++)
        {
            if (spritesInTheTex[i] == null)
            {
                continue;
            }
            AddSpriteInDic(spritesInTheTex[i].name, spritesInTheTex[i]);
        }
    }
    //将精灵存到字典
    void AddSpriteInDic(string spritName, Sprite sp)
    {
        // Sprites returned by SpriteAtlas.GetSprites are clones named with a "(Clone)" suffix, so
        // "icon_a(Clone)" is stored as "icon_a". The index > 0 test leaves a name that starts with
        // "(Clone)" unchanged.
        int index = spritName.IndexOf("(Clone)");
        if (index > 0)
        {
            spritName = spritName.Substring(0, index);
        }

        // The first sprite stored under a name wins, even across atlases; later duplicates are
        // logged and skipped.
        if (m_spritesDic.ContainsKey(spritName))
        {
            Debug.LogError(string.Format("精灵名 {0} 有重复", spritName));
            return;
        }
        m_spritesDic.Add(spritName, sp);
    }

    Sprite GetSprite(string spriteName)
    {
        if (spriteName == null)
        {
            return null;
        }
        if (spriteName == string.Empty)
        {
            return null;
        }
        // Unknown, null and empty names all return null instead of throwing.
        if (!m_spritesDic.ContainsKey(spriteName))
        {
            return null;
        }
        return m_spritesDic[spriteName];
    }

    public static Sprite Get(string spriteName)
    {
        return Instance.GetSprite(spriteName);
    }

    /// <summary>
    /// The name is formatted first; for example, Get("hero_{0}", 3) looks up "hero_3". A call with
    /// only a name binds to the overload above.
    /// </summary>
    public static Sprite Get(string spriteName, params object[] args)
    {
        return Instance.GetSprite(string.Format(spriteName, args));
    }
}
