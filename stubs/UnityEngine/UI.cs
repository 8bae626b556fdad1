// Stand-in for Unity UI (UnityEngine.UI) and Canvas: plain state, no drawing.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        [SerializeField] int m_SortingOrder;
        [SerializeField] string m_SortingLayerName = "Default";
        public Camera worldCamera { get; set; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value; }
        /// <summary>
        /// Does nothing in this stub. In Unity it brings every canvas's pending layout and graphics
        /// up to date at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1;
        [SerializeField] bool m_Interactable = true, m_BlocksRaycasts = true;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public Type type { get; set; }
    }

    public class Selectable : Behaviour
    {
        [SerializeField] bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        /// <summary>
        /// CanvasGroups above it are not consulted here. In Unity a group with interactable turned
        /// off also makes this return false.
        /// </summary>
        public bool IsInteractable() => m_Interactable && isActiveAndEnabled;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        /// <summary>A click, as the EventSystem would send it: only when active and interactable.</summary>
        public bool Press()
        {
            if (!IsInteractable()) return false;
            m_OnClick.Invoke();
            return true;
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public string text { get => m_Text; set => m_Text = value; }
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
        }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        public List<OptionData> options { get => m_Options; set => m_Options = value; }
        /// <summary>The index of the chosen option, kept inside the options list.</summary>
        public int value { get => m_Value; set => m_Value = Mathf.Clamp(value, 0, Math.Max(0, m_Options.Count - 1)); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; }
        public void AddOptions(List<string> options) { foreach (var o in options) m_Options.Add(new OptionData(o)); }
    }

    /// <summary>
    /// A scroll view: the content moves inside the viewport (the ScrollRect's own rect when no viewport is set).
    /// A normalized position is where the view stands over the part of the content that sticks out of it,
    /// 0 = left/bottom edge, 1 = right/top edge.
    /// </summary>
    public class ScrollRect : Behaviour
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        public RectTransform content { get => m_Content; set => m_Content = value; }

        Transform View => m_Viewport != null ? m_Viewport : transform;

        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(0, value); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(1, value); }

        // The content's rect and the view's rect, both in the view's local space.
        void Bounds(out Rect view, out Rect content)
        {
            var v = View;
            view = v is RectTransform vr ? vr.rect : new Rect();
            var r = m_Content.rect;
            Vector3 a = v.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.xMin, r.yMin)));
            Vector3 b = v.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.xMax, r.yMax)));
            content = new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
        }

        float GetNormalized(int axis)
        {
            if (m_Content == null) return 0;
            Bounds(out var view, out var content);
            float viewMin = view.min[axis], contentMin = content.min[axis];
            float spare = content.size[axis] - view.size[axis];
            if (spare <= 0) return viewMin > contentMin ? 1 : 0;
            return (viewMin - contentMin) / spare;
        }

        void SetNormalized(int axis, float value)
        {
            if (m_Content == null) return;
            Bounds(out var view, out var content);
            float spare = content.size[axis] - view.size[axis];
            float wantedMin = view.min[axis] - value * spare;
            var shift = Vector3.zero;
            shift[axis] = wantedMin - content.min[axis];
            m_Content.position += View.TransformVector(shift);
        }
    }

    /// <summary>A text or image shadow effect: only its colour is kept.</summary>
    public class Shadow : Behaviour
    {
        [SerializeField] Color m_EffectColor = new Color(0, 0, 0, 0.5f);
        public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
    }

    public class Outline : Shadow { }

    /// <summary>Layout is never computed here: a rebuild changes nothing.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
