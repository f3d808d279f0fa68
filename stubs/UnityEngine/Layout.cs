// Stand-in for Unity's UI auto-layout: ILayoutElement, LayoutElement, Horizontal/Vertical/GridLayoutGroup, ContentSizeFitter, LayoutUtility, LayoutRebuilder and the layout pass.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unity's ILayoutElement also declares CalculateLayoutInputHorizontal and
    /// CalculateLayoutInputVertical. This stub leaves them out, and groups compute their sizes on
    /// demand through LayoutPass instead.
    /// </summary>
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1;
        public bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
        public float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }
        /// <summary>
        /// Fixed at -1 with no setter, so this element never claims spare height. Unity's
        /// LayoutElement lets flexible height be set.
        /// </summary>
        public float flexibleHeight => -1;
        /// <summary>
        /// Fixed at 1 here; Unity's LayoutElement lets the priority be set.
        /// </summary>
        public int layoutPriority => 1;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutController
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
        public float minWidth => Sizes(0).Item1;
        public float preferredWidth => Sizes(0).Item2;
        public float flexibleWidth => Sizes(0).Item3;
        public float minHeight => Sizes(1).Item1;
        public float preferredHeight => Sizes(1).Item2;
        public float flexibleHeight => Sizes(1).Item3;
        public int layoutPriority => 0;
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float surplus = rectTransform.rect.size[axis] - required;
            return (axis == 0 ? padding.left : padding.top) + surplus * GetAlignmentOnAxis(axis);
        }
        protected float GetAlignmentOnAxis(int axis) => axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;

        // Places a child like Unity: anchors at the top-left, position measured from the top-left corner.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) => SetChildAlongAxis(rect, axis, pos, rect.sizeDelta[axis], false);
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) => SetChildAlongAxis(rect, axis, pos, size, true);
        private static void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size, bool setSize)
        {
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
        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }
        internal abstract bool IsVertical { get; }

        private static void ChildSizes(RectTransform child, int axis, bool control, bool forceExpand, out float min, out float pref, out float flex)
        {
            if (!control) { min = child.sizeDelta[axis]; pref = min; flex = 0; }
            else { min = LayoutUtility.GetMinSize(child, axis); pref = LayoutUtility.GetPreferredSize(child, axis); flex = LayoutUtility.GetFlexibleSize(child, axis); }
            if (forceExpand) flex = Math.Max(flex, 1);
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
            var children = rectChildren;
            if (IsVertical ^ (axis == 1))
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

    // Cells fill rows from the upper left, as many a row as the width takes.
    public class GridLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// Unity's start corner, start axis and column or row constraint are absent. This grid
        /// always behaves as Unity's defaults do: upper-left corner, horizontal fill and a flexible
        /// count.
        /// </summary>
        [SerializeField] private Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] private Vector2 m_Spacing;
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }

        private int Columns(float width) => Math.Max(1, Mathf.FloorToInt((width - padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));

        internal override (float min, float pref, float flex) Calc(int axis)
        {
            int n = rectChildren.Count;
            if (axis == 0)
                return (padding.horizontal + (m_CellSize.x + m_Spacing.x) - m_Spacing.x, padding.horizontal + (m_CellSize.x + m_Spacing.x) * Mathf.CeilToInt(Mathf.Sqrt(n)) - m_Spacing.x, -1);
            float h = padding.vertical + (m_CellSize.y + m_Spacing.y) * Mathf.CeilToInt(n / (float)Columns(rectTransform.rect.size.x)) - m_Spacing.y;
            return (h, h, -1);
        }

        public override void SetLayoutHorizontal()
        {
            foreach (var c in rectChildren) { c.anchorMin = Vector2.up; c.anchorMax = Vector2.up; c.sizeDelta = m_CellSize; }
        }
        public override void SetLayoutVertical()
        {
            var children = rectChildren;
            var size = rectTransform.rect.size;
            int n = children.Count;
            int cellsX = m_CellSize.x + m_Spacing.x <= 0 ? int.MaxValue : Columns(size.x);
            int cellsY = m_CellSize.y + m_Spacing.y <= 0 ? int.MaxValue : Math.Max(1, Mathf.FloorToInt((size.y - padding.vertical + m_Spacing.y + 0.001f) / (m_CellSize.y + m_Spacing.y)));
            int actualX = Mathf.Clamp(cellsX, 1, Math.Max(1, n)), actualY = Mathf.Clamp(cellsY, 1, Math.Max(1, Mathf.CeilToInt(n / (float)cellsX)));
            float startX = GetStartOffset(0, actualX * m_CellSize.x + (actualX - 1) * m_Spacing.x);
            float startY = GetStartOffset(1, actualY * m_CellSize.y + (actualY - 1) * m_Spacing.y);
            for (int i = 0; i < n; i++)
            {
                SetChildAlongAxis(children[i], 0, startX + (m_CellSize.x + m_Spacing.x) * (i % cellsX), m_CellSize.x);
                SetChildAlongAxis(children[i], 1, startY + (m_CellSize.y + m_Spacing.y) * (i / cellsX), m_CellSize.y);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        /// <summary>
        /// MinSize is missing from this stub's FitMode. Unity's fitter can also size an axis to its
        /// minimum.
        /// </summary>
        public enum FitMode { Unconstrained, PreferredSize = 2 }
        [SerializeField] private FitMode m_HorizontalFit, m_VerticalFit;
        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }
        public void SetLayoutHorizontal() => Fit(0, m_HorizontalFit);
        public void SetLayoutVertical() => Fit(1, m_VerticalFit);
        private void Fit(int axis, FitMode mode)
        {
            if (mode == FitMode.Unconstrained) return;
            var rt = (RectTransform)transform;
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, LayoutUtility.GetPreferredSize(rt, axis));
        }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) => GetLayoutProperty(rect, e => axis == 0 ? e.minWidth : e.minHeight);
        public static float GetPreferredSize(RectTransform rect, int axis) => Math.Max(GetMinSize(rect, axis), GetLayoutProperty(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight));
        public static float GetFlexibleSize(RectTransform rect, int axis) => GetLayoutProperty(rect, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight);
        public static float GetPreferredWidth(RectTransform rect) => GetPreferredSize(rect, 0);
        // The value of the highest-priority layout element that sets it (the largest among equals), else 0.
        private static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property)
        {
            if (rect == null) return 0;
            float best = 0; int bestPriority = int.MinValue;
            using (LayoutPass.Scope())
                foreach (var e in rect.gameObject.GetComponents<ILayoutElement>())
                {
                    if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                    int priority = e.layoutPriority;
                    if (priority < bestPriority) continue;
                    float v = property(e);
                    if (v < 0) continue;
                    if (priority > bestPriority) { best = v; bestPriority = priority; }
                    else if (v > best) best = v;
                }
            return best;
        }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { if (layoutRoot != null) LayoutPass.Run(layoutRoot); }
        /// <summary>
        /// Does nothing in this stub. Unity queues the layout root for rebuild; here layout changes
        /// only when a LayoutPass runs, such as through ForceRebuildLayoutImmediate.
        /// </summary>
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
