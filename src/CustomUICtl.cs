using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 一条自定义UI图形数据。operate_type: 1 增加, 2 修改, 3 删除, 5 删除全部。
/// </summary>
public class CustomUIRawData
{
    public string figure_name;
    public byte operate_type;
    public Color color = Color.white;
    public int start_x;
    public int start_y;
}

/// <summary>
/// 自定义UI画布，按图形名管理画在其上的文字图形。
/// </summary>
public class CustomUICtl : MonoBehaviour
{
    private Dictionary<string, GameObject> figures = new Dictionary<string, GameObject>();

    public void DrawCustomUI(CustomUIRawData data, string content)
    {
        GameObject go;
        if (data.operate_type == 5)
        {
            foreach (var f in figures.Values)
                Destroy(f);
            figures.Clear();
            Debuger.Log(DebugLogEnum.GAMESERVICE, "清除全部自定义UI");
            return;
        }
        if (data.operate_type == 3)
        {
            if (figures.TryGetValue(data.figure_name, out go))
            {
                Destroy(go);
                figures.Remove(data.figure_name);
            }
            return;
        }
        if (!figures.TryGetValue(data.figure_name, out go))
        {
            go = new GameObject(data.figure_name);
            go.transform.SetParent(transform, false);
            go.AddComponent<Text>();
            figures[data.figure_name] = go;
        }
        Text t = go.GetComponent<Text>();
        t.text = content;
        t.color = data.color;
        go.transform.localPosition = new Vector3(data.start_x, data.start_y);
    }
}
