/*
 * Swaps a supply-mode button's sprite between light and dark variants as the pointer enters and
 * leaves it. A buttonid of 0 uses the left sprite set and any other value uses the right set. A
 * button that is showing the selected sprite is left unchanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonControl : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	public int buttonid;

	private Image image;

	void Start()
	{
		image = GetComponent<Image>();
	}

	// 指向时高亮
	public void OnPointerEnter(PointerEventData eventData)
	{
		if (image.sprite == SpriteManager.Get("supply_mode_select"))
			return;
		if (buttonid == 0)
		{
			image.sprite = SpriteManager.Get("supply_leftmode_light");
		}
		else
		{
			image.sprite = SpriteManager.Get("supply_rightmode_light");
		}
	}

	// 指向结束不高亮
	public void OnPointerExit(PointerEventData eventData)
	{
		if (image.sprite == SpriteManager.Get("supply_mode_select"))
			return;
		if (buttonid == 0)
		{
			image.sprite = SpriteManager.Get("supply_leftmode_dark");
		}
		else
		{
			image.sprite = SpriteManager.Get("supply_rightmode_dark");
		}
	}
}
