// Stand-in for Unity's UI components: Graphic, Image, masks, Selectable/Navigation, Button, Scrollbar, ScrollRect and GraphicRaycaster.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public bool IsActive() => isActiveAndEnabled;
    }

    public abstract class BaseRaycaster : UIBehaviour { }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        public Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas { get { for (var t = transform; (object)t != null; t = t.m_Parent) { var c = t.m_GameObject.GetComponent<Canvas>(); if (c != null && c.enabled) return c; } return null; } }
    }

    public class Image : Graphic, ILayoutElement
    {
        /// <summary>
        /// Only Simple exists in this stub, while Unity's Image.Type also has Sliced, Tiled and
        /// Filled.
        /// </summary>
        public enum Type { Simple }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private float m_PixelsPerUnitMultiplier = 1f;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
        public float pixelsPerUnitMultiplier { get => m_PixelsPerUnitMultiplier; set => m_PixelsPerUnitMultiplier = Math.Max(0.01f, value); }

        public float minWidth => 0;
        public float preferredWidth => m_Sprite == null ? 0 : m_Sprite.rect.width;
        public float flexibleWidth => -1;
        public float minHeight => 0;
        public float preferredHeight => m_Sprite == null ? 0 : m_Sprite.rect.height;
        public float flexibleHeight => -1;
        public int layoutPriority => 0;
    }

    /// <summary>
    /// This stub's Mask is empty and clips nothing, whereas Unity's Mask hides child graphics
    /// outside the shape of its own graphic.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour { }

    /// <summary>
    /// Empty here, so children are not clipped, unlike Unity's RectMask2D, which clips them to its
    /// RectTransform.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour { }

    [Serializable]
    public struct Navigation
    {
        /// <summary>
        /// Unity's Navigation.Mode also has Horizontal = 1 and Vertical = 2, which this stub leaves
        /// out.
        /// </summary>
        [Flags] public enum Mode { None = 0, Automatic = 3, Explicit = 4 }
        [SerializeField] private Mode m_Mode;
        [SerializeField] private Selectable m_SelectOnUp, m_SelectOnDown, m_SelectOnLeft, m_SelectOnRight;
        public Mode mode { get => m_Mode; set => m_Mode = value; }
        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
        public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
        public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }
        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private bool m_Interactable = true;
        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        public bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // This loop checks every enabled CanvasGroup up to the root, while Unity stops
            // climbing at a group that has ignoreParentGroups set.
            for (var t = transform; (object)t != null; t = t.m_Parent)
            {
                var g = t.m_GameObject.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable) return false;
            }
            return true;
        }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); set => m_OnClick = value; }
        public void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) onClick.Invoke(); }
    }

    public class Scrollbar : Selectable, IScrollHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        [SerializeField] private Direction m_Direction;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();
        public Direction direction { get => m_Direction; set => m_Direction = value; }
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
        public ScrollEvent onValueChanged => m_OnValueChanged ?? (m_OnValueChanged = new ScrollEvent());
        public float value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);
        private void Set(float input, bool notify)
        {
            float old = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (notify && old != m_Value) onValueChanged.Invoke(m_Value);
        }
        public void OnScroll(PointerEventData eventData)
        {
            bool vertical = m_Direction == Direction.BottomToTop || m_Direction == Direction.TopToBottom;
            float d = vertical ? eventData.scrollDelta.y : eventData.scrollDelta.x;
            bool reversed = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            if (d != 0 && IsActive() && IsInteractable()) value = value + (reversed ? -d : d) * Math.Max(0.05f, m_Size) * 0.5f;
        }
    }

    // Scrolls vertically (and horizontally unless turned off), kept within its content; a vertical scrollbar follows it.
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content, m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        private Scrollbar m_HookedV;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set { m_VerticalScrollbar = value; Hook(); } }
        public ScrollRectEvent onValueChanged => m_OnValueChanged ?? (m_OnValueChanged = new ScrollRectEvent());
        public RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        private void Hook()
        {
            if (m_HookedV == m_VerticalScrollbar) return;
            m_HookedV?.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            m_HookedV = m_VerticalScrollbar;
            m_HookedV?.onValueChanged.AddListener(SetVerticalNormalizedPosition);
        }
        private void SetVerticalNormalizedPosition(float v) => SetNormalizedPosition(v, 1);
        internal override void EngineEnable() => Hook();
        internal override void EngineLateUpdate() { Hook(); UpdateScrollbars(); }

        // View and content bounds in the view's space; content made at least as large as the view, around its pivot.
        private void GetBounds(out Bounds view, out Bounds content)
        {
            var vr = viewRect.rect;
            view = new Bounds(vr.center, vr.size);
            if (m_Content == null) { content = default; return; }
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            var v = viewRect;
            var mn = v.InverseTransformPoint(corners[0]); var mx = mn;
            for (int i = 1; i < 4; i++) { var p = v.InverseTransformPoint(corners[i]); mn = Vector3.Min(mn, p); mx = Vector3.Max(mx, p); }
            content = new Bounds(); content.SetMinMax(mn, mx);
            var size = content.size; var centre = content.center; var pivot = m_Content.pivot;
            for (int a = 0; a < 2; a++)
            {
                float excess = view.size[a] - size[a];
                if (excess > 0) { centre[a] -= excess * (pivot[a] - 0.5f); size[a] = view.size[a]; }
            }
            content = new Bounds(centre, size);
        }

        public Vector2 normalizedPosition => new Vector2(GetNormalizedPosition(0), GetNormalizedPosition(1));

        private float GetNormalizedPosition(int axis)
        {
            GetBounds(out var view, out var content);
            if (content.size[axis] <= view.size[axis] + 0.001f) return view.min[axis] > content.min[axis] + 0.001f ? 1 : 0;
            return (view.min[axis] - content.min[axis]) / (content.size[axis] - view.size[axis]);
        }
        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            GetBounds(out var view, out var content);
            float hidden = content.size[axis] - view.size[axis];
            float targetMin = view.min[axis] - value * hidden;
            float delta = targetMin - content.min[axis];
            if (Math.Abs(delta) < 0.01f) return;
            var ap = m_Content.anchoredPosition; ap[axis] += delta;
            m_Content.anchoredPosition = ap;
            onValueChanged.Invoke(normalizedPosition);
        }

        /// <summary>
        /// This stub has no drag, no inertia and no scroll sensitivity, and it always clamps the
        /// content right after each wheel step, while Unity's default movement type is elastic.
        /// </summary>
        public void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            var delta = data.scrollDelta;
            delta.y *= -1;
            if (!m_Horizontal) { if (Math.Abs(delta.x) > Math.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            m_Content.anchoredPosition += delta;
            Clamp();
            onValueChanged.Invoke(normalizedPosition);
            UpdateScrollbars();
        }

        private void Clamp()
        {
            GetBounds(out var view, out var content);
            var ap = m_Content.anchoredPosition;
            for (int a = m_Horizontal ? 0 : 1; a < 2; a++)
            {
                float maxOffset = view.max[a] - content.max[a], minOffset = view.min[a] - content.min[a];
                if (minOffset < -0.001f) ap[a] += minOffset; else if (maxOffset > 0.001f) ap[a] += maxOffset;
            }
            m_Content.anchoredPosition = ap;
        }

        private void UpdateScrollbars()
        {
            if (m_Content == null || m_VerticalScrollbar == null) return;
            GetBounds(out var view, out var content);
            m_VerticalScrollbar.size = content.size.y > 0 ? Mathf.Clamp01(view.size.y / content.size.y) : 1;
            m_VerticalScrollbar.value = GetNormalizedPosition(1);
        }
    }

    /// <summary>
    /// Empty in this stub, so it finds no hits, whereas Unity's GraphicRaycaster raycasts against
    /// the Graphics on its Canvas.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster { }
}
