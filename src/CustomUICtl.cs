/*
 * Holds drawing commands for a custom UI canvas. DrawCustomUI acts only on operate_type 5,
 * destroying every child shape and logging; it ignores the content text and all other types.
 */
using UnityEngine;

/// <summary>
/// 自定义UI图形数据。operate_type: 5 删除全部。
/// </summary>
public class CustomUIRawData
{
    public byte operate_type;
}

/// <summary>
/// 自定义UI画布，画在其上的图形是它的子物体。
/// </summary>
public class CustomUICtl : MonoBehaviour
{
    public void DrawCustomUI(CustomUIRawData data, string content)
    {
        if (data.operate_type == 5)
        {
            foreach (Transform f in transform)
                Destroy(f.gameObject);
            Debuger.Log(DebugLogEnum.GAMESERVICE, "清除全部自定义UI");
        }
    }
}
