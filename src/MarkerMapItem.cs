/*
 * Defines the marker kinds and the map marker view. SetIcon picks a sprite by kind and clears the
 * letter; afterwards SetIconText can put a custom letter on the marker and SetPositionText shows
 * the coordinates.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 地图标记的种类; MapClickInfoNotify.mode 以 byte 传送.
/// </summary>
public enum MarkMapMode
{
    Flag = 0,
    A = 1,
    B = 2,
    I = 3,
    Other = 4,
}

/// <summary>
/// 右键地图放下的标记点: 图标, 自定义字母和地图坐标.
/// </summary>
public class MarkerMapItem : MonoBehaviour
{
    public Image icon;
    public Text iconText;
    public Text positionText;

    public void SetIcon(MarkMapMode mode)
    {
        switch (mode)
        {
            case MarkMapMode.A: icon.sprite = SpriteManager.Get("ic_fpv_signal_attack"); break;
            case MarkMapMode.B: icon.sprite = SpriteManager.Get("ic_fpv_signal_defense"); break;
            case MarkMapMode.I: icon.sprite = SpriteManager.Get("ic_fpv_signal_warning"); break;
            case MarkMapMode.Other: icon.sprite = SpriteManager.Get("ic_fpv_map_cursor_custom"); break;
            // Flag and any undefined value, such as a byte outside 0 to 4 from the network, use
            // the select sprite.
            default: icon.sprite = SpriteManager.Get("ic_fpv_select"); break;
        }
        // Because the letter is cleared here, SetIconText must be called after SetIcon, not
        // before.
        iconText.text = "";
    }

    public void SetIconText(string text)
    {
        iconText.text = text;
    }

    public void SetPositionText(string text)
    {
        positionText.text = text;
    }
}
