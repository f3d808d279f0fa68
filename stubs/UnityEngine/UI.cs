// Stand-in for Unity's UI components: Graphic, Image, RawImage, masks, Selectable/Navigation, Button, Toggle, Scrollbar, ScrollRect, GraphicRaycaster, CanvasScaler.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => this == null;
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
        [SerializeField] private Material m_Material;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material material { get => m_Material; set => m_Material = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas { get { for (var t = transform; (object)t != null; t = t.m_Parent) { var c = t.m_GameObject.GetComponent<Canvas>(); if (c != null && c.enabled) return c; } return null; } }
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();
        public int depth => -1;
        public virtual Texture mainTexture => null;
        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetLayoutDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => true;
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] private bool m_Maskable = true;
        public bool maskable { get => m_Maskable; set => m_Maskable = value; }
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_FillClockwise = true;
        [SerializeField] private int m_FillOrigin;
        [SerializeField] private float m_PixelsPerUnitMultiplier = 1f;
        [SerializeField] private bool m_UseSpriteMesh;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set => m_OverrideSprite = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
        public bool fillCenter { get => m_FillCenter; set => m_FillCenter = value; }
        public FillMethod fillMethod { get => m_FillMethod; set => m_FillMethod = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool fillClockwise { get => m_FillClockwise; set => m_FillClockwise = value; }
        public int fillOrigin { get => m_FillOrigin; set => m_FillOrigin = value; }
        public float pixelsPerUnitMultiplier { get => m_PixelsPerUnitMultiplier; set => m_PixelsPerUnitMultiplier = Math.Max(0.01f, value); }
        public bool useSpriteMesh { get => m_UseSpriteMesh; set => m_UseSpriteMesh = value; }
        public float alphaHitTestMinimumThreshold { get; set; }
        public override Texture mainTexture => overrideSprite?.texture;
        public bool hasBorder => overrideSprite != null && overrideSprite.border.sqrMagnitudeOrZero() > 0;
        public override void SetNativeSize() { if (overrideSprite != null) rectTransform.sizeDelta = overrideSprite.rect.size; }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float preferredWidth => overrideSprite == null ? 0 : overrideSprite.rect.width;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float preferredHeight => overrideSprite == null ? 0 : overrideSprite.rect.height;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
    }

    internal static class VectorExt { public static float sqrMagnitudeOrZero(this Vector4 v) => v.x * v.x + v.y * v.y + v.z * v.z + v.w * v.w; }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0, 0, 1, 1);
        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
        public override Texture mainTexture => m_Texture;
        public override void SetNativeSize() { if (m_Texture != null) rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        [SerializeField] private bool m_ShowMaskGraphic = true;
        public bool showMaskGraphic { get => m_ShowMaskGraphic; set => m_ShowMaskGraphic = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        [SerializeField] private Vector4 m_Padding;
        public Vector4 padding { get => m_Padding; set => m_Padding = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    [Serializable]
    public struct Navigation : IEquatable<Navigation>
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        [SerializeField] private Mode m_Mode;
        [SerializeField] private bool m_WrapAround;
        [SerializeField] private Selectable m_SelectOnUp, m_SelectOnDown, m_SelectOnLeft, m_SelectOnRight;
        public Mode mode { get => m_Mode; set => m_Mode = value; }
        public bool wrapAround { get => m_WrapAround; set => m_WrapAround = value; }
        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
        public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
        public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }
        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
        public bool Equals(Navigation o) => m_Mode == o.m_Mode && m_WrapAround == o.m_WrapAround && m_SelectOnUp == o.m_SelectOnUp && m_SelectOnDown == o.m_SelectOnDown && m_SelectOnLeft == o.m_SelectOnLeft && m_SelectOnRight == o.m_SelectOnRight;
        public override bool Equals(object o) => o is Navigation n && Equals(n);
        public override int GetHashCode() => (int)m_Mode;
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f), selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1, fadeDuration = 0.1f };
    }

    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        internal bool IsPointerInside { get; private set; }
        internal bool IsSelected => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;

        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; (object)t != null; t = t.m_Parent)
            {
                var g = t.m_GameObject.GetComponent<CanvasGroup>();
                if (g != null && g.enabled) { if (!g.interactable) return false; if (g.ignoreParentGroups) break; }
            }
            return true;
        }
        public virtual void Select() { if (EventSystem.current != null && !EventSystem.current.alreadySelecting) EventSystem.current.SetSelectedGameObject(gameObject); }
        public virtual void OnPointerEnter(PointerEventData eventData) => IsPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => IsPointerInside = false;
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        public Selectable FindSelectableOnLeft() => m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnLeft : null;
        public Selectable FindSelectableOnRight() => m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnRight : null;
        public Selectable FindSelectableOnUp() => m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnUp : null;
        public Selectable FindSelectableOnDown() => m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnDown : null;
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); set => m_OnClick = value; }
        private void Press() { if (IsActive() && IsInteractable()) onClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }
        internal readonly List<Toggle> m_Toggles = new List<Toggle>();
        internal void NotifyToggleOn(Toggle t) { foreach (var o in m_Toggles.ToArray()) if (o != t && o != null) o.isOn = false; }
        public void SetAllTogglesOff() { foreach (var o in m_Toggles.ToArray()) if (o != null) o.isOn = false; }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group { get => m_Group; set { m_Group?.m_Toggles.Remove(this); m_Group = value; m_Group?.m_Toggles.Add(this); } }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (value && m_Group != null) m_Group.NotifyToggleOn(this);
            if (graphic != null) graphic.enabled = value;
            if (notify) onValueChanged.Invoke(value);
        }
        internal override void EngineAwake() { if (m_Group != null && !m_Group.m_Toggles.Contains(this)) m_Group.m_Toggles.Add(this); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }

    public class Scrollbar : Selectable, IScrollHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;
        [SerializeField] private int m_NumberOfSteps;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();
        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get => m_Direction; set { m_Direction = value; UpdateVisuals(); } }
        public float size { get => m_Size; set { m_Size = Mathf.Clamp01(value); UpdateVisuals(); } }
        public int numberOfSteps { get => m_NumberOfSteps; set => m_NumberOfSteps = value; }
        public ScrollEvent onValueChanged { get => m_OnValueChanged ?? (m_OnValueChanged = new ScrollEvent()); set => m_OnValueChanged = value; }
        public float value
        {
            get { float v = m_Value; if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1); return v; }
            set => Set(value, true);
        }
        public void SetValueWithoutNotify(float input) => Set(input, false);
        private void Set(float input, bool notify)
        {
            float old = m_Value;
            m_Value = Mathf.Clamp01(input);
            UpdateVisuals();
            if (notify && old != m_Value) onValueChanged.Invoke(value);
        }
        private bool Reversed => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
        private int Axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
        private void UpdateVisuals()
        {
            if (m_HandleRect == null) return;
            float move = value * (1 - m_Size);
            Vector2 min = Vector2.zero, max = Vector2.one;
            if (Reversed) { min[Axis] = 1 - move - m_Size; max[Axis] = 1 - move; }
            else { min[Axis] = move; max[Axis] = move + m_Size; }
            m_HandleRect.anchorMin = min; m_HandleRect.anchorMax = max;
        }
        public virtual void OnScroll(PointerEventData eventData)
        {
            float d = Axis == 1 ? eventData.scrollDelta.y : eventData.scrollDelta.x;
            if (d != 0 && IsActive() && IsInteractable()) value = value + (Reversed ? -d : d) * Math.Max(0.05f, m_Size) * 0.5f;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content, m_Viewport;
        [SerializeField] private bool m_Horizontal = true, m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private Scrollbar m_HorizontalScrollbar, m_VerticalScrollbar;
        [SerializeField] private ScrollbarVisibility m_HorizontalScrollbarVisibility, m_VerticalScrollbarVisibility;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        private Scrollbar m_HookedV, m_HookedH;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public Scrollbar horizontalScrollbar { get => m_HorizontalScrollbar; set { m_HorizontalScrollbar = value; Hook(); } }
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set { m_VerticalScrollbar = value; Hook(); } }
        public ScrollbarVisibility horizontalScrollbarVisibility { get => m_HorizontalScrollbarVisibility; set => m_HorizontalScrollbarVisibility = value; }
        public ScrollbarVisibility verticalScrollbarVisibility { get => m_VerticalScrollbarVisibility; set => m_VerticalScrollbarVisibility = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged ?? (m_OnValueChanged = new ScrollRectEvent()); set => m_OnValueChanged = value; }
        public Vector2 velocity { get; set; }
        public void StopMovement() => velocity = Vector2.zero;
        public RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        private void Hook()
        {
            if (m_HookedV != m_VerticalScrollbar) { m_HookedV?.onValueChanged.RemoveListener(SetVerticalNormalizedPosition); m_HookedV = m_VerticalScrollbar; m_HookedV?.onValueChanged.AddListener(SetVerticalNormalizedPosition); }
            if (m_HookedH != m_HorizontalScrollbar) { m_HookedH?.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition); m_HookedH = m_HorizontalScrollbar; m_HookedH?.onValueChanged.AddListener(SetHorizontalNormalizedPosition); }
        }
        private void SetVerticalNormalizedPosition(float v) => SetNormalizedPosition(v, 1);
        private void SetHorizontalNormalizedPosition(float v) => SetNormalizedPosition(v, 0);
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

        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }
        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
        public Vector2 normalizedPosition { get => new Vector2(GetNormalizedPosition(0), GetNormalizedPosition(1)); set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); } }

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

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            var delta = data.scrollDelta;
            delta.y *= -1;
            if (m_Vertical && !m_Horizontal) { if (Math.Abs(delta.x) > Math.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            if (m_Horizontal && !m_Vertical) { if (Math.Abs(delta.y) > Math.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
            var pos = m_Content.anchoredPosition + delta * m_ScrollSensitivity;
            m_Content.anchoredPosition = pos;
            if (m_MovementType != MovementType.Unrestricted) Clamp();
            onValueChanged.Invoke(normalizedPosition);
            UpdateScrollbars();
        }

        private void Clamp()
        {
            GetBounds(out var view, out var content);
            var ap = m_Content.anchoredPosition;
            for (int a = 0; a < 2; a++)
            {
                if (a == 0 ? !m_Horizontal : !m_Vertical) continue;
                float maxOffset = view.max[a] - content.max[a], minOffset = view.min[a] - content.min[a];
                if (minOffset < -0.001f) ap[a] += minOffset; else if (maxOffset > 0.001f) ap[a] += maxOffset;
            }
            m_Content.anchoredPosition = ap;
        }

        private void UpdateScrollbars()
        {
            if (m_Content == null) return;
            GetBounds(out var view, out var content);
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.size = content.size.y > 0 ? Mathf.Clamp01(view.size.y / content.size.y) : 1;
                m_VerticalScrollbar.value = GetNormalizedPosition(1);
            }
            if (m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.size = content.size.x > 0 ? Mathf.Clamp01(view.size.x / content.size.x) : 1;
                m_HorizontalScrollbar.value = GetNormalizedPosition(0);
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None, TwoD, ThreeD, All }
        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(1920, 1080);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
    }
}
