// Stand-in for Unity's UI auto-layout: ILayoutElement, LayoutElement, Horizontal/Vertical/GridLayoutGroup, ContentSizeFitter, LayoutUtility, LayoutRebuilder and the layout pass.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        [SerializeField] private int m_LayoutPriority = 1;
        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public virtual float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
        public virtual float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }
        public virtual float flexibleHeight { get => m_FlexibleHeight; set => m_FlexibleHeight = value; }
        public virtual int layoutPriority { get => m_LayoutPriority; set => m_LayoutPriority = value; }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        public RectOffset padding { get => m_Padding; set => m_Padding = value ?? new RectOffset(); }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
        protected RectTransform rectTransform => transform as RectTransform;

        // The children this group places: active RectTransforms that don't ignore layout.
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                foreach (Transform t in transform)
                {
                    if (!(t is RectTransform rt) || !t.gameObject.activeInHierarchy) continue;
                    bool ignore = false;
                    foreach (var c in t.gameObject.GetComponents<ILayoutIgnorer>())
                        if ((!(c is Behaviour b) || b.isActiveAndEnabled) && c.ignoreLayout) { ignore = true; break; }
                    if (!ignore) list.Add(rt);
                }
                return list;
            }
        }

        // (min, preferred, flexible) along an axis, cached within a layout pass.
        internal abstract (float min, float pref, float flex) Calc(int axis);
        private (float, float, float) Sizes(int axis) => LayoutPass.Cached(this, axis, () => Calc(axis));
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => Sizes(0).Item1;
        public virtual float preferredWidth => Sizes(0).Item2;
        public virtual float flexibleWidth => Sizes(0).Item3;
        public virtual float minHeight => Sizes(1).Item1;
        public virtual float preferredHeight => Sizes(1).Item2;
        public virtual float flexibleHeight => Sizes(1).Item3;
        public virtual int layoutPriority => 0;
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float surplus = rectTransform.rect.size[axis] - required;
            float alignment = axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;
            return (axis == 0 ? padding.left : padding.top) + surplus * alignment;
        }
        protected float GetAlignmentOnAxis(int axis) => axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;

        // Places a child like Unity: anchors at the top-left, position measured from the top-left corner.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) => SetChildAlongAxis(rect, axis, pos, rect.sizeDelta[axis], false);
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) => SetChildAlongAxis(rect, axis, pos, size, true);
        private static void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size, bool setSize)
        {
            if (rect == null) return;
            rect.anchorMin = Vector2.up; rect.anchorMax = Vector2.up;
            if (setSize) { var sd = rect.sizeDelta; sd[axis] = size; rect.sizeDelta = sd; }
            var ap = rect.anchoredPosition;
            ap[axis] = axis == 0 ? pos + size * rect.pivot[axis] : -pos - size * (1f - rect.pivot[axis]);
            rect.anchoredPosition = ap;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true, m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth, m_ChildScaleHeight, m_ReverseArrangement;
        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }
        public bool childScaleWidth { get => m_ChildScaleWidth; set => m_ChildScaleWidth = value; }
        public bool childScaleHeight { get => m_ChildScaleHeight; set => m_ChildScaleHeight = value; }
        public bool reverseArrangement { get => m_ReverseArrangement; set => m_ReverseArrangement = value; }
        internal abstract bool IsVertical { get; }

        private void ChildSizes(RectTransform child, int axis, bool control, bool forceExpand, out float min, out float pref, out float flex)
        {
            if (!control) { min = child.sizeDelta[axis]; pref = min; flex = 0; }
            else { min = LayoutUtility.GetMinSize(child, axis); pref = LayoutUtility.GetPreferredSize(child, axis); flex = LayoutUtility.GetFlexibleSize(child, axis); }
            if (forceExpand) flex = Math.Max(flex, 1);
            bool scale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            if (scale) { float s = child.localScale[axis]; min *= s; pref *= s; flex *= s; }
        }

        internal override (float min, float pref, float flex) Calc(int axis)
        {
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            bool other = IsVertical ^ (axis == 1);
            float tMin = pad, tPref = pad, tFlex = 0;
            var children = rectChildren;
            foreach (var child in children)
            {
                ChildSizes(child, axis, control, expand, out float min, out float pref, out float flex);
                if (other) { tMin = Math.Max(min + pad, tMin); tPref = Math.Max(pref + pad, tPref); tFlex = Math.Max(flex, tFlex); }
                else { tMin += min + m_Spacing; tPref += pref + m_Spacing; tFlex += flex; }
            }
            if (!other && children.Count > 0) { tMin -= m_Spacing; tPref -= m_Spacing; }
            return (tMin, Math.Max(tMin, tPref), tFlex);
        }

        protected void SetChildrenAlongAxis(int axis)
        {
            float size = rectTransform.rect.size[axis];
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float alignment = GetAlignmentOnAxis(axis);
            bool other = IsVertical ^ (axis == 1);
            var children = rectChildren;
            if (m_ReverseArrangement) children.Reverse();
            if (other)
            {
                float inner = size - (axis == 0 ? padding.horizontal : padding.vertical);
                foreach (var child in children)
                {
                    ChildSizes(child, axis, control, expand, out float min, out float pref, out float flex);
                    float required = Mathf.Clamp(inner, min, flex > 0 ? size : pref);
                    float start = GetStartOffset(axis, required);
                    if (control) SetChildAlongAxis(child, axis, start, required);
                    else SetChildAlongAxis(child, axis, start + (required - child.sizeDelta[axis]) * alignment);
                }
                return;
            }
            var (totalMin, totalPref, totalFlex) = Calc(axis);
            float pos = axis == 0 ? padding.left : padding.top;
            float flexMultiplier = 0;
            float surplus = size - totalPref;
            if (surplus > 0)
            {
                if (totalFlex == 0) pos = GetStartOffset(axis, totalPref - (axis == 0 ? padding.horizontal : padding.vertical));
                else flexMultiplier = surplus / totalFlex;
            }
            float lerp = totalMin != totalPref ? Mathf.Clamp01((size - totalMin) / (totalPref - totalMin)) : 0;
            foreach (var child in children)
            {
                ChildSizes(child, axis, control, expand, out float min, out float pref, out float flex);
                float childSize = Mathf.Lerp(min, pref, lerp) + flex * flexMultiplier;
                if (control) SetChildAlongAxis(child, axis, pos, childSize);
                else SetChildAlongAxis(child, axis, pos + (childSize - child.sizeDelta[axis]) * alignment);
                pos += childSize + m_Spacing;
            }
        }
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1);
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { internal override bool IsVertical => false; }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { internal override bool IsVertical => true; }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        [SerializeField] private Corner m_StartCorner;
        [SerializeField] private Axis m_StartAxis;
        [SerializeField] private Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] private Vector2 m_Spacing;
        [SerializeField] private Constraint m_Constraint;
        [SerializeField] private int m_ConstraintCount = 2;
        public Corner startCorner { get => m_StartCorner; set => m_StartCorner = value; }
        public Axis startAxis { get => m_StartAxis; set => m_StartAxis = value; }
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Math.Max(1, value); }

        internal override (float min, float pref, float flex) Calc(int axis)
        {
            int n = rectChildren.Count;
            if (axis == 0)
            {
                int minCols, prefCols;
                if (m_Constraint == Constraint.FixedColumnCount) minCols = prefCols = m_ConstraintCount;
                else if (m_Constraint == Constraint.FixedRowCount) minCols = prefCols = Mathf.CeilToInt(n / (float)m_ConstraintCount - 0.001f);
                else { minCols = 1; prefCols = Mathf.CeilToInt(Mathf.Sqrt(n)); }
                return (padding.horizontal + (m_CellSize.x + m_Spacing.x) * minCols - m_Spacing.x,
                        padding.horizontal + (m_CellSize.x + m_Spacing.x) * prefCols - m_Spacing.x, -1);
            }
            int rows;
            if (m_Constraint == Constraint.FixedColumnCount) rows = Mathf.CeilToInt(n / (float)m_ConstraintCount - 0.001f);
            else if (m_Constraint == Constraint.FixedRowCount) rows = m_ConstraintCount;
            else
            {
                float width = rectTransform.rect.size.x;
                int cols = Math.Max(1, Mathf.FloorToInt((width - padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                rows = Mathf.CeilToInt(n / (float)cols);
            }
            float h = padding.vertical + (m_CellSize.y + m_Spacing.y) * rows - m_Spacing.y;
            return (h, h, -1);
        }

        public override void SetLayoutHorizontal() => SetCellsAlongAxis(0);
        public override void SetLayoutVertical() => SetCellsAlongAxis(1);
        private void SetCellsAlongAxis(int axis)
        {
            var children = rectChildren;
            if (axis == 0)
            {
                foreach (var c in children) { c.anchorMin = Vector2.up; c.anchorMax = Vector2.up; c.sizeDelta = m_CellSize; }
                return;
            }
            var size = rectTransform.rect.size;
            int n = children.Count, cellsX, cellsY;
            if (m_Constraint == Constraint.FixedColumnCount) { cellsX = m_ConstraintCount; cellsY = n > cellsX ? n / cellsX + (n % cellsX > 0 ? 1 : 0) : 1; }
            else if (m_Constraint == Constraint.FixedRowCount) { cellsY = m_ConstraintCount; cellsX = n > cellsY ? n / cellsY + (n % cellsY > 0 ? 1 : 0) : 1; }
            else
            {
                cellsX = m_CellSize.x + m_Spacing.x <= 0 ? int.MaxValue : Math.Max(1, Mathf.FloorToInt((size.x - padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                cellsY = m_CellSize.y + m_Spacing.y <= 0 ? int.MaxValue : Math.Max(1, Mathf.FloorToInt((size.y - padding.vertical + m_Spacing.y + 0.001f) / (m_CellSize.y + m_Spacing.y)));
            }
            int cornerX = (int)m_StartCorner % 2, cornerY = (int)m_StartCorner / 2;
            int perMain, actualX, actualY;
            if (m_StartAxis == Axis.Horizontal) { perMain = cellsX; actualX = Mathf.Clamp(cellsX, 1, Math.Max(1, n)); actualY = Mathf.Clamp(cellsY, 1, Math.Max(1, Mathf.CeilToInt(n / (float)perMain))); }
            else { perMain = cellsY; actualY = Mathf.Clamp(cellsY, 1, Math.Max(1, n)); actualX = Mathf.Clamp(cellsX, 1, Math.Max(1, Mathf.CeilToInt(n / (float)perMain))); }
            var required = new Vector2(actualX * m_CellSize.x + (actualX - 1) * m_Spacing.x, actualY * m_CellSize.y + (actualY - 1) * m_Spacing.y);
            var start = new Vector2(GetStartOffset(0, required.x), GetStartOffset(1, required.y));
            for (int i = 0; i < n; i++)
            {
                int px = m_StartAxis == Axis.Horizontal ? i % perMain : i / perMain;
                int py = m_StartAxis == Axis.Horizontal ? i / perMain : i % perMain;
                if (cornerX == 1) px = actualX - 1 - px;
                if (cornerY == 1) py = actualY - 1 - py;
                SetChildAlongAxis(children[i], 0, start.x + (m_CellSize.x + m_Spacing.x) * px, m_CellSize.x);
                SetChildAlongAxis(children[i], 1, start.y + (m_CellSize.y + m_Spacing.y) * py, m_CellSize.y);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        [SerializeField] private FitMode m_HorizontalFit, m_VerticalFit;
        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }
        public void SetLayoutHorizontal() => Fit(0, m_HorizontalFit);
        public void SetLayoutVertical() => Fit(1, m_VerticalFit);
        private void Fit(int axis, FitMode mode)
        {
            if (mode == FitMode.Unconstrained) return;
            var rt = (RectTransform)transform;
            float size = mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);
        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0);
        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0);
        public static float GetPreferredWidth(RectTransform rect) => Math.Max(GetLayoutProperty(rect, e => e.minWidth, 0), GetLayoutProperty(rect, e => e.preferredWidth, 0));
        public static float GetPreferredHeight(RectTransform rect) => Math.Max(GetLayoutProperty(rect, e => e.minHeight, 0), GetLayoutProperty(rect, e => e.preferredHeight, 0));
        public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0);
        public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0);
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue) => GetLayoutProperty(rect, property, defaultValue, out _);
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
        {
            source = null;
            if (rect == null) return 0;
            float best = defaultValue; int bestPriority = int.MinValue;
            using (LayoutPass.Scope())
                foreach (var e in rect.gameObject.GetComponents<ILayoutElement>())
                {
                    if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                    int priority = e.layoutPriority;
                    if (priority < bestPriority) continue;
                    float v = property(e);
                    if (v < 0) continue;
                    if (priority > bestPriority) { best = v; bestPriority = priority; source = e; }
                    else if (v > best) { best = v; source = e; }
                }
            return best;
        }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { if (layoutRoot != null) LayoutPass.Run(layoutRoot); }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    // Bottom-up sizes are computed on demand (cached per axis within a pass); placement runs top-down, horizontal then vertical.
    internal static class LayoutPass
    {
        private static readonly Dictionary<(LayoutGroup, int), (float, float, float)> s_Cache = new Dictionary<(LayoutGroup, int), (float, float, float)>();
        private static int s_Depth;

        private sealed class ScopeToken : IDisposable { public void Dispose() { if (--s_Depth == 0) s_Cache.Clear(); } }
        internal static IDisposable Scope() { s_Depth++; return new ScopeToken(); }
        internal static (float, float, float) Cached(LayoutGroup g, int axis, Func<(float, float, float)> calc)
        {
            if (s_Depth == 0) return calc();
            if (s_Cache.TryGetValue((g, axis), out var v)) return v;
            return s_Cache[(g, axis)] = calc();
        }
        internal static void ResetStatics() { s_Cache.Clear(); s_Depth = 0; }

        internal static void RunAll() { foreach (var root in new List<Transform>(Engine.RootTransforms)) Run(root); }
        internal static void Run(Transform root)
        {
            if (root == null || !root.gameObject.activeInHierarchy) return;
            for (int axis = 0; axis < 2; axis++)
                using (Scope()) { s_Cache.Clear(); Visit(root, axis); }
        }
        private static void Visit(Transform t, int axis)
        {
            if (!t.gameObject.activeInHierarchy) return;
            if (t is RectTransform)
            {
                foreach (var c in t.gameObject.GetComponents<ILayoutSelfController>()) Apply(c, axis);
                foreach (var c in t.gameObject.GetComponents<ILayoutController>()) if (!(c is ILayoutSelfController)) Apply(c, axis);
            }
            for (int i = 0; i < t.childCount; i++) Visit(t.GetChild(i), axis);
        }
        private static void Apply(ILayoutController c, int axis)
        {
            if (c is Behaviour b && !b.isActiveAndEnabled) return;
            if (axis == 0) c.SetLayoutHorizontal(); else c.SetLayoutVertical();
            s_Cache.Clear();
        }
    }
}
