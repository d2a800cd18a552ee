// Stand-in of the engine API: UI components, pointer events and UnityEvent. Nothing is drawn; the
// player prints what these components hold.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public abstract class UnityEventBase { }
    /// <summary>
    /// Only listeners added with AddListener are called; unlike Unity's UnityEvent, this stub has
    /// no persistent (serialized) listeners and no RemoveListener or RemoveAllListeners.
    /// </summary>
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => m_calls.Add(call);
        public void Invoke() { foreach (var c in m_calls.ToList()) c(); }
    }
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => m_calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var c in m_calls.ToList()) c(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button;
        internal PointerEventData() { }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
        public bool IsActive() => isActiveAndEnabled;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
    }

    public class Image : Graphic
    {
        float m_fill = 1;
        public Sprite sprite { get; set; }
        public float fillAmount { get => m_fill; set => m_fill = Math.Clamp(value, 0, 1); }
        public void SetNativeSize()
        {
            if (sprite != null) rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>Off when it or an enabled CanvasGroup above it is not interactable.</summary>
        public bool IsInteractable() => interactable &&
            PlayerLoop.Chain(gameObject).SelectMany(g => g.GetComponents<CanvasGroup>()).All(c => !c.enabled || c.interactable);
        internal bool Clickable(PointerEventData e) => e.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable();
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();
        public void OnPointerClick(PointerEventData eventData)
        {
            if (Clickable(eventData)) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        bool m_on;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        public bool isOn
        {
            get => m_on;
            set { if (value != m_on) { m_on = value; onValueChanged.Invoke(value); } }
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            if (Clickable(eventData)) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        float m_value;
        public float minValue = 0, maxValue = 1;
        public bool wholeNumbers;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        public float value
        {
            get => m_value;
            set
            {
                float v = Math.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = MathF.Round(v);
                if (v == m_value) return;
                m_value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    /// <summary>
    /// Clicking it opens "Dropdown List", a copy of the template (kept inactive under the dropdown):
    /// the template's first Toggle is copied once per option as "Item i: text" with the option in its
    /// first Text; clicking an item picks that option and closes the list.
    /// </summary>
    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        List<OptionData> m_options = new List<OptionData>();
        int m_value;
        GameObject m_list;
        readonly List<Toggle> m_items = new List<Toggle>();
        public RectTransform template;
        public Text captionText;
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public List<OptionData> options { get => m_options; set { m_options = value; RefreshShownValue(); } }
        public int value { get => m_value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);
        public void ClearOptions()
        {
            m_options.Clear();
            m_value = 0;
            RefreshShownValue();
        }
        public void AddOptions(List<OptionData> options)
        {
            m_options.AddRange(options);
            RefreshShownValue();
        }

        void Set(int v, bool notify)
        {
            if (v == m_value || m_options.Count == 0) return;
            m_value = Math.Clamp(v, 0, m_options.Count - 1);
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(m_value);
        }

        void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_options.Count > 0 ? m_options[Math.Clamp(m_value, 0, m_options.Count - 1)].text ?? "" : "";
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!Clickable(eventData) || m_list != null || template == null) return;
            m_list = Instantiate(template.gameObject, transform, false);
            m_list.name = "Dropdown List";
            var proto = m_list.GetComponentInChildren<Toggle>(true);
            for (int i = 0; i < m_options.Count; i++)
            {
                var item = Instantiate(proto.gameObject, proto.transform.parent, false);
                item.name = "Item " + i + ": " + m_options[i].text;
                item.GetComponentInChildren<Text>(true).text = m_options[i].text;
                var toggle = item.GetComponent<Toggle>();
                toggle.isOn = i == m_value;
                int k = i;
                // The list is destroyed at once when an item is picked and no blocker is made, so
                // it closes only by picking an item; Unity fades the list out before destroying it
                // and also closes it on a click outside.
                toggle.onValueChanged.AddListener(_ => { value = k; Destroy(m_list); m_list = null; m_items.Clear(); });
                m_items.Add(toggle);
            }
            proto.gameObject.SetActive(false);
            m_list.SetActive(true);
        }

        internal Toggle Item(int index) => index < m_items.Count ? m_items[index] : null;
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
    }

    public class VerticalLayoutGroup : MonoBehaviour { }

    public static class LayoutRebuilder
    {
        /// <summary>Nothing is laid out on screen here, so there is nothing to rebuild.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
